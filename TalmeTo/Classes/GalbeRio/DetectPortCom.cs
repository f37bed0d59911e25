/*
 * Finds a serial port name to use when none is given. With exactly one port present, that port is
 * returned without being opened. Otherwise each port is tried at 9600 baud, 8 data bits, no parity
 * and one stop bit, and the first that opens is returned. SendToRS232 writes a string to an open
 * port and collects the first reply bytes that arrive within about one second.
 */
using System;
using System.IO.Ports;

namespace TalmeTo.Classes.GalbeRio
{
    class DetectPortCom
    {

        public static string ScanPorts()
        {
            string[] ports = SerialPort.GetPortNames();
            Global.WriteLine("No port given searching one : ");
            foreach (var portName in ports)
            {
                Global.WriteLine("portNames : " + portName);
            }

       
            // With no ports, or with every open attempt failing below, an exception is thrown, so
            // the caller gets a port name or an exception.
            if (ports.Length == 0)
            {
                throw new Exception("Unable to find any COM connected to this machine !");
            }
            else if (ports.Length == 1)
                return ports[0];
            foreach (var port in ports)
            {
                try
                {
                    Global.WriteLine("Trying to open Port " + port);
                    SerialPort serialPort = new SerialPort(port)
                    {
                        BaudRate = 9600,
                        Parity = Parity.None,
                        StopBits = StopBits.One,
                        DataBits = 8,
                        Handshake = Handshake.None
                    };
                    // The port is opened only to test that opening succeeds, then closed at once,
                    // so the returned name refers to a closed port.
                    serialPort.Open();
                    serialPort.Close();
                    Global.WriteLine(port + " opened listening on it");
                    return serialPort.PortName;
                }
                catch(Exception ex)
                {
                    Global.WriteLine("Le port "+port+" n'a pas pu être ouvert");
                }

            }
            throw new Exception("Unable to open any COM connected to this machine !");

            }

        private static string SendToRS232(string s, SerialPort sp)
        {

            string ss = "";
            bool endOfLine = false;
            int bytes, size = 0;
            sp.DiscardInBuffer();
            sp.DiscardOutBuffer();
            sp.Write(s);
            DateTime startTime = DateTime.UtcNow;
            TimeSpan elapsedTime = DateTime.UtcNow - startTime;

            while(!endOfLine && elapsedTime.TotalMilliseconds < 1000)
            {
                byte[] dataBuffer = new byte[11];
                if (sp.BytesToRead > 0)
                {
                    bytes = sp.BytesToRead; 
                    if (bytes > 11)
                        bytes = 11;
                    size += bytes;
                    sp.Read(dataBuffer, 0, bytes);
                    // GetString decodes all 11 bytes of the buffer, and the Substring keeps only
                    // the first size characters, dropping the unused zero bytes. The loop ends
                    // after the first read that finds any data.
                    ss += System.Text.Encoding.ASCII.GetString(dataBuffer);
                    endOfLine = true;
                    ss = ss.Substring(0,size);
                }
                elapsedTime = DateTime.UtcNow - startTime;
            }
            sp.DiscardInBuffer();
            sp.DiscardOutBuffer();
            return ss;
        }

    }
}
