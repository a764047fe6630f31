/*
 * Holds one snapshot of thermostats and sensor readings, filled by parsing a device status
 * message. The parameterless constructor builds fixed-size arrays of default objects. Both parsing
 * constructors chain to it first, so each record overwrites only the slot it names and every
 * unmentioned slot keeps its defaults. The string constructor reads a plain-text message. The byte
 * constructor decompresses a length-prefixed LZJB payload, decodes it as UTF-8 and reads a
 * different record layout. Both advance one cursor through the text, and any failure reaches the
 * caller as ParseStatusException.
 */
using System;
using System.Globalization;
using System.Text;
using DraviNor.Model.Beans;

namespace DraviNor.Model
{
    public class NeoModelExt
    {
        /// <summary>
        /// NeoModel.Reason of the threshold replies: thresholds read, and thresholds saved.
        /// </summary>
        public static class SiteReasons
        {
            public const int NeoThrInfoMessage = 50;
            public const int NeoThrSaveStatusMessage = 51;
        }

        public byte Reason;//0-push,1-reply

        /// <summary>
        /// Eight slots. The text form writes only slot 0 and leaves it disabled, while a binary 0x1
        /// record enables whichever slot it names.
        /// </summary>
        public Thermostat[] Thermostats;

        /// <summary>
        /// Entries stay null unless a text record '2' fills all four, so readers must allow for
        /// null.
        /// </summary>
        public WirelessSensor[] WirelessSensors;
        public Sensor[] TempSensors;//存0-7
        public Sensor[] HumiditySensors;
        public Sensor[] Co2Sensors;
        public Sensor[] HvocSensors;
        /// <summary>
        /// The CO2 and HVOC groups have eight slots, but PM2.5 and PM10 have one each, so a binary
        /// record naming any sensor number other than 0 for them fails.
        /// </summary>
        public Sensor[] Pm25Sensors;
        public Sensor[] Pm10Sensors;

        public NeoModelExt()
        {
            // Every thermostat starts disabled, so a caller can tell which slots a binary message
            // actually reported.
            Thermostats = new Thermostat[8];
            for (int i = 0; i < Thermostats.Length; i++)
            {
                Thermostats[i] = new Thermostat();
                Thermostats[i].ThermostatEnabled = false;
            }

            // The groups get Type codes 2 to 7 in the order temperature, humidity, CO2, HVOC,
            // PM2.5, PM10. No equals the array index, and State stays 0 until a record sets bit 7.
            TempSensors = new Sensor[8];
            for (int i = 0; i < TempSensors.Length; i++)
            {
                TempSensors[i] = new Sensor();
                TempSensors[i].Type = 2;
                TempSensors[i].No = (byte)i;
                TempSensors[i].State = 0;
            }

            HumiditySensors = new Sensor[8];
            for (int i = 0; i < HumiditySensors.Length; i++)
            {
                HumiditySensors[i] = new Sensor();
                HumiditySensors[i].Type = 3;
                HumiditySensors[i].No = (byte)i;
                HumiditySensors[i].State = 0;
            }

            Co2Sensors = new Sensor[8];
            for (int i = 0; i < Co2Sensors.Length; i++)
            {
                Co2Sensors[i] = new Sensor();
                Co2Sensors[i].Type = 4;
                Co2Sensors[i].No = (byte)i;
                Co2Sensors[i].State = 0;
            }

            HvocSensors = new Sensor[8];
            for (int i = 0; i < HvocSensors.Length; i++)
            {
                HvocSensors[i] = new Sensor();
                HvocSensors[i].Type = 5;
                HvocSensors[i].No = (byte)i;
                HvocSensors[i].State = 0;
            }

            Pm25Sensors = new Sensor[1];
            for (int i = 0; i < Pm25Sensors.Length; i++)
            {
                Pm25Sensors[i] = new Sensor();
                Pm25Sensors[i].Type = 6;
                Pm25Sensors[i].No = (byte)i;
                Pm25Sensors[i].State = 0;
            }
            Pm10Sensors = new Sensor[1];
            for (int i = 0; i < Pm10Sensors.Length; i++)
            {
                Pm10Sensors[i] = new Sensor();
                Pm10Sensors[i].Type = 7;
                Pm10Sensors[i].No = (byte)i;
                Pm10Sensors[i].State = 0;
            }

            WirelessSensors = new WirelessSensor[4];
        }

