/*
 * Turns text into settings and keystrokes. ParseDataFromLine reads a configuration line and stores
 * the mode, the instrument number, the instrument name and a configured, unopened SerialPort in
 * Options. ParseFromSPLine then uses the stored name and mode to reformat each instrument line
 * into a SendKeys string, which EscapeSpecialCharacters finishes.
 */
using System;
using System.IO.Ports;
using System.Text.RegularExpressions;

namespace TalmeTo.Classes.GalbeRio
{
    class SuperParser
    {
        //Lit la configuration reçue sur le pipe et prépare le port série correspondant
        public static bool ParseDataFromLine(string line)
        {
            try
            {
                var instanceOp = Options.Instance;
                // The stored port is replaced before any field is read, so a caller that needs the
                // earlier port must fetch it first.
                instanceOp.SetPortCom(new SerialPort());
                // Everything up to the first ':' is dropped; with no ':' IndexOf gives -1 and the
                // whole line is kept. Field 0 is not used, so "X:a;COM3;5;MUX" gives port COM3,
                // number 5 and name MUX. With fewer than four fields an exception is thrown and
                // false is returned.
                line = line.Substring(line.IndexOf(':') + 1);
                var parameters = line.Split(';');
                var portName = parameters[1];
                if (portName == "*")
                {
                    portName = DetectPortCom.ScanPorts();
                }

                int numInstrument;
                // A numeric third field selects addressed mode with that number; any other text
                // selects multiplexed mode with number 0.
                if (int.TryParse(parameters[2], out numInstrument))
                {
                    instanceOp.SetMode(Options.ListenMode.Adressed);
                    instanceOp.SetNumInstrument(numInstrument);
                }
                else
                {
                    instanceOp.SetMode(Options.ListenMode.Multiplexed);
                    instanceOp.SetNumInstrument(0);
                }

                var instrumentName = parameters[3];
                instanceOp.SetInstrumentName(instrumentName);
                SerialPort serialPort;
                // D50S uses 4800 baud, 7 data bits, even parity and two stop bits; every other
                // name gets 9600 baud 8N1.
                if (instrumentName == "D50S")
                {
                    serialPort = new SerialPort(portName)
                    {
                        BaudRate = 4800,
                        DataBits = 7,
                        Parity = Parity.Even,
                        StopBits = StopBits.Two,
                        Handshake = Handshake.None
                    };
                }
                else
                {
                    serialPort = new SerialPort(portName)
                    {
                        BaudRate = 9600,
                        DataBits = 8,
                        Parity = Parity.None,
                        StopBits = StopBits.One,
                        Handshake = Handshake.None
                    };
                }
                instanceOp.SetPortCom(serialPort);
            }
            catch (Exception ex)
            {
                Global.WriteLine("Error : " + line + " : " + ex.Message);
                return false;
            }
            return true;
        }

        //Transforme une ligne reçue de l'instrument en texte à envoyer au clavier
        internal static string ParseFromSPLine(string indata)
        {
            var instanceOp = Options.Instance;
            indata = indata.Trim();
            try
            {
                var toSend = "";
                var value = "";
                var numInstrument = "";
                switch (instanceOp.GetInstrumentName())
                {
                    case "RawData":
                        // Braces in the line are typed as themselves, as "{{}" and "{}}".
                        toSend = Regex.Replace(indata, "[{}]", "{$0}") + "\r";
                        break;
                    case "M400":
                        var count = 0;
                        var values = indata.Split(',');
                        if (instanceOp.GetMode() == Options.ListenMode.Adressed)
                        {
                            // Braces are written as {{} and {}} so SendKeys types them. For
                            // "1.2,3.4" the entries get numbers 1 and 2, each value keeps a
                            // trailing space, and the last comma is cut before the closing part is
                            // added.
                            toSend = "Galberio{{}\"values\":[ ";
                            foreach (var measure in values)
                            {
                                count++;
                                toSend = toSend + "{{}\"numInstrument\":" + count + ",\"value\" : \"" + measure + " \"{}},";
                            }
                            toSend = toSend.Substring(0, toSend.Length - 1) + "]{}}\r";
                        }
                        else
                        {
                            foreach (var measure in values)
                            {
                                toSend = toSend + measure + "\r";
                            }
                        }
                        break;
                    case "MUX":
                        // The number runs from the second character to the first ':', with one
                        // leading zero dropped. The value is the text after the last space, so
                        // "A05:X 12.50" gives 5 and 12.50. A missing ':' or space makes Substring
                        // throw, and an empty string is returned.
                        numInstrument = indata.Substring(1, indata.IndexOf(':') - 1);
                        numInstrument = numInstrument.StartsWith("0") ? numInstrument.Substring(1) : numInstrument;
                        value = indata.Substring(indata.LastIndexOf(" ")).Trim();
                        if (instanceOp.GetMode() == Options.ListenMode.Adressed)
                            toSend = "Galberio{{}\"values\":[{{}\"numInstrument\":" + numInstrument + ",\"value\" : \"" + value + "\"{}}]{}}\r";
                        else
                            toSend = value + "\r";
                        break;
                    case "DMX-3":
                        // The line is rejected unless the two characters after the first space are
                        // "MW". Offsets 5 and 6 are fixed, so "12 MW-0012.3456" gives sign "-" and
                        // value "0012.3456". They fall right after "MW" only when the text before
                        // the space is two characters long.
                        if (indata.Substring(indata.IndexOf(' ') + 1, 2) != "MW")
                            return "";
                        value = indata.Substring(6, 9);
                        numInstrument = indata.Substring(0, indata.IndexOf(' '));
                        var sign = indata.Substring(5, 1) == "-" ? "-" : "";
                        if (instanceOp.GetMode() == Options.ListenMode.Adressed)
                            toSend = "Galberio{{}\"values\":[{{}\"numInstrument\":" + numInstrument + ",\"value\" : \"" + sign + value + "\"{}}]{}}\r";
                        else
                            toSend = sign + value + "\r";
                        break;
                    case "D50S":
                        toSend = indata + "\r";
                        break;
                    default:
                        toSend = Regex.Replace(indata, "[{}]", "{$0}") + "\r";
                        break;
                }

                // Braces are not in the escaped set, so the {{} and {}} produced above pass
                // through unchanged rather than being wrapped again.
                toSend = EscapeSpecialCharacters(toSend);
                return toSend;
            }
            catch (Exception ex)
            {
                Global.WriteLine("Error parsing line : " + ex.Message);
                return "";
            }
        }

        //Entoure d'accolades les caractères spéciaux de SendKeys
        private static string EscapeSpecialCharacters(string text)
        {
            var result = "";
            foreach (var character in text)
            {
                switch (character)
                {
                    case '%':
                    case '(':
                    case ')':
                    case '+':
                    case '^':
                    case '~':
                        result = string.Concat(result, "{", character.ToString(), "}");
                        break;
                    default:
                        result += character.ToString();
                        break;
                }
            }
            return result;
        }
    }
}
