using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using FileListenerLib.Objects;

namespace FileListenerLib
{
    /// <summary>
    /// Watches a folder for files whose names fit a pattern and sends their text to the API.
    /// </summary>
    public class FileListener
    {
        public string _id { get; }
        public Piece piece { get; }
        public Import import { get; }
        public string pathOfFile { get; }
        /// <summary>
        /// A file name where each placeholder such as {lot} or {machine} stands for any text.
        /// </summary>
        public string patternOfFile { get; }
        /// <summary>
        /// Reads the same file again each time it changes, and never deletes it.
        /// </summary>
        public bool readSameFile { get; }
        /// <summary>
        /// Above 0, the Lot sent is that field (counted from 1) of the sent line split on ';'.
        /// </summary>
        public int LotPosInLine { get; }
        public bool readOnlyLastLine { get; }
        public bool sendWhenEmpty { get; }

        private FileSystemWatcher watcher;
        private Regex pattern;
        /// <summary>
        /// Last write time of each file read, so that one change raising several events is sent
        /// once.
        /// </summary>
        private readonly Dictionary<string, DateTime> lastRead = new Dictionary<string, DateTime>();

        public event EventHandler<LoggerEventArgs> LoggerEvent;

        public class LoggerEventArgs : EventArgs
        {
            public string Log { get; set; }
        }

        public FileListener(string id, Piece piece, Import import, string pathOfFile, string patternOfFile,
            bool readSameFile, int keyenceLotPos, bool readOnlyLastLine, bool sendWhenEmpty)
        {
            this._id = id;
            this.piece = piece;
            this.import = import;
            this.pathOfFile = pathOfFile;
            this.patternOfFile = patternOfFile;
            this.readSameFile = readSameFile;
            this.LotPosInLine = keyenceLotPos;
            this.readOnlyLastLine = readOnlyLastLine;
            this.sendWhenEmpty = sendWhenEmpty;
        }

        public void CreateWatcher()
        {
            try
            {
                // Regex.Escape turns "{lot}" into "\{lot}", which is then replaced by ".*".
                pattern = new Regex("^" + Regex.Replace(Regex.Escape(patternOfFile), @"\\\{[^}]*}", ".*") + "$");
                watcher = new FileSystemWatcher(pathOfFile);
                watcher.Created += OnFileEvent;
                if (readSameFile)
                {
                    watcher.Changed += OnFileEvent;
                }
                watcher.EnableRaisingEvents = true;
                WriteLog("Listening to " + pathOfFile + " for " + patternOfFile);
            }
            catch (Exception e)
            {
                WriteLog("Unable to listen to " + pathOfFile + " : " + e.Message);
            }
        }

        public void StopWatcher()
        {
            watcher?.Dispose();
            watcher = null;
        }

        private async void OnFileEvent(object sender, FileSystemEventArgs e)
        {
            if (!pattern.IsMatch(e.Name))
            {
                return;
            }
            try
            {
                if (e.ChangeType == WatcherChangeTypes.Created && GlobalLib.delayFirstRead)
                {
                    await Task.Delay(1000);
                }
                DateTime written = File.GetLastWriteTimeUtc(e.FullPath);
                lock (lastRead)
                {
                    DateTime last;
                    if (lastRead.TryGetValue(e.FullPath, out last) && last == written)
                    {
                        return;
                    }
                    lastRead[e.FullPath] = written;
                }

                string text;
                // The file may still be open in the program that writes it.
                using (var reader = new StreamReader(new FileStream(e.FullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    text = reader.ReadToEnd();
                }
                if (readOnlyLastLine)
                {
                    text = text.Split('\n').Select(l => l.TrimEnd('\r')).LastOrDefault(l => l.Trim() != "") ?? "";
                }
                if (text.Trim() == "" && !sendWhenEmpty)
                {
                    WriteLog(e.Name + " is empty, not sent");
                    return;
                }

                PostData data = new PostData(import._id, text);
                data.LoadPotentialDatas(e.Name, patternOfFile);
                if (LotPosInLine > 0)
                {
                    data.Lot = text.Split(';')[LotPosInLine - 1];
                }
                if (!await APICaller.SendAsync(data))
                {
                    WriteLog(e.Name + " was refused by the API");
                    return;
                }
                WriteLog(e.Name + " sent to import " + import._id);

                if (!readSameFile && GlobalLib.suppressFiles)
                {
                    await Task.Delay(GlobalLib.suppressAfter * 1000);
                    File.Delete(e.FullPath);
                    WriteLog(e.Name + " deleted");
                }
            }
            catch (Exception ex)
            {
                WriteLog("Error with " + e.Name + " : " + ex.Message);
            }
        }

        private void WriteLog(string log)
        {
            LoggerEvent?.Invoke(this, new LoggerEventArgs { Log = log });
        }
    }
}
