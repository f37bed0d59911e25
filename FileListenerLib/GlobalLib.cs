namespace FileListenerLib
{
    /// <summary>
    /// Settings of the file-to-API watchers, saved and loaded with the PARAM element.
    /// </summary>
    public class GlobalLib
    {
        /// <summary>
        /// Deletes a file that was sent, suppressAfter seconds after sending.
        /// </summary>
        public static bool suppressFiles = false;
        public static int suppressAfter = 0;
        /// <summary>
        /// Waits one second before a new file is first read.
        /// </summary>
        public static bool delayFirstRead = false;
    }
}
