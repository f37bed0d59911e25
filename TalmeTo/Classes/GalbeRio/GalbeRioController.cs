using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

namespace TalmeTo.Classes.GalbeRio
{
  /// <summary>
  /// Le contrôleur permet l'initialisation des instruments de mesure et le démarrage des différents services nécessaires à l'établissement des
  /// communications.
  /// </summary>
  class GalbeRioController
    {

        private  string tmpSPData;
        private bool alive;
        /// <summary>
        /// Starts true because no helper has been launched yet, so the first message never tries to
        /// kill it.
        /// </summary>
        private bool SteinProcessExited =true;
        public GalbeRioController()
        {
          
            alive = true; //On initialise la boucle infini à true.
            
        }
        Thread serverThread;
        Process SteinProcess;
        public bool LaunchOrRelaunch()
        {
            SteinProcess = new Process();
            
            // The pipe server runs on its own thread because WaitForConnection and ReadLine block.
            serverThread = new Thread(StartServer);
            serverThread.Start();//On lance le thread secondaire de maniere asynchrone.
            // The helper path depends on the current directory, not on the executable's folder.
            SteinProcess.StartInfo.FileName = Path.Combine(Environment.CurrentDirectory,@"SteinWald\SteinWaldListener.exe");
            // Needed so Exited fires and SteinProcessExited becomes true again once the helper
            // ends.
            SteinProcess.EnableRaisingEvents = true;
            SteinProcess.Exited += SteinProcess_Exited;
            SteinProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            SteinProcess.StartInfo.CreateNoWindow = false;
            return true;
        }

        //Le thread secondaire va créer un serveur sur le pipe d'intitulé ralredorPipe
        public void StartServer()
        {

            try
            {
                //Tant que la boucle est vraie
                while (alive)
                {
                    //On crée le pipe
                    NamedPipeServerStream serverStream = new NamedPipeServerStream("RalredorPipe", PipeDirection.InOut);


                    //Le programme attend la création d'un client
                    serverStream.WaitForConnection();

                    //On crée un stream pour attendre la réception de message
                    StreamReader sr = new StreamReader(serverStream);
                    //On attend la réception de messages

                    string messagereceived = sr.ReadLine();
                    // A client that connects and sends nothing, or an empty line, is dropped
                    // without touching the current configuration.
                    if (string.IsNullOrEmpty(messagereceived))
                    {
                        sr.Close();
                        serverStream.Close();
                        serverStream.Dispose();
                        continue;
                    }
                    if (!SteinProcessExited && !SteinProcess.HasExited)
                    {
                        // A running helper is killed before new settings are applied; the pause
                        // gives it time to release the serial port.
                        SteinProcess.Kill();
                        Thread.Sleep(200);
                    }


                    // The previous instrument's port is closed once the new settings parse, so it
                    // stops typing and the same port can be opened again.
                    var previousPort = Options.Instance.GetPortCom();
                    //On traite le payload que l'on vient de recevoir
                    if (SuperParser.ParseDataFromLine(messagereceived))
                    {
                        previousPort?.Close();
                        StartListening();
                    }

                    else
                        Global.WriteLine("Parametre non correct la configuration reste la même");



                    sr.Close();
                    serverStream.Close();
                    serverStream.Dispose();
                }
            }
            catch (Exception ex)
            {
                Global.WriteLine("Pipe connection failed : " + ex.Message);
                // Any pipe error ends the loop for good; no new configuration is accepted after
                // that.
                alive = false;
            }
        }

        private void StartListening()
        {
            //On recupère notre instance singleton
            var instanceOp = Options.Instance;
            //le port de notre programme

            var serialPort = instanceOp.GetPortCom();
            Global.WriteLine("Listening to port " + serialPort.PortName + " on Instrument Number " + instanceOp.GetNumInstrument() + " and Instrument Name " + instanceOp.GetInstrumentName() + " with mode : " + instanceOp.GetMode());


            //Le traitement est différent d'un instrument sans protocol et d'un instrument avec
            if (instanceOp.GetInstrumentName() == "Steinwald")
            {
                try
                {
                  
                    // The helper receives the port name and instrument number as two
                    // space-separated arguments.
                    SteinProcess.StartInfo.Arguments = serialPort.PortName+" "+instanceOp.GetNumInstrument();
                    Console.WriteLine("ArgsLine");
                    Console.WriteLine(SteinProcess.StartInfo.Arguments);
                    SteinProcess.Start();
                    // Only set after a successful start, so a failed launch is never killed later.
                    SteinProcessExited = false;
                }catch(Exception e)
                {
                    Console.WriteLine("Unable to launch SteinWaldListener : " +e );
                }

            }
            else
            {
                try
                {
                    serialPort.Open();
                }
                catch (Exception e)
                {
                    Global.WriteLine("Le port ne peut être ouvert veuillez vérifier la configuration");
                    return;
                }
                //On nettoie les buffer in & out
                serialPort.DiscardInBuffer();
                serialPort.DiscardOutBuffer();
                //Si c'est un multiplex(certaine mise en configuration à faire)
                if (instanceOp.GetInstrumentName() == "M400" || instanceOp.GetInstrumentName() == "MUX" || instanceOp.GetInstrumentName() == "DMX-3")
                {
                    // Multiplexer instruments get a reset command before the mode is chosen.
                    serialPort.Write("@*R\r\n");
                    //Si le mode choisis par l'utilisateur est réglé sur adressable on s'adresse à l'instrument correspondant.
                    if (instanceOp.GetMode() == Options.ListenMode.Adressed)
                    {
                        // Example: instrument number 1 sends "@*N1".
                        serialPort.Write("@*N" + instanceOp.GetNumInstrument() + "\r\n"); //Exemple S01                     
                    }
                    else
                    {
                        serialPort.Write("@*R\r\n");
                    }
                }

                //On event handler lancera le traitement et l'envoi des informations de la ligne désormais traité.
                serialPort.DataReceived += DataReceivedHandler;
            }
        }


        /// <summary>
        /// Runs on a serial port thread; partial lines are kept in tmpSPData across calls until a
        /// carriage return arrives.
        /// </summary>
        private void DataReceivedHandler(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {

                var indata = ((SerialPort)sender).ReadExisting();
                for (var i = 0; i < indata.Length; i++)
                {

                    // A carriage return ends a line; line feeds are dropped, so CR and CRLF
                    // endings both work.
                    if (indata[i] == '\r')
                    {
                        // Logged before the carriage return is appended.
                        Global.WriteLine("Received : " + tmpSPData);
                        tmpSPData += indata[i];
                        // SendWait types into whichever application has focus at that moment.
                        SendKeys.SendWait(SuperParser.ParseFromSPLine(tmpSPData));
                        tmpSPData = "";
                    }
                    else if (indata[i] != '\n')
                    {
                        tmpSPData += indata[i];
                    }

                }
            }
            catch (Exception ex)
            {
                Global.WriteLine("Error when receiving datas : " + ex.Message);
            }
        }

        private void SteinProcess_Exited(object sender, EventArgs e)
        {
          SteinProcessExited = true;
        }



    }
}
