namespace FileListenerLib.Objects
{
    /// <summary>
    /// The API's import that a file listener's files are sent to.
    /// </summary>
    public class Import
    {
        public string _id { get; }

        public Import(string id, string name, string pieceId)
        {
            _id = id;
        }
    }
}