        /// <summary>
        /// Parses the text form. The tag character is consumed before it is compared, so an
        /// unrecognised tag is skipped one character at a time.
        /// </summary>
        public NeoModelExt(string content) : this()
        {
            try
            {
                int index = 0;
                // Either prefix is accepted here, while the byte form accepts only "!8".
                if (!content.StartsWith("!7")&&!content.StartsWith("!8"))
                {
                    throw new ParseStatusException("Bad prefix");
                }
                index += 2;
                while (index < content.Length)
                {
                    char c = content[index++];
                    // The record takes 59 characters after its tag: 8 hex for the set point, 1
                    // mode digit, 2 flag characters and 24 two-digit hex histogram bytes.
                    if (c == '1')//恒温器状态
                    {
                        long i = Int64.Parse(content.Substring(index, 8), NumberStyles.HexNumber);
                        // The eight hex digits are the raw float bits. They are parsed as Int64
                        // and truncated unchecked to int, so values above 7FFFFFFF become negative
                        // ints; for example, "C1200000" gives the bits of -10.0f.
                        Thermostats[0].ThermostatSetPoint = BitConverter.ToSingle(BitConverter.GetBytes(unchecked((int)i)), 0);
                        index += 8;
                        Thermostats[0].ThermostatMode = Byte.Parse(content.Substring(index++, 1));
                        // Only the character '1' counts as true; any other character yields false.
                        Thermostats[0].ThermostatRealState = content[index++] == '1';
                        Thermostats[0].ThermostatWindowOpened = content[index++] == '1';
                        for (int i1 = 0; i1 < 24; i1++)
                        {
                            Thermostats[0].ThermostatHistogram[i1] = Byte.Parse(content.Substring(index, 2), NumberStyles.HexNumber);
                            index += 2;
                        }
                    }
                    else if (c == '2')//无线设备状态
                    {
                        // Each of the four sensors consumes exactly 9 characters, 36 in all. No is
                        // set after construction, so the array position decides the number.
                        for (int j = 0; j < WirelessSensors.Length; j++)
                        {
                            WirelessSensors[j] = new WirelessSensor(content.Substring(index, 9));
                            WirelessSensors[j].No =(byte)j;
                            index += 9;
                        }
                    }
                }
            }
            catch (ParseStatusException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                // Any other failure, such as a short string or a non-hex digit, is rethrown with
                // only its message and without the inner exception.
                throw new ParseStatusException(e.Message);
            }
        }

