/*
 * Process-wide single holder of a serial port, a listen mode, an instrument number and an
 * instrument name, reached through get/set pairs that check nothing. Until set, they hold null,
 * Adressed (the enum's first value), 0 and null. The port is held by reference, so every reader
 * gets the same SerialPort object.
 */
using System.IO.Ports;

namespace TalmeTo.Classes.GalbeRio
{
    /// <summary>
    /// Singleton holding the listening settings that SuperParser sets and GalbeRioController reads.
    /// </summary>
    class Options
    {
        public enum ListenMode { Adressed, Multiplexed }

        public static Options Instance { get; } = new Options();

        private SerialPort portCom;
        private ListenMode mode;
        private int numInstrument;
        private string instrumentName;

        /// <summary>
        /// Private, so Instance is the only object of this class.
        /// </summary>
        private Options()
        {
        }

        public void SetPortCom(SerialPort portCom) { this.portCom = portCom; }
        public SerialPort GetPortCom() { return portCom; }
        public void SetMode(ListenMode mode) { this.mode = mode; }
        public ListenMode GetMode() { return mode; }
        public void SetNumInstrument(int numInstrument) { this.numInstrument = numInstrument; }
        public int GetNumInstrument() { return numInstrument; }
        public void SetInstrumentName(string instrumentName) { this.instrumentName = instrumentName; }
        public string GetInstrumentName() { return instrumentName; }
    }
}
