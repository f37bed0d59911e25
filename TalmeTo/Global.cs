/*
 * Holds the application's shared state in static fields: the three watcher collections shown by
 * the pages, the in-memory log, the open document path and the API credentials. Documents are .efm
 * XML files: Readfile stops every running watcher, rebuilds the collections from the file and
 * restarts them, while Writefile serialises the same collections and also copies them to data.xml
 * in the local application data folder. The withService application property decides whether
 * watchers run inside the app or in a separate service; in service mode each action becomes a
 * semicolon-separated command sent over the FileListenerPipe named pipe. mwd and logw must be
 * assigned before Initialize, which dereferences both.
 */
using System;
using System.Xml;
using System.Windows;
using System.Text;
using System.IO;
using System.Security.Principal;
using System.Linq;
using FileListenerLib;
using FileListenerLib.Objects;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.IO.Pipes;
using System.Globalization;

namespace TalmeTo
{
    class Global
    {
        //Other global vars
        public static MainWindow mwd;
        public static Log logw;

        public static string police = "Corbel";

        /// <summary>
        /// Initialize and Readfile replace these collections with new instances rather than
        /// clearing them, so a view keeps showing the old instance until its ItemsSource is
        /// reassigned.
        /// </summary>
        public static ObservableCollection<DownloadListenerClass> list_dlc;
        public static ObservableCollection<SurfaceFileMakerClass> list_sfm;
        public static ObservableCollection<FileListener> list_fileListener;

        /// <summary>
        /// Path of the open document; an empty string means none, which makes Sauver fall back to
        /// Sauver_sous.
        /// </summary>
        public static string file = "";
        /// <summary>
        /// Shared with the Log control, whose console_log property reads and writes this same
        /// field.
        /// </summary>
        public static StringBuilder log = new StringBuilder("Welcome \n");
        public static string version = "4.9.7";
        /// <summary>
        /// Set when a file contains an AUTH element; only then does WritefileRep write the
        /// credentials back.
        /// </summary>
        public static bool remindMe = false;
        public static string login;
        public static string apiKey;
        public static string apiAdress;

        /// <summary>
        /// Initializes the app
        /// </summary>
        public static void Initialize()
        {
            // list_dlc starts empty here, unlike the fallback in Readfile, which puts one blank
            // DownloadListenerClass in it.
            list_dlc = new ObservableCollection<DownloadListenerClass>();
            list_sfm = new ObservableCollection<SurfaceFileMakerClass>()
            {
                new SurfaceFileMakerClass()
            };

            list_fileListener = new ObservableCollection<FileListener>();

            // logw and mwd are used without null checks, so both must be set before this runs.
            logw.setText(log);

            mwd.Title = GetTitle();
            mwd.Refresh();
        }
        
        /// <summary>
        /// Normalize PointVirgule
        /// </summary>
        /// <param name="a"></param>
        /// <returns></returns>
        public static double PointVirgule(string a)
        {
            double a2;

            // Commas become dots before parsing with the invariant culture, so " 3,5 " gives 3.5
            // whatever the machine's locale, while "1,234.5" becomes "1.234.5" and fails. On
            // failure Double.MaxValue is returned as a marker; the overload with an out parameter
            // reports failure separately.
            if(double.TryParse(a.Trim().Replace(",", "."),
                NumberStyles.Any, CultureInfo.InvariantCulture, out a2))
            {
                return a2;
            }
            return Double.MaxValue;
        }

        public static bool PointVirgule(string a, out double value)
        {
            return double.TryParse(a.Trim().Replace(",", "."),
                NumberStyles.Any, CultureInfo.InvariantCulture, out value);
        }

        public static string GetTitle()
        {
            return "Ellisetting FileMaker " + Global.version;
        }


