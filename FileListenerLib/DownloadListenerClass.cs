/*
 * Watches one source folder and, on each file created there, overwrites one fixed destination file
 * with the stored text. The created file is never read; only its name is logged. Repertoire_depart
 * is read once, in CreateWatcher, while the destination, name, extension and text are read again
 * at each event, so editing them takes effect on the next file. Every outcome, failures included,
 * goes out through LoggerEvent; nothing is thrown.
 */
using System;
using System.IO;

namespace FileListenerLib
{
    /// <summary>
    /// Watches a folder and, each time a file lands there, writes its text into a file of another
    /// folder.
    /// </summary>
    public class DownloadListenerClass
    {
        public string _id { get; set; }
        public string Repertoire_depart { get; set; }
        public string repertoire_destination { get; set; }
        public string nom_fichier { get; set; }
        public string nom_extension { get; set; }
        public string text { get; set; }

        private FileSystemWatcher watcher;

        public event EventHandler<LoggerEventArgs> LoggerEvent;

        public class LoggerEventArgs : EventArgs
        {
            public string Log { get; set; }
        }

        /// <summary>
        /// Prepares a watcher made here rather than handed in with an id.
        /// </summary>
        public void NonAPIset()
        {
            _id = Guid.NewGuid().ToString();
            text = "";
        }

        public void CreateWatcher()
        {
            try
            {
                // Throws for an empty or missing folder; the catch turns that into a log line, and
                // no watcher runs.
                watcher = new FileSystemWatcher(Repertoire_depart);
                watcher.Created += OnCreated;
                watcher.EnableRaisingEvents = true;
                WriteLog("Listening to " + Repertoire_depart);
            }
            catch (Exception e)
            {
                WriteLog("Unable to listen to " + Repertoire_depart + " : " + e.Message);
            }
        }

        public void StopWatcher()
        {
            // Can be called when no watcher exists.
            watcher?.Dispose();
            watcher = null;
        }

        /// <summary>
        /// FileSystemWatcher raises this on a thread-pool thread, so LoggerEvent handlers run there
        /// too.
        /// </summary>
        private void OnCreated(object sender, FileSystemEventArgs e)
        {
            try
            {
                // nom_fichier "out" with nom_extension "txt" gives out.txt inside the destination
                // folder.
                string path = Path.Combine(repertoire_destination, nom_fichier + "." + nom_extension);
                // Overwrites the whole file each time, so several arrivals leave one copy of text.
                File.WriteAllText(path, text);
                WriteLog(e.Name + " landed, " + path + " written");
            }
            catch (Exception ex)
            {
                WriteLog("Unable to write " + nom_fichier + "." + nom_extension + " in " + repertoire_destination + " : " + ex.Message);
            }
        }

        private void WriteLog(string log)
        {
            LoggerEvent?.Invoke(this, new LoggerEventArgs { Log = log });
        }
    }
}
