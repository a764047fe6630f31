// Stand-in for the alarm and home-automation controller: turns its state into the payloads it
// sends (status, extended status, configuration, lists, threshold texts). All computed from
// DeviceState at the time of sending.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Newtonsoft.Json;

namespace DraviNor.Device
{
    public static class Replies
    {
        private static byte[] Json(object value) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));

        public static byte[] Message(byte type, string text) => Json(new { Type = type, Text = text });

        public static byte[] LoginReply(DeviceState s, int result, int slot)
        {
            return Json(new
            {
                result,
                deviceType = (int)s.Type,
                access = result == 0 ? Access(s, slot) : null,
                settingsCrc = result == 0 ? Crc(ConfigJson(s)) : 0,
                deviceLang = s.Lang,
                devicePhone = s.Phone
            });
        }

        private static Access Access(DeviceState s, int slot)
        {
            if (slot < 0)
            {
                return new Access { UserNo = 255 };
            }
            var u = s.Users[slot];
            return new Access
            {
                UserNo = (byte)slot, UserName = u.Name, IsZone1 = (u.Zones & 1) != 0, IsZone2 = (u.Zones & 2) != 0,
                IsZone3 = (u.Zones & 4) != 0, IsZone4 = (u.Zones & 8) != 0, IsRemote = u.Remote, CanLockInputs = u.LockInputs
            };
        }

        /// <summary>
        /// The rights of a slot; with withCode (the user editor) UserName carries the slot's code.
        /// </summary>
        public static byte[] Access(DeviceState s, int slot, bool withCode)
        {
            var a = Access(s, slot);
            if (withCode && slot >= 0)
            {
                a.UserName = s.Users[slot].Code;
            }
            return Json(a);
        }

        /// <summary>
        /// Code slots 1-31 (No = slot); the manager's slot is not listed.
        /// </summary>
        public static byte[] Users(DeviceState s)
        {
            return Json(Enumerable.Range(1, s.Users.Length - 1).Select(i => new User { No = (byte)i, Name = s.Users[i].Name, IsFree = s.Users[i].IsFree }).ToList());
        }

        public static byte[] Phones(DeviceState s)
        {
            return Json(s.Phones.Select((p, i) => new Contact { Idx = (ushort)i, Name = p.Name, Phone = p.Phone, Group = p.Group }).ToList());
        }

        /// <summary>
        /// count events from start, newest first.
        /// </summary>
        public static byte[] Events(DeviceState s, int start, int count)
        {
            return Json(Enumerable.Reverse(s.Events).Skip(Math.Max(0, start)).Take(count)
                .Select(e => new Event { Type = e.Type, Name = e.Name, Time = e.Time.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) }).ToList());
        }

        public static byte[] Presets(DeviceState s)
        {
            return Json(s.Shutters.Select((r, i) => Shutter(r, i)).ToList());
        }

        private static RollerShutter Shutter(ShutterState r, int i)
        {
            return new RollerShutter
            {
                No = i, Val = r.Position, Up = r.Target > r.Position, Down = r.Target < r.Position, ShowInfo = true,
                Preset1 = r.Presets[0], Preset2 = r.Presets[1], Preset3 = r.Presets[2]
            };
        }

        public static byte[] Profile(DeviceState s, int id)
        {
            var t = id < s.Thermostats.Count ? s.Thermostats[id] : null;
            return Json(new ThermostatProfile { Presents = t != null ? t.Profile.ToArray() : new float[5] });
        }

        public static void SetProfile(DeviceState s, int id, string json)
        {
            if (id < s.Thermostats.Count)
            {
                var p = JsonConvert.DeserializeObject<ThermostatProfile>(json);
                s.Thermostats[id].Profile = p.Presents.Take(5).ToArray();
                s.AddEvent(DeviceState.EvBeep, "Thermostat profile saved: " + s.Thermostats[id].Name);
            }
            else
            {
                s.AddEvent(DeviceState.EvTrouble, "Thermostat " + (id + 1) + " does not exist");
            }
        }

        /// <summary>
        /// "*GT&lt;type&gt;,&lt;no&gt;#" is answered "*LT&lt;type&gt;,&lt;no&gt;,&lt;modeA&gt;,&lt;modeB&gt;,&lt;A&gt;,&lt;B&gt;#";
        /// "*ST&lt;type&gt;,&lt;no&gt;,&lt;A&gt;,&lt;B&gt;#" stores them and is answered "*ST&lt;type&gt;,&lt;no&gt;,Y|N,Y|N,&lt;A&gt;,&lt;B&gt;#".
        /// </summary>
        public static string Threshold(DeviceState s, string request)
        {
            var f = request.Substring(3).TrimEnd('#').Split(',');
            int type = int.Parse(f[0]), no = int.Parse(f[1]);
            if (request.StartsWith("*GT"))
            {
                var t = s.GetThreshold(type, no);
                s.AddEvent(DeviceState.EvBeep, "Thresholds of sensor " + type + "/" + (no + 1) + " read");
                return "*LT" + type + "," + no + "," + t.ModeA + "," + t.ModeB + "," + DeviceState.F(t.A) + "," + DeviceState.F(t.B) + "#";
            }
            var ok = s.SetThreshold(type, no, float.Parse(f[2], CultureInfo.InvariantCulture), float.Parse(f[3], CultureInfo.InvariantCulture));
            var now = s.GetThreshold(type, no);
            return "*ST" + type + "," + no + "," + (ok.A ? "Y" : "N") + "," + (ok.B ? "Y" : "N") + "," + DeviceState.F(now.A) + "," + DeviceState.F(now.B) + "#";
        }

        public static byte[] Status(DeviceState s, bool viaBridge)
        {
            var m = new NeoModel
            {
                Reason = 0, DeviceMode = 1, DeviceLang = s.Lang, ModuleTime = s.Now, FirmwareVersion = s.FirmwareVersion,
                SupplyVoltage = 13.8f, NetworkStatus = 4, ModuleAcOk = true, UsingLocalPort1 = true, UsingBridge = viaBridge,
                RollerShutterCnt = s.Shutters.Count, ModFailCodeBinary = s.ModuleFailures, DeviceNoConnectionsBinary = s.NoConnections,
                DeviceFailCodesBinary = s.DeviceFailures, DeviceTampersBinary = s.Tampers, LowBatteriesBinary = s.LowBatteries
            };
            for (int i = 0; i < s.Zones.Count; i++)
            {
                var z = s.Zones[i];
                m.Zones.Add(new Zone
                {
                    No = (byte)i, Name = z.Name, IsArmed = z.Armed, IsNightArmed = z.Night, IsAlarm = z.Alarm, IsReady = s.ZoneReady(i),
                    OnDeparture = z.ExitTimer > 0, Timer = (ushort)z.ExitTimer
                });
            }
            for (int i = 0; i < s.Inputs.Count; i++)
            {
                m.Inputs.Add(new Input { No = (byte)i, Name = s.Inputs[i].Name, State = s.InputCode(s.Inputs[i]) });
            }
            for (int i = 0; i < s.Outputs.Count; i++)
            {
                var o = s.Outputs[i];
                m.Outputs.Add(new Output { No = (byte)i, Name = o.Name, State = s.OutputCode(o), IsOn = o.On, NoControl = o.NoControl });
            }
            m.RollerShutters = s.Shutters.Select((r, i) => Shutter(r, i)).ToList();
            for (int g = 0; g < s.ShutterGroups.Count; g++)
            {
                var members = m.RollerShutters.Where(r => (s.ShutterGroups[g].Mask >> r.No & 1) == 1).ToList();
                m.RollerShuttersGroups.Add(new RollerShutterGroup { No = g, Name = s.ShutterGroups[g].Name, Mask = s.ShutterGroups[g].Mask, Up = members.Any(r => r.Up), Down = members.Any(r => r.Down) });
            }
            var temps = s.Sensors[2];
            for (int i = 0; i < 2; i++)
            {
                m.TempSensors.Add(new Sensor { No = i, Type = 2, State = (byte)(i < temps.Count ? (temps[i].Fault ? 1 : 0) : 2), Value = i < temps.Count ? temps[i].Value : 0 });
            }
            var hums = s.Sensors[3];
            for (int i = 0; i < 2; i++)
            {
                m.WiredHumSensors.Add(new WirelessSensor { No = i, Type = 3, Available = i < hums.Count, Connected = i < hums.Count, Humidity = i < hums.Count ? (int)hums[i].Value : 255 });
            }
            m.AnalogInputs.Add(new AnalogInput { No = 0, Name = s.Sensors[8][0].Name, Value = s.Sensors[8][0].Value, Unit = "V" });
            s.MacroStates.CopyTo(m.MacroControlStates, 0);
            return Json(m);
        }

        /// <summary>
        /// Neo64: [1][decompressed size u16 LE][LZJB of "!8" + records 0x01-0x07]. Others: [0]
        /// "!7" + thermostat record '1' + wireless record '2'.
        /// </summary>
        public static byte[] ExtStatus(DeviceState s)
        {
            var sb = new StringBuilder();
            if (s.IsNeo64)
            {
                sb.Append("!8");
                for (int i = 0; i < s.Thermostats.Count; i++)
                {
                    var t = s.Thermostats[i];
                    sb.Append('\x01').Append(i.ToString("X")).Append(BitConverter.SingleToInt32Bits(t.SetPoint).ToString("X8"))
                        .Append(t.Mode).Append(s.Heating(t) ? '1' : '0').Append('0');
                }
                foreach (var (type, tag) in new[] { (2, '\x02'), (3, '\x03'), (4, '\x04'), (5, '\x05'), (6, '\x06'), (7, '\x07') })
                {
                    var list = s.Sensors[type];
                    for (int i = 0; i < list.Count; i++)
                    {
                        var v = list[i].Value;
                        var t = s.GetThreshold(type, i);
                        int flags = (Beyond(v, t.A, t.ModeA) ? 1 : 0) | (Beyond(v, t.B, t.ModeB) ? 2 : 0) | (list[i].Fault ? 0x80 : 0);
                        sb.Append(tag).Append(i).Append(((short)Math.Round(type == 2 ? v * 10 : v)).ToString("X4")).Append(flags.ToString("X2"));
                    }
                }
                var text = Encoding.UTF8.GetBytes(sb.ToString());
                var packed = LZJB.Compress(text);
                return new byte[] { 1, (byte)text.Length, (byte)(text.Length >> 8) }.Concat(packed).ToArray();
            }
            var th = s.Thermostats[0];
            sb.Append("!7").Append('1').Append(BitConverter.SingleToInt32Bits(th.SetPoint).ToString("X8"))
                .Append(th.Mode).Append(s.Heating(th) ? '1' : '0').Append('0');
            foreach (var seconds in th.HeatingSeconds)
            {
                sb.Append(((int)Math.Min(60, seconds / 60)).ToString("X2"));
            }
            sb.Append('2');
            foreach (var w in s.Wireless)
            {
                sb.Append(w == null ? "008000FF0" : "11" + ((short)Math.Round(w.Value.Temperature * 10)).ToString("X4") + w.Value.Humidity.ToString("X2") + (w.Value.LowBattery ? '1' : '0'));
            }
            return new byte[] { 0 }.Concat(Encoding.UTF8.GetBytes(sb.ToString())).ToArray();
        }

        /// <summary>
        /// Mode 0 alarms below the threshold, mode 1 above it, mode 2 never.
        /// </summary>
        private static bool Beyond(float v, float threshold, int mode) => mode == 0 ? v < threshold : mode == 1 && v > threshold;

        public static byte[] ConfigReply(DeviceState s)
        {
            string config = ConfigJson(s);
            return Encoding.UTF8.GetBytes("{\"crc\":" + Crc(config) + ",\"config\":" + config + "}");
        }

        private static string ConfigJson(DeviceState s)
        {
            bool neo64 = s.IsNeo64;
            var c = new Config
            {
                gridsize = 0, canedit = true, sv = 21,
                widgets = Widgets(s),
                zones = s.Zones.Select(z => z.Name).ToList(),
                inputs = s.Inputs.Select(i => i.Name).ToList(),
                outputs = s.Outputs.Select(o => o.Name).ToList(),
                hums = s.Sensors[3].Select(x => x.Name).ToList(),
                shutters = s.Shutters.Select((r, i) => new RollerShutter { No = i, Name = r.Name, Type = r.Type }).ToList(),
                shutterGroups = s.ShutterGroups.Select((g, i) => new RollerShutterGroup { No = i, Name = g.Name, Mask = g.Mask }).ToList(),
            };
            if (neo64)
            {
                c.temps = s.Sensors[2].Select(x => x.Name).ToList();
                c.co2sens = s.Sensors[4].Select(x => x.Name).ToList();
                c.tvocsens = s.Sensors[5].Select(x => x.Name).ToList();
                c.smogsens = "Outdoor dust";
                c.th_en = s.Thermostats.Count > 0;
                c.thermostats = Enumerable.Range(0, 8).Select(i => i < s.Thermostats.Count
                    ? new Thermostat { th_en = true, th_name = s.Thermostats[i].Name, th_isens = s.Thermostats[i].Sensor, th_esens = 2 }
                    : new Thermostat { th_name = "Thermostat " + (i + 1) }).ToList();
            }
            else
            {
                // Two wired temperature sensors, then the four wireless ones.
                c.temps = s.Sensors[2].Take(2).Select(x => x.Name).Concat(s.Wireless.Select((w, i) => w?.Name ?? "Wireless " + (i + 1))).ToList();
                c.th_en = true;
                c.th_name = s.Thermostats[0].Name;
                c.th_isens = s.Thermostats[0].Sensor;
                c.th_esens = 1;
            }
            var zi = new bool[4][];
            var zo = new bool[4][];
            for (int z = 0; z < 4; z++)
            {
                zi[z] = s.Inputs.Select(i => i.Used && i.Zone == z && z < s.Zones.Count).ToArray();
                zo[z] = s.Outputs.Select((o, n) => n < 8 && o.Zone == z && z < s.Zones.Count).ToArray();
            }
            (c.Zone1Inputs, c.Zone2Inputs, c.Zone3Inputs, c.Zone4Inputs) = (zi[0], zi[1], zi[2], zi[3]);
            (c.Zone1Outputs, c.Zone2Outputs, c.Zone3Outputs, c.Zone4Outputs) = (zo[0], zo[1], zo[2], zo[3]);
            return JsonConvert.SerializeObject(c);
        }

        /// <summary>
        /// The dashboard: arming tiles for every zone, outputs, inputs, a light, blinds with the
        /// kitchen window, a macro, sensors, the wicket and the service tiles.
        /// </summary>
        private static List<Widget> Widgets(DeviceState s)
        {
            bool neo64 = s.IsNeo64;
            byte allZones = (byte)(neo64 ? 0x0F : 0x03);
            var list = new List<Widget>
            {
                W(1, "Arm", allZones),
                W(2, "Night arm", allZones),
                W(3, "Disarm", allZones),
                W(4, "Lights", neo64 ? new byte[] { 0x03, 0, 0, 0, 0, 0, 0, 0 } : new byte[] { 0x03, 0, 0, 0, 0, 0 }),
                W(7, "Inputs", neo64 ? new byte[] { 0xFF, 0xFF, 0, 0, 0, 0, 0, 0 } : new byte[] { 0xFF, 0xFF, 0, 0 }),
                W(15, s.Outputs[0].Name, 1, 0, 0, 0, 0),
                W(57, "Blinds", neo64 ? new byte[] { 1, 0, 0, 1, 1, 0x0F, 0, 0, 0, 4 } : new byte[] { 1, 0, 0, 1, 1, 0x0F, 0, 4 }),
                W(17, s.MacroNames[0], 0, 1, 0, 0, 2),
                W(6, "Temperature", neo64 ? new byte[] { 0, 0, 0, 0 } : new byte[] { 0 }),
                W(9, "Thermostat", 0, 0),
                W(33, "Wicket", 70, 0, 0, 0),
                W(12, "Events"),
                W(10, "Users"),
                W(13, "Failures"),
                W(37, "Information"),
                W(40, "Prepaid"),
                W(41, "Messages"),
                W(11, "Settings"),
                W(39, "Panic"),
                W(38, "Fire"),
                W(42, "Exit", 0),
            };
            // The sensor tiles: lists (mode 1 on a Neo64), readings, and the threshold tiles of
            // sensor 0 and the analog input with both sides (threshold number 3 for temperature,
            // 2 for the others).
            list.AddRange(neo64
                ? new[] { W(6, "Temperatures", 1, 0x0F, 0, 0), W(46, "Humidity", 1, 0x03, 0), W(48, "CO2", 0, 0, 0), W(50, "VOC", 0, 0, 0), W(52, "Dust"), W(36, "Climate", 0x0F, 0x03) }
                : new[] { W(6, "Wireless", 2), W(46, "Humidity", 0), W(36, "Climate", 0x3F) });
            list.AddRange(new[] { W(14, "Battery"), W(9, "Temp limits", 3, 0), W(47, "Humidity limits", 2, 0), W(45, "Battery limits", 2) });
            return list;
        }

        private static Widget W(byte type, string name, params byte[] data) => new Widget { type = type, name = name, data = data };

        /// <summary>
        /// CRC-32 of the configuration document, as its version stamp.
        /// </summary>
        private static int Crc(string text)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(text))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc >> 1) ^ (0xEDB88320u & (uint)-(int)(crc & 1));
                }
            }
            return (int)~crc;
        }
    }
}
