using System.IO.Pipes;
using System.Windows;
using FileListenerLib;

namespace TalmeTo
{
    /// <summary>
    /// Logique d'interaction pour App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The watchers run in the file listener service when it answers on its pipe, else in
            // this process.
            Properties["withService"] = ServiceAnswers();
            APICaller.LoggerEvent += Global.OnLogReceived;

            MainWindow mainWindow = new MainWindow();
            mainWindow.ShowMinimised();
        }

        /// <summary>
        /// Connects to the service's pipe and closes at once; the service ignores the empty
        /// connection.
        /// </summary>
        private static bool ServiceAnswers()
        {
            using (NamedPipeClientStream cPipe = new NamedPipeClientStream("FileListenerPipe"))
            {
                try
                {
                    cPipe.Connect(500);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
