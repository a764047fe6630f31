/*
 * Builds NeoModelExt from the two inputs its constructor takes, a string and a byte array, and
 * checks the thermostat and sensor arrays it fills. In the "!7" text form the records follow one
 * another, each led by its type character. In the "!8" form held in a compressed block, each
 * record is led by a control character for its kind and then the index of the element it fills. A
 * wrong prefix for the form, or a record cut short, must throw ParseStatusException.
 */
using System;
using System.Text;
using DraviNor.Model;
using Xunit;

namespace DraviNor.Tests
{
    /// <summary>
    /// The extended status arrives as "!7"/"!8" text or as an LZJB block of "!8" text.
    /// </summary>
    public class NeoModelExtTests
    {
        /// <summary>
        /// Record '1': set point bits (-10.0), mode, real state, window, 24 histogram bytes.
        /// </summary>
        const string Thermostat = "1C1200000" + "3" + "1" + "0" + "0102030405060708090A0B0C0D0E0F101112131415161718";

        /// <summary>
        /// Record '2': four wireless sensors (available, connected, temperature tenths, humidity,
        /// battery).
        /// </summary>
        const string Wireless = "2" + "1100FA2D0" + "10FF9CFF0" + "008000FF0" + "110000320";

        /// <summary>
        /// Frames a block the way the constructor reads it: two bytes holding the uncompressed
        /// length, in BitConverter's machine byte order, then the LZJB output.
        /// </summary>
        static byte[] Compressed(string text)
        {
            var plain = Encoding.UTF8.GetBytes(text);
            var block = LZJB.Compress(plain);
            var bytes = new byte[block.Length + 2];
            // The cast to ushort limits the text to 65535 bytes.
            BitConverter.GetBytes((ushort)plain.Length).CopyTo(bytes, 0);
            block.CopyTo(bytes, 2);
            return bytes;
        }

        [Fact]
        public void TextFormFillsThermostatAndWirelessSensors()
        {
            // The wireless record follows the thermostat record directly, with no separator.
            var ext = new NeoModelExt("!7" + Thermostat + Wireless);

            Assert.Equal(-10.0f, ext.Thermostats[0].ThermostatSetPoint);
            Assert.Equal(3, ext.Thermostats[0].ThermostatMode);
            Assert.True(ext.Thermostats[0].ThermostatRealState);
            Assert.False(ext.Thermostats[0].ThermostatWindowOpened);
            Assert.Equal(0x18, ext.Thermostats[0].ThermostatHistogram[23]);
            Assert.True(ext.WirelessSensors[0].Available && ext.WirelessSensors[0].Connected);
            Assert.Equal(25.0f, ext.WirelessSensors[0].Temperature);
            Assert.Equal(45, ext.WirelessSensors[0].Humidity);
            // Sensor 1 still gives a temperature even though its connected flag is off.
            Assert.Equal(-10.0f, ext.WirelessSensors[1].Temperature);
            Assert.False(ext.WirelessSensors[1].Connected);
            Assert.True(ext.WirelessSensors[2].Temperature <= -273);
            // No is the sensor's position: 3 for the fourth.
            Assert.Equal(3, ext.WirelessSensors[3].No);
        }

        [Fact]
        public void CompressedFormFillsThermostatsAndSensors()
        {
            var text = new StringBuilder("!8");
            // Kind 1 fills the thermostat with index 3.
            text.Append("\u00013C12000002" + "1" + "1");
            for (int i = 0; i < 8; i++)
            {
                text.Append("\u0002" + i + "00FA01");
                text.Append("\u0003" + i + "002D80");
            }
            // Kinds 4 and 7 fill the CO2 and PM10 sensors at index 0.
            text.Append("\u00040" + "03E802" + "\u00070" + "001400");

            var ext = new NeoModelExt(Compressed(text.ToString()));

            Assert.True(ext.Thermostats[3].ThermostatEnabled);
            Assert.Equal(-10.0f, ext.Thermostats[3].ThermostatSetPoint);
            Assert.Equal(2, ext.Thermostats[3].ThermostatMode);
            // A thermostat without a record stays disabled.
            Assert.False(ext.Thermostats[0].ThermostatEnabled);
            Assert.Equal(25.0f, ext.TempSensors[7].Value);
            Assert.True(ext.TempSensors[7].ThaAlarm);
            Assert.Equal(0, ext.TempSensors[7].State);
            Assert.Equal(45f, ext.HumiditySensors[5].Value);
            Assert.Equal(1, ext.HumiditySensors[5].State);
            Assert.Equal(1000f, ext.Co2Sensors[0].Value);
            Assert.True(ext.Co2Sensors[0].ThbAlarm);
            Assert.Equal(20f, ext.Pm10Sensors[0].Value);
        }

        [Fact]
        public void BadPrefixIsAParseError()
        {
            Assert.Throws<ParseStatusException>(() => new NeoModelExt("!9" + Thermostat));
            // A compressed block must start with "!8"; "!7" text is rejected even when its records
            // are valid.
            Assert.Throws<ParseStatusException>(() => new NeoModelExt(Compressed("!7" + Thermostat)));
        }

        [Fact]
        public void CutShortRecordIsAParseError()
        {
            // Thirty characters end the 60-character thermostat record inside its histogram.
            Assert.Throws<ParseStatusException>(() => new NeoModelExt("!7" + Thermostat.Substring(0, 30)));
            // Twenty characters end the wireless record one character into its third sensor,
            // because each sensor takes 9 after the leading "2".
            Assert.Throws<ParseStatusException>(() => new NeoModelExt("!7" + Wireless.Substring(0, 20)));
            // A compressed thermostat record that stops after a few characters fails the same way.
            Assert.Throws<ParseStatusException>(() => new NeoModelExt(Compressed("!8\u00013C1200")));
        }
    }
}
