/*
 * Reads values from an instrument on a serial port through native dch_32.dll calls and types each
 * one into the focused window as keystrokes. Main takes the port name and channel from the command
 * line and passes them to ListenToSteinWald. That method loops: initialise the port, reset,
 * request a value with the foot switch watched, format it and send it.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace SteinWaldListener
{
    internal class Program
    {
        [DllImport("dch_32.dll", EntryPoint = "HINET_Init2")]
        public static extern int HINET_Init2(String param);
        [DllImport("dch_32.dll", EntryPoint = "HINET_Get")]
        public static extern int HINET_Get(int DesiredValue, int ChannelNum, ref double val, int watchFootSwitchOnly);
        [DllImport("dch_32.dll", EntryPoint = "HINET_Reset")]
        public static extern int HINET_Reset(int ChannelNumber);

        private static void Main(string[] args)
        {
            try
            {
                // With fewer than two arguments, indexing args throws; the catch prints the
                // exception and waits for a key so the console stays open.
                var com = args[0];
                // A missing or non-numeric channel leaves 0, which ListenToSteinWald raises to 1.
                int.TryParse(args[1], out var channel);
                Console.WriteLine("Main : " + com + ", " + channel);
                ListenToSteinWald(com, channel);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex);
                Console.ReadKey();
            }
        }

        private static int ListenToSteinWald(string com, int channel)
        {
            channel = channel < 1 ? 1 : channel;
            int res = 0;
            try
            {
                double value=0.1;
                // A nonzero result counts as success here. The port string fixes 9600 baud, no
                // parity, 8 data bits and 1 stop bit. The port is initialised again before each
                // reading; the loop ends only when initialisation fails or an exception occurs.
                while (HINET_Init2(com + ":9600,n,8,1")!=0)
                {
                    HINET_Reset(0);
                    Console.WriteLine("Waiting for a pedal press!");
                    res = HINET_Get(0, channel, ref value, 1);
                    // SendKeys reserves braces, so "{{}" types "{" and "{}}" types "}". Channel 2
                    // with value 3.5 types Galberio{"values":[{"numInstrument":2,"value" :
                    // "3.5"}]} and then Enter.
                    String steinWaldMessage = "Galberio{{}" + "\"values\":" + "[{{}" +
                                     "\"numInstrument\":" + channel + "," + "\"value\" : " + "\"" + value + "\"" +
                                     "{}}" +
                                     "]" + "{}}" +
                                     "\r";
                    Console.WriteLine("SteinWald data - isOk: " + res + " - value :" + steinWaldMessage);
                    SendKeys.SendWait(steinWaldMessage);
                }
                // This is reached only after initialisation returns 0, and it is typed into the
                // focused window just like readings.
                SendKeys.SendWait("Unable to init steinwald is a steinwald truly connected?");
            }
            catch (Exception ex)
            {
                Console.WriteLine("SteinWald is not correctly configured - " + ex);
            }

            // This is the last HINET_Get result, or 0 if no reading was taken; Main ignores it.
            return res;
        }
    }
}
