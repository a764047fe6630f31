using System;
using System.Globalization;

namespace DraviNor.Model
{
    /// <summary>
    /// The panel's hardware report, its reply to the "hardware" SMS command on panels other than
    /// Neo64: 23 comma-separated fields, "*H", the module id, the time (yy-MM-dd HH:mm:ss), then
    /// value and mode of Temp0A, Temp0B, Temp1A, Temp1B, Hum0A, Hum0B, Hum1A, Hum1B, AnalogA and
    /// AnalogB in that order. Values use '.' as decimal point and "--.-" when absent (the value
    /// then stays 0); modes are 0 (-), 1 (+) and 2 (not available).
    /// </summary>
    public class HardwareModel
    {
        public float Temp0A { get; }
        public byte Temp0AMode { get; }
        public float Temp0B { get; }
        public byte Temp0BMode { get; }
        public float Temp1A { get; }
        public byte Temp1AMode { get; }
        public float Temp1B { get; }
        public byte Temp1BMode { get; }
        public byte Hum0A { get; }
        public byte Hum0AMode { get; }
        public byte Hum0B { get; }
        public byte Hum0BMode { get; }
        public byte Hum1A { get; }
        public byte Hum1AMode { get; }
        public byte Hum1B { get; }
        public byte Hum1BMode { get; }
        public float AnalogA { get; }
        public byte AnalogAMode { get; }
        public float AnalogB { get; }
        public byte AnalogBMode { get; }

        /// <summary>
        /// Throws ParseHardwareException when the text is not such a report.
        /// </summary>
        public HardwareModel(string text)
        {
            try
            {
                var f = text.Trim().TrimEnd('#').Split(',');
                if (f.Length != 23 || f[0] != "*H")
                {
                    throw new ParseHardwareException("Not a hardware report");
                }
                DateTime.ParseExact(f[2], "yy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                Temp0A = Value(f[3]);
                Temp0AMode = Mode(f[4]);
                Temp0B = Value(f[5]);
                Temp0BMode = Mode(f[6]);
                Temp1A = Value(f[7]);
                Temp1AMode = Mode(f[8]);
                Temp1B = Value(f[9]);
                Temp1BMode = Mode(f[10]);
                Hum0A = checked((byte)Value(f[11]));
                Hum0AMode = Mode(f[12]);
                Hum0B = checked((byte)Value(f[13]));
                Hum0BMode = Mode(f[14]);
                Hum1A = checked((byte)Value(f[15]));
                Hum1AMode = Mode(f[16]);
                Hum1B = checked((byte)Value(f[17]));
                Hum1BMode = Mode(f[18]);
                AnalogA = Value(f[19]);
                AnalogAMode = Mode(f[20]);
                AnalogB = Value(f[21]);
                AnalogBMode = Mode(f[22]);
            }
            catch (ParseHardwareException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new ParseHardwareException(e.Message, e);
            }
        }

        static float Value(string s)
        {
            return s == "--.-" ? 0 : float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        static byte Mode(string s)
        {
            var mode = byte.Parse(s, CultureInfo.InvariantCulture);
            if (mode > 2)
            {
                throw new ParseHardwareException("Bad mode " + s);
            }
            return mode;
        }
    }
}
