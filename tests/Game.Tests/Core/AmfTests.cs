/*
 * Writes Amf messages with SerializeAmf and reads them back with Decode, then checks the values.
 * The cases are ints beyond the AMF3 range, numeric text under a comma-decimal culture, a missing
 * list and truncated bytes.
 */
using System.Globalization;
using System.Linq;
using Xunit;

namespace Game.Tests.Core
{
    public class AmfTests
    {
        /// <summary>
        /// Decode must report that it consumed every serialized byte. A reader that stops early or
        /// reads past the end fails here, before any value is checked.
        /// </summary>
        static Amf RoundTrip(Amf value)
        {
            var bytes = value.SerializeAmf().ToArray();
            var read = new Amf();
            Assert.Equal(bytes.Length, read.Decode(bytes, bytes.Length));
            return read;
        }

        [Fact]
        public void MessageWrittenAndReadBackKeepsItsValues()
        {
            var message = new Amf();
            message["cmd"] = "auth";
            message["uniqid"] = 42;
            message["ratio"] = 0.25;
            message["ok"] = true;
            var list = new Amf();
            list.Add("auth");
            list.Add(-7);
            message["args"] = list;

            var read = RoundTrip(message);

            Assert.Equal("auth", read["cmd"].ToStr());
            Assert.Equal(42, read.GetInt("uniqid", 0));
            Assert.Equal(0.25, read["ratio"].DoubleValue());
            Assert.True(read["ok"].BoolValue());
            Assert.Equal(2, read["args"].IndexedSize());
            Assert.Equal("auth", read["args"][0].ToStr());
            Assert.Equal(-7, read["args"][1].IntValue());
        }

        [Fact]
        public void IntegersOutsideTheAmf3RangeStillRoundTrip()
        {
            var message = new Amf();
            // AMF3 integers hold 29 bits, from -2^28 to 2^28-1. 1<<29 is 536870912 and -(1<<29) is
            // -536870912, both outside that range, while (1<<28)-1, 268435455, is the top of it.
            message["big"] = 1 << 29;
            message["small"] = -(1 << 29);
            message["edge"] = (1 << 28) - 1;

            var read = RoundTrip(message);

            Assert.Equal(1 << 29, read["big"].IntValue());
            Assert.Equal(-(1 << 29), read["small"].IntValue());
            Assert.Equal((1 << 28) - 1, read["edge"].IntValue());
        }

        [Fact]
        public void NumericTextReadsAsDotDecimalOnACommaDecimalDevice()
        {
            var message = new Amf();
            message["price"] = "2.5";
            var culture = CultureInfo.CurrentCulture;
            // de-DE uses a comma for decimals and a dot for grouping, so parsing "2.5" with the
            // current culture would give 25. The checks expect the dot to be read as a decimal
            // point.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var read = RoundTrip(message);

                Assert.Equal(2.5, read["price"].DoubleValue());
                Assert.Equal(2, read["price"].IntValue());
            }
            finally
            {
                // The culture is restored in finally, so later tests on this thread do not run
                // under de-DE when an assertion fails.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void MissingListIteratesNothing()
        {
            var message = new Amf();
            message["cmd"] = "auth";

            var read = RoundTrip(message);

            var count = 0;
            // Indexing a key that was never written must give a value that iterates as empty, not
            // null or an exception.
            foreach (Amf arg in read["args"])
            {
                count++;
            }
            Assert.Equal(0, count);
        }

        [Fact]
        public void TruncatedBytesAreRejected()
        {
            var message = new Amf();
            message["name"] = "a long enough string";
            var bytes = message.SerializeAmf().ToArray();

            // With the last three bytes cut off, Decode must return a negative count.
            Assert.True(new Amf().Decode(bytes.Take(bytes.Length - 3).ToArray(), bytes.Length - 3) < 0);
        }
    }
}
