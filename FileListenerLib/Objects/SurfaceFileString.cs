namespace FileListenerLib.Objects
{
    /// <summary>
    /// One file of a surface: a sample file that the user picked, and the part of its name that
    /// changes from one set of files to the next.
    /// </summary>
    public class SurfaceFileString
    {
        public string original_file { get; }
        /// <summary>
        /// name_init without removePart: every file of this entry begins with it.
        /// </summary>
        public string name { get; }
        public string name_init { get; }
        /// <summary>
        /// As Path.GetExtension gives it, with its dot.
        /// </summary>
        public string extension { get; }
        public string removePart { get; }

        public SurfaceFileString(string original_file, string name, string name_init, string extension, string removePart)
        {
            this.original_file = original_file;
            this.name = name;
            this.name_init = name_init;
            this.extension = extension;
            this.removePart = removePart;
        }
    }
}
