// Stand-in for the file listener service, which can't be had here. It reads the lines TalmeTo
// sends on the pipe FileListenerPipe (Global.LaunchService) and runs FileListenerLib's watchers.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using FileListenerLib;
using FileListenerLib.Objects;

namespace FileListenerService
{
    internal class Program
    {
        private static readonly Dictionary<string, DownloadListenerClass> list_dlc = new Dictionary<string, DownloadListenerClass>();
        private static readonly Dictionary<string, FileListener> list_fileListener = new Dictionary<string, FileListener>();

        private static void Main(string[] args)
        {
            Console.WriteLine("Serving pipe FileListenerPipe");
            while (true)
            {
                string line;
                using (NamedPipeServerStream serverStream = new NamedPipeServerStream("FileListenerPipe", PipeDirection.InOut))
                {
                    serverStream.WaitForConnection();
                    using (StreamReader reader = new StreamReader(serverStream))
                    {
                        // TalmeTo's start connects and closes at once: that gives null here.
                        line = reader.ReadLine();
                    }
                }
                if (!string.IsNullOrEmpty(line))
                {
                    try
                    {
                        Handle(line);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Unable to handle " + line.Split(';')[0] + " : " + e.Message);
                    }
                }
            }
        }

        private static void Handle(string line)
        {
            // The text of a DLC line is last, with "|||" for its ';' and "&&&" for its line feeds.
            string[] f = line.Split(new[] { ';' }, 7);
            string id = f.Length > 1 ? f[1] : "";
            switch (f[0])
            {
                case "DLCCreate":
                case "DLCModify":
                    StopDlc(id);
                    DownloadListenerClass dlc = new DownloadListenerClass
                    {
                        _id = id,
                        nom_fichier = f[2],
                        nom_extension = f[3],
                        Repertoire_depart = f[4],
                        repertoire_destination = f[5],
                        text = f[6].Replace("|||", ";").Replace("&&&", "\n")
                    };
                    dlc.LoggerEvent += (s, e) => Console.WriteLine("DLC " + id + " : " + e.Log);
                    list_dlc[id] = dlc;
                    Console.WriteLine(f[0] + " " + id + " : " + f[4] + " -> " + Path.Combine(f[5], f[2] + "." + f[3]));
                    dlc.CreateWatcher();
                    break;

                case "DLCDelete":
                    StopDlc(id);
                    Console.WriteLine("DLCDelete " + id);
                    break;

                case "FLCreate":
                    f = line.Split(';');
                    APICaller.login = f[8];
                    APICaller.apiKey = f[9];
                    APICaller.apiAddress = f[10];
                    StopFl(id);
                    FileListener fl = new FileListener(id, new Piece("", ""), new Import(f[11], "", ""), f[2], f[3],
                        bool.Parse(f[5]), int.Parse(f[4]), bool.Parse(f[6]), bool.Parse(f[7]));
                    fl.LoggerEvent += (s, e) => Console.WriteLine("FL " + id + " : " + e.Log);
                    list_fileListener[id] = fl;
                    Console.WriteLine("FLCreate " + id + " : " + f[2] + " " + f[3] + " -> " + f[10] + " import " + f[11]);
                    fl.CreateWatcher();
                    break;

                case "FLDelete":
                    StopFl(id);
                    Console.WriteLine("FLDelete " + id);
                    break;

                case "Options":
                    GlobalLib.delayFirstRead = bool.Parse(f[1]);
                    GlobalLib.suppressFiles = bool.Parse(f[2]);
                    GlobalLib.suppressAfter = int.Parse(f[3]);
                    Console.WriteLine("Options : delayFirstRead " + GlobalLib.delayFirstRead + ", suppressFiles "
                                      + GlobalLib.suppressFiles + ", suppressAfter " + GlobalLib.suppressAfter);
                    break;

                default:
                    Console.WriteLine("Unknown line " + f[0]);
                    break;
            }
        }

        private static void StopDlc(string id)
        {
            if (list_dlc.TryGetValue(id, out DownloadListenerClass dlc))
            {
                dlc.StopWatcher();
                list_dlc.Remove(id);
            }
        }

        private static void StopFl(string id)
        {
            if (list_fileListener.TryGetValue(id, out FileListener fl))
            {
                fl.StopWatcher();
                list_fileListener.Remove(id);
            }
        }
    }
}