        public static void WriteLine(String s)
        {
            DateTime dt = DateTime.Now;
            // The timestamp uses the en-US full date/time pattern, so entries look the same on any
            // locale. Only the in-memory log gets it; the file line below receives s alone.
            string dt_str = dt.ToString("F", 
                System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
            string strToAdd = dt_str + " - " + s + "\n";

            // Once the log passes 30000 chars, the oldest text is cut before appending, so the
            // newest 30000 chars are kept.
            int max = 30000;
            if(log.Length > max)
            {
                // Example: with 30010 chars stored, 10 are cut from the front, leaving exactly
                // 30000 before the new entry is appended.
                log.Remove(0, log.Length - max);
            }

            log.Append(strToAdd);
            if(logw != null)
            {
                logw.setText(log);
            }

            // Relative path, resolved against the process's current directory.
            string path = @"./ log.txt";
            try
            {

                // Any IO error in this block is swallowed, so a failed file write never reaches
                // the caller; the in-memory log has already been updated.
                if (!File.Exists(path))
                {
                    File.CreateText(path).Dispose();
                }

                using (StreamWriter sw = File.AppendText(path))
                {
                    sw.WriteLine(s);
                }
            }
            catch
            {
                //didn't log, no problem
            }
        }

        /// <summary>
        /// Stops everything the current collections run. File listeners and download listeners go
        /// through the service in service mode or are stopped locally, while surface file makers
        /// are always stopped locally. The collections themselves are not cleared; callers replace
        /// them afterwards.
        /// </summary>
        private static void HardReset()
        {
            foreach (FileListener f in list_fileListener)
            {
                if ((bool)Application.Current.Properties["withService"])
                {
                    LaunchService(BuildConfig(f, "FLDelete"));
                }
                else
                {
                    f.StopWatcher();
                }
            }
            foreach (DownloadListenerClass d in list_dlc)
            {
                if ((bool)Application.Current.Properties["withService"])
                {
                    LaunchService(BuildConfig(d, "DLCDelete"));
                }
                else
                {
                    d.StopWatcher();
                }
            }
            foreach (SurfaceFileMakerClass sfm in list_sfm)
            {
                sfm.StopWatcher();
            }
        }

        public static void Nouveau()
        {
            MessageBoxResult result = MessageBox.Show("Do you want to create a new file ?", "Ellisetting", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

            if (result == MessageBoxResult.Yes)
            {
                // Watchers are stopped before Initialize replaces the collections, since
                // afterwards the old objects are no longer reachable from Global.
                HardReset();
                Initialize();
                file = "";
            }
        }
        public static void Ouvrir()
        {
            OpenFileDialog open_file = new OpenFileDialog();
            open_file.Filter = "Fichiers Ellisetting FileMaker|*.efm";
            bool? result = open_file.ShowDialog();
            if (result == true)
            {
                Ouvrir(open_file.FileName);
            }
        }
        public static void Ouvrir(string filename)
        {
            // A file that can't be read leaves the defaults, which Save must not write over it.
            if (!Readfile(filename))
                filename = "";
            file = filename;
            mwd.Title = GetTitle() + " - " + filename;
        }

        public static void Sauver()
        {
            if (file == "")
            {
                Sauver_sous();
                return;
            }
            Writefile(file);
        }
        public static void Sauver_sous()
        {
            SaveFileDialog save_file = new SaveFileDialog();
            save_file.Filter = "Fichiers Ellisetting FileMaker|*.efm";
            bool? result = save_file.ShowDialog();
            if (result == true)
            {
                // The document is written before file and the title are updated, so a write that
                // throws leaves the previous path in place.
                Writefile(save_file.FileName);
                file = save_file.FileName;
                mwd.Title = GetTitle() + " - " + save_file.FileName;
            }
        }

        public static bool Readfile(string filename)
        {
            // The previous document's watchers are stopped and the collections replaced before
            // parsing, so nothing from it survives whether the read succeeds or fails.
            HardReset();
            list_dlc = new ObservableCollection<DownloadListenerClass>();
            list_sfm = new ObservableCollection<SurfaceFileMakerClass>();
            list_fileListener = new ObservableCollection<FileListener>();

            try
            {
                using (XmlReader reader = XmlReader.Create(filename))
                {

                    // Only start tags are handled and each element is read from its own
                    // attributes, so element order matters only for SFMFILE.
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element)
                        {
                            // On traite les Tags avec Switch (plus simple)
                            switch (reader.Name)
                            {
                                // Si TAG dlc
                                case "DLC":
                                    DownloadListenerClass doc = new DownloadListenerClass();

                                    doc.Repertoire_depart = reader.GetAttribute("FolderListened");
                                    doc.repertoire_destination = reader.GetAttribute("FolderDestination");
                                    doc.nom_fichier = reader.GetAttribute("filename");
                                    doc.nom_extension = reader.GetAttribute("fileExtension");
                                    // ReadElementContentAsString advances the reader past the
                                    // element, so the attributes must be read before this call.
                                    doc.text = reader.ReadElementContentAsString();
                                    list_dlc.Add(doc);

                                    break;



                                // Si TAG sfm
                                case "SFM":
                                    SurfaceFileMakerClass sfm = new SurfaceFileMakerClass();

                                    sfm.Repertoire_depart = reader.GetAttribute("FolderListened");
                                    sfm.repertoire_destination = reader.GetAttribute("FolderDestination");
                                    sfm.Nom_fichier = reader.GetAttribute("filename");
                                    sfm.Nom_extension = reader.GetAttribute("fileExtension");

                                    sfm.nom_supprimer = reader.GetAttribute("nomSupprimer");
                                    list_sfm.Add(sfm);
                                    break;

                                // Si TAG sfmfile
                                case "SFMFILE":

                                    String original_file = reader.GetAttribute("original_file");
                                    String name = reader.GetAttribute("name");
                                    String name_init = reader.GetAttribute("nameInit");
                                    String extension = reader.GetAttribute("extension");
                                    // Falls back to the nomsupprimer attribute when removePart is
                                    // absent.
                                    String removePart = reader.GetAttribute("removePart") ?? reader.GetAttribute("nomsupprimer");

                                    // An SFMFILE belongs to the most recent SFM; one appearing
                                    // before any SFM indexes -1, throws, and sends the whole read
                                    // to the catch below.
                                    list_sfm[list_sfm.Count - 1].List.Add(new SurfaceFileString(original_file, name, name_init, extension, removePart));


                                    break;

                                // API
                                case "API":
                                    String id = reader.GetAttribute("Id");
                                    String piece_id = reader.GetAttribute("PieceId");
                                    String import_id = reader.GetAttribute("ImportId");
                                    String pathOfFile = reader.GetAttribute("PathOfFile");
                                    String patternOfFile = reader.GetAttribute("PatternOfFile");

                                    int keyenceLotPos = 0;
                                    // A missing or non-numeric KeyenceLotPos leaves 0, since
                                    // TryParse writes 0 on failure.
                                    int.TryParse(reader.GetAttribute("KeyenceLotPos"), out keyenceLotPos);

                                    bool readSameFile;
                                    // ReadSameFile wins when it is "true"; otherwise the IsKeyence
                                    // attribute decides, so a file with only IsKeyence="true"
                                    // still sets readSameFile.
                                    if (reader.GetAttribute("ReadSameFile") == "true")
                                    {
                                        readSameFile = true;
                                    }
                                    else
                                    {
                                        readSameFile = reader.GetAttribute("IsKeyence") == "true";
                                    }
                                    bool readOnlyLastLine = reader.GetAttribute("ReadOnlyLastLine") == "true";
                                    bool sendWhenEmpty = reader.GetAttribute("SendWhenEmpty") == "true";
                                    // Piece and Import are rebuilt from their ids alone with empty
                                    // other values, matching WritefileRep, which saves only those
                                    // ids.
                                    FileListener f = new FileListener(
                                        id, //id
                                        new Piece(piece_id, ""), //object piece
                                        new Import(import_id, "", piece_id), //object import
                                        pathOfFile,
                                        patternOfFile,
                                        readSameFile,
                                        keyenceLotPos,
                                        readOnlyLastLine,
                                        sendWhenEmpty
                                        );
                                    list_fileListener.Add(f);
                                    break;


                                case "AUTH":
                                    // Having an AUTH element turns on remindMe so the credentials
                                    // are written again on the next save; the values are also
                                    // copied into APICaller's static fields.
                                    remindMe = true;
                                    login = reader.GetAttribute("login");
                                    apiKey = Encrypt.DecryptString(reader.GetAttribute("apiKey"));
                                    apiAdress = reader.GetAttribute("apiAdress");
                                    APICaller.apiAddress = apiAdress;
                                    APICaller.login = login;
                                    APICaller.apiKey = apiKey;
                                    break;

                                case "PARAM":
                                    GlobalLib.suppressFiles = reader.GetAttribute("suppressFiles") == "true";
                                    GlobalLib.delayFirstRead = reader.GetAttribute("delayFirstRead") == "true";
                                    string suppressAfter = reader.GetAttribute("suppressAfter");
                                    // A missing suppressAfter keeps the current value; a
                                    // non-numeric one makes int.Parse throw, which fails the whole
                                    // read.
                                    GlobalLib.suppressAfter = suppressAfter == null ? GlobalLib.suppressAfter : int.Parse(suppressAfter);

                                    //Ici, si service
                                    if ((bool)Application.Current.Properties["withService"])
                                    {
                                        // Booleans concatenate as True/False, so the message looks
                                        // like Options;True;False;30 for delayFirstRead,
                                        // suppressFiles and suppressAfter.
                                        LaunchService("Options;" + GlobalLib.delayFirstRead + ";" + GlobalLib.suppressFiles + ";" + GlobalLib.suppressAfter);
                                    }

                                    break;
                            }
                        }
                    }
                }
                // Watchers are started only after the whole file has parsed, so a parse error
                // starts none of them.
                foreach (FileListener f in list_fileListener)
                {
                    if ((bool)Application.Current.Properties["withService"])
                    {
                        LaunchService(BuildConfig(f, "FLCreate"));
                    }
                    else
                    {
                        f.LoggerEvent += Global.OnLogReceived;
                        f.CreateWatcher();
                    }
                }
                foreach (DownloadListenerClass d in list_dlc)
                {
                    if ((bool)Application.Current.Properties["withService"])
                    {
                        LaunchService(BuildConfig(d, "DLCCreate"));
                    }
                    else
                    {
                        d.LoggerEvent += Global.OnLogReceived;
                        d.CreateWatcher();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                WriteLine("Error reading file : " + e.Message);
                // Fallback set: one blank download listener prepared by NonAPIset and one blank
                // surface file maker. The false result makes Ouvrir treat the document as unnamed.
                DownloadListenerClass d = new DownloadListenerClass();
                d.NonAPIset();
                Global.list_dlc = new ObservableCollection<DownloadListenerClass>
                {
                    d
                };
                Global.list_sfm = new ObservableCollection<SurfaceFileMakerClass>()
                {
                    new SurfaceFileMakerClass()
                };
                Global.list_fileListener = new ObservableCollection<FileListener>();
                return false;
            }
        }

        public static string GetTempFile()
        {
            // Fixed per-user location, overwritten on every save.
            return Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\data.xml";
        }
        public static void Writefile(string filename)
        {
            // The chosen file is written first, then the same content to data.xml; an exception in
            // the first write skips both the copy and the "File Saved" entry.
            WritefileRep(filename);
            WritefileRep(GetTempFile());
            WriteLine("File Saved");
        }

        public static void WritefileRep(string filename)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;




            using (XmlWriter writer = XmlWriter.Create(filename, settings))
            {
                writer.WriteStartDocument();
                // The root element carries the file path as its namespace URI, with the Version
                // attribute on it.
                writer.WriteStartElement("Document", filename);
                writer.WriteAttributeString("Version", Global.version);

                foreach (DownloadListenerClass dlc in list_dlc)
                {

                    // Attribute names mirror those Readfile looks up, and the text is element
                    // content so ReadElementContentAsString returns it.
                    writer.WriteStartElement("DLC");
                    writer.WriteAttributeString("FolderListened", dlc.Repertoire_depart);
                    writer.WriteAttributeString("FolderDestination", dlc.repertoire_destination);
                    writer.WriteAttributeString("filename", dlc.nom_fichier);
                    writer.WriteAttributeString("fileExtension", dlc.nom_extension);
                    writer.WriteString(dlc.text);
                    writer.WriteEndElement();
                }
                foreach (SurfaceFileMakerClass sfm in list_sfm)
                {
                    writer.WriteStartElement("SFM");
                    writer.WriteAttributeString("FolderListened", sfm.Repertoire_depart);
                    writer.WriteAttributeString("FolderDestination", sfm.repertoire_destination);
                    writer.WriteAttributeString("filename", sfm.Nom_fichier);
                    writer.WriteAttributeString("fileExtension", sfm.Nom_extension);

                    writer.WriteAttributeString("nomSupprimer", sfm.nom_supprimer);

                    foreach (SurfaceFileString sfs in sfm.List)
                    {
                        writer.WriteStartElement("SFMFILE");
                        writer.WriteAttributeString("original_file", sfs.original_file);
                        writer.WriteAttributeString("name", sfs.name);
                        writer.WriteAttributeString("nameInit", sfs.name_init);
                        writer.WriteAttributeString("extension", sfs.extension);
                        writer.WriteAttributeString("removePart", sfs.removePart);
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                }
                foreach (FileListener f in list_fileListener)
                {
                    writer.WriteStartElement("API");
                    writer.WriteAttributeString("Id", f._id);
                    writer.WriteAttributeString("PieceId", f.piece._id);
                    writer.WriteAttributeString("ImportId", f.import._id);
                    writer.WriteAttributeString("PathOfFile", f.pathOfFile);
                    writer.WriteAttributeString("PatternOfFile", f.patternOfFile);
                    // Booleans are written as lowercase "true"/"false" because Readfile compares
                    // against "true" exactly.
                    writer.WriteAttributeString("ReadSameFile", f.readSameFile ? "true" : "false");
                    writer.WriteAttributeString("ReadOnlyLastLine", f.readOnlyLastLine ? "true" : "false");
                    writer.WriteAttributeString("SendWhenEmpty", f.sendWhenEmpty ? "true" : "false");
                    writer.WriteAttributeString("KeyenceLotPos", f.LotPosInLine.ToString());
                    writer.WriteEndElement();
                }
                // The key passes through Encrypt.EncryptString here and through DecryptString in
                // Readfile.
                if (remindMe)
                {
                    writer.WriteStartElement("AUTH");
                    writer.WriteAttributeString("login", login);
                    writer.WriteAttributeString("apiKey", Encrypt.EncryptString(apiKey));
                    writer.WriteAttributeString("apiAdress", apiAdress);
                    writer.WriteEndElement();
                }
                // PARAM is always written, so reopening a file restores these GlobalLib options.
                writer.WriteStartElement("PARAM");
                    writer.WriteAttributeString("suppressFiles", GlobalLib.suppressFiles ? "true" : "false");
                    writer.WriteAttributeString("suppressAfter", GlobalLib.suppressAfter.ToString());
                    writer.WriteAttributeString("delayFirstRead", GlobalLib.delayFirstRead ? "true" : "false");
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }
        /// <summary>
        /// Two overloads exist because each library class defines its own LoggerEventArgs; both
        /// forward the text to WriteLine.
        /// </summary>
        public static void OnLogReceived(object sender, FileListenerLib.FileListener.LoggerEventArgs e)
        {
            WriteLine(e.Log);
        }
        public static void OnLogReceived(object sender, FileListenerLib.DownloadListenerClass.LoggerEventArgs e)
        {
            WriteLine(e.Log);
        }


        public static void LaunchService(String config)
        {
            // Client end of the local FileListenerPipe; only the first ';'-separated field, the
            // verb, is logged.
            NamedPipeClientStream cPipe = new NamedPipeClientStream("FileListenerPipe");
            WriteLine("Sending data to service : " + config.Split(';')[0]);
            using (StreamWriter sw = new StreamWriter(cPipe))
            {
                try
                {
                    // Waits up to 5000 ms for the server; a timeout or write error is logged and
                    // swallowed, so callers continue without knowing whether the command arrived.
                    cPipe.Connect(5000);
                    sw.WriteLine(config);
                    sw.Flush();
                    sw.Close();
                }
                catch (Exception e)
                {
                    WriteLine("Couldn't connect to FileListenerPipe " + e.Message);
                }
                finally
                {
                    cPipe.Close();
                }
            }
        }

        public static string BuildConfig(FileListener f, String Verbe)
        {
            // Twelve ';'-separated fields in this order: verb, id, path, pattern, lot position,
            // three lowercase booleans, login, API key, API address, import id. None of them is
            // escaped, unlike the DLC text.
            string config = Verbe + ";" + f._id + ";" + f.pathOfFile + ";" + f.patternOfFile + ";" + f.LotPosInLine + ";"
                            + (f.readSameFile ? "true" : "false") + ";" + (f.readOnlyLastLine ? "true" : "false") + ";"
                            + (f.sendWhenEmpty ? "true" : "false") + ";" + Global.login + ";" + Global.apiKey + ";"
                            + Global.apiAdress + ";" + f.import._id;
            // The key is masked as **** in the log; when it is null or empty the config is logged
            // unchanged.
            WriteLine(string.IsNullOrEmpty(Global.apiKey) ? config : config.Replace(Global.apiKey, "****"));
            return config;
        }

        public static String BuildConfig(DownloadListenerClass dlc, String Verbe)
        {
            // Seven fields: verb, id, file name, extension, listened folder, destination folder,
            // then the prepared text last.
            string config = Verbe + ";" + dlc._id + ";" + dlc.nom_fichier + ";" + dlc.nom_extension + ";" + dlc.Repertoire_depart + ";"
                            + dlc.repertoire_destination + ";";
           string text = PrepareText(dlc.text);
            config = config + text;
            WriteLine(config);
            return config;
        }
        private static String PrepareText(String text)
        {
            // Semicolons become ||| and newlines &&&, so the text cannot add fields or split the
            // single line that LaunchService writes: a;b, a newline, then c becomes a|||b&&&c.
            return text.Replace(";", "|||").Replace("\n", "&&&");
        }
    }
}
