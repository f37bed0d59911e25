using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using FileListenerLib.Objects;

namespace FileListenerLib
{
    /// <summary>
    /// Joins the files of a set into one file, once every file of the set has landed in the
    /// listened folder.
    /// </summary>
    public class SurfaceFileMakerClass
    {
        private string repertoire_depart;
        private FileSystemWatcher watcher;

        public string repertoire_destination { get; set; }
        public string Nom_fichier { get; set; }
        public string Nom_extension { get; set; }
        /// <summary>
        /// The part to remove that the page gives to each file it adds.
        /// </summary>
        public string nom_supprimer { get; set; }
        public ObservableCollection<SurfaceFileString> List { get; } = new ObservableCollection<SurfaceFileString>();

        /// <summary>
        /// Setting the folder to listen (re)starts the watcher on it when it exists.
        /// </summary>
        public string Repertoire_depart
        {
            get { return repertoire_depart; }
            set
            {
                repertoire_depart = value;
                StopWatcher();
                if (Directory.Exists(value))
                {
                    watcher = new FileSystemWatcher(value);
                    watcher.Created += OnCreated;
                    watcher.EnableRaisingEvents = true;
                }
            }
        }

        public void StopWatcher()
        {
            watcher?.Dispose();
            watcher = null;
        }

        /// <summary>
        /// A file named after an entry's name marks a set with the rest of its name; the set is
        /// written, in List's order, once each entry's file of that set is in the folder.
        /// </summary>
        private void OnCreated(object sender, FileSystemEventArgs e)
        {
            try
            {
                string fileName = Path.GetFileNameWithoutExtension(e.Name);
                foreach (SurfaceFileString sfs in List.ToList())
                {
                    if (!fileName.StartsWith(sfs.name) || Path.GetExtension(e.Name) != sfs.extension)
                    {
                        continue;
                    }
                    string rest = fileName.Substring(sfs.name.Length);
                    string[] files = List.Select(f => Path.Combine(repertoire_depart, f.name + rest + f.extension)).ToArray();
                    if (files.All(File.Exists))
                    {
                        File.WriteAllText(Path.Combine(repertoire_destination, Nom_fichier + "." + Nom_extension),
                            string.Concat(files.Select(File.ReadAllText)));
                    }
                }
            }
            catch (Exception)
            {
                // The maker has no log: a set that can't be read or written is left for the next
                // file.
            }
        }
    }
}
