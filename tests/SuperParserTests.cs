/*
 * Checks SuperParser.ParseFromSPLine for each instrument in both listen modes. Parsing reads the
 * instrument name and mode from the Options.Instance singleton, so Parse sets both before each
 * call. In Adressed mode a reading becomes a Galberio JSON message with numbered instruments. In
 * Multiplexed mode it becomes bare values, each ending in '\r'.
 */
using TalmeTo.Classes.GalbeRio;
using Xunit;

namespace TalmeTo.Tests
{
    public class SuperParserTests
    {
        private static string Parse(string instrument, Options.ListenMode mode, string line)
        {
            // Shared singleton state: the order of these two calls before parsing is what selects
            // the format.
            Options.Instance.SetInstrumentName(instrument);
            Options.Instance.SetMode(mode);
            return SuperParser.ParseFromSPLine(line);
        }

        [Fact]
        public void ParseFromSPLine_TypesEachInstrumentsReading()
        {
            // M400 splits on commas and numbers the values 1 and 2 in order, keeping the space
            // before '\r'.
            Assert.Equal("Galberio{{}\"values\":[ {{}\"numInstrument\":1,\"value\" : \"1.5 \"{}},{{}\"numInstrument\":2,\"value\" : \"2.5 \"{}}]{}}\r",
                Parse("M400", Options.ListenMode.Adressed, "1.5,2.5\r"));
            Assert.Equal("1.5\r2.5\r", Parse("M400", Options.ListenMode.Multiplexed, "1.5,2.5\r"));

            // '+' is a SendKeys special character, typed as "{+}".
            Assert.Equal("Galberio{{}\"values\":[{{}\"numInstrument\":3,\"value\" : \"{+}12.345\"{}}]{}}\r",
                Parse("MUX", Options.ListenMode.Adressed, "N03: mm +12.345\r"));
            Assert.Equal("{+}12.345\r", Parse("MUX", Options.ListenMode.Multiplexed, "N03: mm +12.345\r"));

            // DMX-3 keeps the instrument number as written ("01") and yields nothing for an "ST"
            // line.
            Assert.Equal("Galberio{{}\"values\":[{{}\"numInstrument\":01,\"value\" : \"-0012.3456\"{}}]{}}\r",
                Parse("DMX-3", Options.ListenMode.Adressed, "01 MW-0012.3456\r"));
            Assert.Equal("", Parse("DMX-3", Options.ListenMode.Adressed, "01 ST 0012.3456\r"));

            // D50S trims surrounding spaces, and RawData escapes parentheses as "{(}" and "{)}".
            Assert.Equal("12.50\r", Parse("D50S", Options.ListenMode.Multiplexed, " 12.50 \r"));
            Assert.Equal("a{(}b{)}\r", Parse("RawData", Options.ListenMode.Multiplexed, "a(b)\r"));
        }
    }
}
