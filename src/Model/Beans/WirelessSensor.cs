using System;
using System.Globalization;
using SQLite;

namespace DraviNor.Model.Beans
{
    /// <summary>
    /// A wired or wireless temperature/humidity sensor of a panel other than Neo64 (numbers 0 and
    /// 1 wired, 2 to 5 wireless): its stored name, and its reading. Temperature -273 or lower and
    /// Humidity 255 mean no reading.
    /// </summary>
    public class WirelessSensor
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Site { get; set; }
        public int No { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// A Sensor.Types code, on Neo64 lists that mix both kinds.
        /// </summary>
        [Ignore]
        public byte Type { get; set; }
        [Ignore]
        public bool Selected { get; set; }
        [Ignore]
        public bool Available { get; set; }
        [Ignore]
        public bool Connected { get; set; }
        [Ignore]
        public float Temperature { get; set; } = -273;
        [Ignore]
        public int Humidity { get; set; } = 255;

        [Ignore]
        public string TemperatureStr => string.Format("{0:0.0} °C", Temperature);
        [Ignore]
        public string HumidityStr => Humidity + " %";

        public WirelessSensor()
        {
        }

        /// <summary>
        /// Reads the 9-character record of the extended status: available '1', connected '1',
        /// four hex digits of the temperature in tenths as a signed 16-bit value ("8000" none),
        /// two hex digits of the humidity ("FF" none) and a battery flag that is not read.
        /// </summary>
        public WirelessSensor(string content)
        {
            if (content.Length != 9)
            {
                throw new FormatException("Wireless sensor record is not 9 characters");
            }
            Available = content[0] == '1';
            Connected = content[1] == '1';
            short t = short.Parse(content.Substring(2, 4), NumberStyles.HexNumber);
            Temperature = t == short.MinValue ? -273 : t / 10.0f;
            Humidity = byte.Parse(content.Substring(6, 2), NumberStyles.HexNumber);
        }

        /// <summary>
        /// Copies the reading (availability, connection, values) into s.
        /// </summary>
        public void Copy(WirelessSensor s)
        {
            s.Available = Available;
            s.Connected = Connected;
            s.Temperature = Temperature;
            s.Humidity = Humidity;
        }
    }
}