        /// <summary>
        /// Parses the compressed form: two length bytes, then LZJB data whose decoded text starts
        /// with "!8" and holds records tagged by control characters 0x1 to 0x7.
        /// </summary>
        public NeoModelExt(byte[] bytes) : this()
        {
            try
            {
                // The first two bytes give the uncompressed size in the machine's byte order,
                // which is little-endian on common platforms; the output buffer is sized to it.
                byte[] unCompressBytes = new byte[(int)BitConverter.ToUInt16(new[] { bytes[0], bytes[1] }, 0)];
                int length = bytes.Length - 2;
                byte[] compressBytes = new Byte[length];
                Array.Copy(bytes, 2, compressBytes, 0, length);

                // The count returned by Decompress replaces length and bounds the UTF-8 decoding
                // below.
                length = LZJB.Decompress(compressBytes, unCompressBytes);

                string value = Encoding.GetEncoding("UTF-8").GetString(unCompressBytes, 0, length);

                int index = 0;
                if (!value.StartsWith("!8"))
                {
                    throw new ParseStatusException("Bad prefix");
                }

                index += 2;
                while (value.Length > index)
                {
                    char c = value[index];
                    index++;
                    switch (c)
                    {
                        case (char)0x1://恒温器状态
                            // The thermostat number is one hex digit. Any digit from 8 to F
                            // indexes past the eight slots and ends up as ParseStatusException.
                            byte no = Byte.Parse(value.Substring(index, 1), NumberStyles.HexNumber);
                            index++;
                            Thermostats[no].ThermostatEnabled = true;
                            // Int32 hex parsing reads the eight digits as two's complement bits,
                            // so "41C80000" becomes the float 25.0.
                            Thermostats[no].ThermostatSetPoint = BitConverter.ToSingle(BitConverter.GetBytes(Convert.ToInt32(Int32.Parse(value.Substring(index, 8), NumberStyles.HexNumber))), 0);
                            index += 8;
                            Thermostats[no].ThermostatMode = Byte.Parse(value.Substring(index++, 1));
                            Thermostats[no].ThermostatRealState = value[index++] == '1';
                            Thermostats[no].ThermostatWindowOpened = value[index++] == '1';
                            break;
                        case (char)0x2://第一组温度传感器
                            // Sensor records take 7 characters after the tag: a decimal sensor
                            // number, 4 hex digits of value and 2 hex digits of status.
                            int sensorNo = Int32.Parse(value.Substring(index, 1));
                            index++;
                            short tv = Int16.Parse(value.Substring(index, 4), NumberStyles.HexNumber);
                            // The Int16 hex parse is signed and the value is divided by ten. For
                            // example, "00FA" gives 250 and so 25.0, while "FF9C" gives -100 and
                            // so -10.0.
                            TempSensors[sensorNo].Value = tv / 10.0f;
                            index += 4;
                            byte b = Byte.Parse(value.Substring(index, 2), NumberStyles.HexNumber);
                            index += 2;
                            // Status bit 0 sets ThaAlarm, bit 1 ThbAlarm and bit 7 State. For
                            // example, "83" (0x83) sets all three.
                            TempSensors[sensorNo].ThaAlarm = (b & 0x1) == 1;
                            TempSensors[sensorNo].ThbAlarm = ((b >> 1) & 0x1) == 1;
                            bool state = ((b >> 7) & 0x1) == 1;
                            if (state)
                            {
                                TempSensors[sensorNo].State = 1;
                            }
                            else
                            {
                                TempSensors[sensorNo].State = 0;
                            }
                            break;
                        case (char)0x3://第二组传感器
                            int humiditySensorNo = Int32.Parse(value.Substring(index, 1));
                            index++;
                            short humidityValue = Int16.Parse(value.Substring(index, 4), NumberStyles.HexNumber);
                            // Unlike temperature, this group and the groups below store the raw
                            // integer with no scaling.
                            HumiditySensors[humiditySensorNo].Value = humidityValue;
                            index += 4;
                            byte humidityB = Byte.Parse(value.Substring(index, 2), NumberStyles.HexNumber);
                            index += 2;
                            HumiditySensors[humiditySensorNo].ThaAlarm = ((humidityB & 0x1) == 1);
                            HumiditySensors[humiditySensorNo].ThbAlarm = (((humidityB >> 1) & 0x1) == 1);
                            bool humiditySensorState = ((humidityB >> 7) & 0x1) == 1;
                            if (humiditySensorState)
                            {
                                HumiditySensors[humiditySensorNo].State = 1;
                            }
                            else
                            {
                                HumiditySensors[humiditySensorNo].State = 0;
                            }
                            break;
                        case (char)0x4://第三组传感器
                            int co2SensorNo = Int32.Parse(value.Substring(index, 1));
                            index++;
                            short co2Value = Int16.Parse(value.Substring(index, 4), NumberStyles.HexNumber);
                            Co2Sensors[co2SensorNo].Value = co2Value;
                            index += 4;
                            byte co2B = Byte.Parse(value.Substring(index, 2), NumberStyles.HexNumber);
                            index += 2;
                            Co2Sensors[co2SensorNo].ThaAlarm = (((co2B) & 0x1) == 1);
                            Co2Sensors[co2SensorNo].ThbAlarm = ((co2B >> 1) & 0x1) == 1;
                            bool co2SensorState = ((co2B >> 7) & 0x1) == 1;
                            if (co2SensorState)
                            {
                                Co2Sensors[co2SensorNo].State = 1;
                            }
                            else
                            {
                                Co2Sensors[co2SensorNo].State = 0;
                            }
                            break;
                        case (char)0x5://第四组传感器
                            int hvocSensorNo = Int32.Parse(value.Substring(index, 1));
                            index++;
                            short hvocValue = Int16.Parse(value.Substring(index, 4), NumberStyles.HexNumber);
                            HvocSensors[hvocSensorNo].Value = hvocValue;
                            index += 4;
                            byte hvocB = Byte.Parse(value.Substring(index, 2), NumberStyles.HexNumber);
                            index += 2;
                            HvocSensors[hvocSensorNo].ThaAlarm = (hvocB & 0x1) == 1;
                            HvocSensors[hvocSensorNo].ThbAlarm = ((hvocB >> 1) & 0x1) == 1;
                            bool hvocSensorState = ((hvocB >> 7) & 0x1) == 1;
                            if (hvocSensorState)
                            {
                                HvocSensors[hvocSensorNo].State = 1;
                            }
                            else
                            {
                                HvocSensors[hvocSensorNo].State = 0;
                            }
                            break;
                        case (char)0x6:
                            // Only 0 is valid here, since Pm25Sensors holds a single slot.
                            int pm25sensorNo = Int32.Parse(value.Substring(index, 1));
                            index++;
                            short pm25Value = Int16.Parse(value.Substring(index, 4), NumberStyles.HexNumber);
                            Pm25Sensors[pm25sensorNo].Value = pm25Value;
                            index += 4;
                            byte pm25B = Byte.Parse(value.Substring(index, 2), NumberStyles.HexNumber);
                            index += 2;
                            Pm25Sensors[pm25sensorNo].ThaAlarm = (pm25B & 0x1) == 1;
                            Pm25Sensors[pm25sensorNo].ThbAlarm = ((pm25B >> 1) & 0x1) == 1;
                            bool pm25SensorsState = ((pm25B >> 7) & 0x1) == 1;
                            if (pm25SensorsState)
                            {
                                Pm25Sensors[pm25sensorNo].State = 1;
                            }
                            else
                            {
                                Pm25Sensors[pm25sensorNo].State = 0;
                            }
                            break;
                        case (char)0x7:
                            int pm10SensorNo = Int32.Parse(value.Substring(index, 1));
                            index++;
                            short pm10Value = Int16.Parse(value.Substring(index, 4), NumberStyles.HexNumber);
                            Pm10Sensors[pm10SensorNo].Value = pm10Value;
                            index += 4;
                            byte pm10B = Byte.Parse(value.Substring(index, 2), NumberStyles.HexNumber);
                            index += 2;
                            Pm10Sensors[pm10SensorNo].ThaAlarm = (pm10B & 0x1) == 1;
                            Pm10Sensors[pm10SensorNo].ThbAlarm = ((pm10B >> 1) & 0x1) == 1;
                            bool pm10SensorsState = ((pm10B >> 7) & 0x1) == 1;
                            if (pm10SensorsState)
                            {
                                Pm10Sensors[pm10SensorNo].State = 1;
                            }
                            else
                            {
                                Pm10Sensors[pm10SensorNo].State = 0;
                            }

                            // The switch has no default case, so an unknown tag character is
                            // skipped and parsing continues with the next character.
                            break;
                    }
                }
            }
            catch (ParseStatusException e)
            {
                throw e;
            }
            catch (Exception e)
            {
                throw new ParseStatusException(e.Message);
            }
        }
    }
}
