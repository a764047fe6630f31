// Stand-in for the alarm and home-automation controller: the state a controller keeps and the
// rules by which the app's commands change it. Nothing here is a recording of a real device.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DraviNor.Model;

namespace DraviNor.Device
{
    /// <summary>
    /// Device families, numbered as SiteConnection.RemoteDeviceTypes numbers them.
    /// </summary>
    public enum DeviceType : byte { Neo = 0, Basic = Neo, Neo64 = 1 }

    /// <summary>
    /// One user code slot. Slot 0 is the manager; a slot with no code is free.
    /// </summary>
    public class UserSlot
    {
        public string Name;
        public string Code;
        public byte Zones;
        public bool Remote;
        public bool LockInputs;
        public bool IsFree => string.IsNullOrEmpty(Code);
    }

    public class ZoneState
    {
        public string Name;
        public bool Armed, Night, Alarm;
        /// <summary>Seconds left of the exit delay; 0 when no arming runs.</summary>
        public int ExitTimer;
        public bool ArmNight;
    }

    public class InputState
    {
        public string Name;
        public int Zone;
        public bool Used, Locked;
        /// <summary>An open (violated) input that is not locked makes its zone not ready.</summary>
        public bool Open;
    }

    public class OutputState
    {
        public string Name;
        public int Zone;
        public bool On, NoControl;
    }

    public class ShutterState
    {
        public string Name;
        public int Position = 100, Target = 100;
        public byte[] Presets = { 30, 60, 90 };
        /// <summary>1: a blind with slats, which tilt (Tilt, -90 to 90 degrees).</summary>
        public int Type, Tilt;
    }

    public class SensorState
    {
        public string Name;
        public float Value;
        /// <summary>The sensor does not answer the controller (state 1, "fail", in the statuses).</summary>
        public bool Fault;
    }

    public class ThresholdState
    {
        public float A, B;
        public int ModeA, ModeB;
    }

    public class ThermostatState
    {
        public string Name;
        public int Sensor;
        public float SetPoint;
        public byte Mode;
        public float[] Profile = { 22f, 20f, 18f, 16f, 7f };
        public double[] HeatingSeconds = new double[24];
    }

    public class EventEntry
    {
        public DateTime Time;
        public byte Type;
        public string Name;
    }

    /// <summary>
    /// A controller's whole state with the operations the app's commands perform on it. The
    /// caller serialises access (one lock); Tick advances timers by one second.
    /// </summary>
    public class DeviceState
    {
        // Event classes, as the app's event list and messages number them (0 alarm, 1 trouble).
        public const byte EvAlarm = 0, EvTrouble = 1;
        public const byte EvArmOn = (byte)Synergy.SynGSM3EventClasses.ARM_ON, EvArmedModeChange = (byte)Synergy.SynGSM3EventClasses.ARMED_MODE_CHANGE,
            EvZoneRestore = (byte)Synergy.SynGSM3EventClasses.ZONE_RESTORE, EvBeep = (byte)Synergy.SynGSM3EventClasses.BEEP;
        public const byte MsgSmsReply = 90, MsgUssdReply = 91;

        public DeviceType Type;
        public string DeviceId;
        public string TcpCode;
        public string Phone;
        public string Lang;
        public string FirmwareVersion = "2.1";
        public int ExitDelay;
        public TimeSpan ClockOffset;
        public decimal Balance = 12.34m;
        public readonly List<ZoneState> Zones = new List<ZoneState>();
        public readonly List<InputState> Inputs = new List<InputState>();
        public readonly List<OutputState> Outputs = new List<OutputState>();
        public readonly List<ShutterState> Shutters = new List<ShutterState>();
        public readonly List<(string Name, uint Mask)> ShutterGroups = new List<(string, uint)>();
        public readonly byte[] MacroStates = new byte[16];
        public readonly int[] MacroTimers = new int[16];
        public readonly string[] MacroNames = { "All lights on", "All lights off", "Close all blinds", "Open all blinds" };
        public readonly UserSlot[] Users = new UserSlot[32];
        /// <summary>Sensors by type (2 temperature, 3 humidity, 4 CO2, 5 HVOC, 6 PM2.5, 7 PM10, 8 analog).</summary>
        public readonly Dictionary<int, List<SensorState>> Sensors = new Dictionary<int, List<SensorState>>();
        public readonly Dictionary<(int Type, int No), ThresholdState> Thresholds = new Dictionary<(int, int), ThresholdState>();
        public readonly List<ThermostatState> Thermostats = new List<ThermostatState>();
        /// <summary>The four wireless sensors of the smaller devices (null = slot not in use).</summary>
        public readonly List<(string Name, float Temperature, byte Humidity, bool LowBattery)?> Wireless = new List<(string, float, byte, bool)?>();
        public readonly List<EventEntry> Events = new List<EventEntry>();
        public readonly List<(string Name, string Phone, char Group)> Phones = new List<(string, string, char)>();
        public readonly HashSet<string> PushTokens = new HashSet<string>();
        /// <summary>
        /// The current troubles as bit masks, as the status reports them: the module's own faults,
        /// devices without a connection, device faults, tampers and low batteries (bit n = number n + 1).
        /// </summary>
        public int ModuleFailures, NoConnections, DeviceFailures, Tampers, LowBatteries;

        public bool IsNeo64 => Type == DeviceType.Neo64;
        public DateTime Now => DateTime.Now + ClockOffset;

        public DeviceState(DeviceType type, string deviceId, string tcpCode, string phone, string lang, int exitDelay)
        {
            Type = type;
            DeviceId = deviceId;
            TcpCode = tcpCode;
            Phone = phone;
            Lang = lang;
            ExitDelay = exitDelay;

            string[] zoneNames = IsNeo64 ? new[] { "Ground floor", "First floor", "Garage", "Garden" } : new[] { "House", "Garage" };
            foreach (var n in zoneNames)
            {
                Zones.Add(new ZoneState { Name = n });
            }

            var inputs = new (string, int)[]
            {
                ("Front door", 0), ("Hall motion", 0), ("Living room motion", 0), ("Kitchen window", 0),
                ("Bedroom motion", 1), ("Bedroom window", 1), ("Bathroom window", 1), ("Stairs motion", 1),
                ("Garage door", 2), ("Garage motion", 2), ("Side gate", 2), ("Smoke detector", 0),
                ("Garden motion", 3), ("Terrace door", 3), ("Shed door", 3), ("Panel tamper", 0),
            };
            for (int i = 0; i < (IsNeo64 ? 64 : 32); i++)
            {
                var used = i < inputs.Length;
                Inputs.Add(new InputState
                {
                    Name = used ? inputs[i].Item1 : "Input " + (i + 1),
                    Zone = used ? inputs[i].Item2 % Zones.Count : 0,
                    Used = used
                });
            }

            var outputs = new (string, int)[]
            {
                ("Hall light", 0), ("Garden light", 3), ("Garage gate", 2), ("Heating", 0),
                ("Sprinkler", 3), ("Bedroom fan", 1), ("Terrace socket", 3), ("Siren", 0),
            };
            for (int i = 0; i < (IsNeo64 ? 48 : 32); i++)
            {
                Outputs.Add(new OutputState
                {
                    Name = i < outputs.Length ? outputs[i].Item1 : "Output " + (i + 1),
                    Zone = i < outputs.Length ? outputs[i].Item2 % Zones.Count : 0,
                    NoControl = i == 7
                });
            }

            string[] shutterNames = { "Living room blind", "Kitchen blind", "Dining room blind", "Office blind", "Bedroom blind", "Nursery blind", "Bathroom blind", "Attic blind" };
            for (int i = 0; i < (IsNeo64 ? 32 : 16); i++)
            {
                Shutters.Add(new ShutterState { Name = i < shutterNames.Length ? shutterNames[i] : "Blind " + (i + 1), Type = i == 3 ? 1 : 0 });
            }
            ShutterGroups.Add(("Ground floor blinds", 0x0Fu));
            ShutterGroups.Add(("First floor blinds", 0xF0u));
            ShutterGroups.Add(("South side", 0x15u));
            ShutterGroups.Add(("All named blinds", 0xFFu));

            for (int i = 0; i < MacroNames.Length; i++)
            {
                MacroStates[i] = 3;
            }

            Users[0] = new UserSlot { Name = "Manager", Code = "1234", Zones = 0x0F, Remote = true, LockInputs = true };
            Users[1] = new UserSlot { Name = "Anna", Code = "1111", Zones = 0x03, Remote = true, LockInputs = true };
            Users[2] = new UserSlot { Name = "Piotr", Code = "2222", Zones = 0x01, Remote = true };
            Users[3] = new UserSlot { Name = "Cleaner", Code = "3333", Zones = 0x01, Remote = false };
            for (int i = 4; i < Users.Length; i++)
            {
                Users[i] = new UserSlot { Name = "User " + i };
            }

            Sensors[2] = Named(new[] { ("Living room", 21.5f), ("Bedroom", 19.5f), ("Outdoor", 6.5f), ("Garage", 12.0f) });
            Sensors[3] = Named(new[] { ("Living room", 45f), ("Bathroom", 62f) });
            Sensors[4] = Named(new[] { ("Living room", 650f) });
            Sensors[5] = Named(new[] { ("Living room", 120f) });
            Sensors[6] = Named(new[] { ("Outdoor PM2.5", 12f) });
            Sensors[7] = Named(new[] { ("Outdoor PM10", 20f) });
            Sensors[8] = Named(new[] { ("Battery voltage", 12.3f) });
            for (int i = 0; i < 8; i++)
            {
                Thresholds[(2, i)] = i < Sensors[2].Count ? new ThresholdState { A = 18f, B = 26f, ModeA = 0, ModeB = 1 } : new ThresholdState { ModeA = 2, ModeB = 2 };
                Thresholds[(3, i)] = i < Sensors[3].Count ? new ThresholdState { A = 30f, B = 70f, ModeA = 0, ModeB = 1 } : new ThresholdState { ModeA = 2, ModeB = 2 };
            }
            Thresholds[(8, 0)] = new ThresholdState { A = 11.5f, B = 14.5f, ModeA = 0, ModeB = 1 };

            Thermostats.Add(new ThermostatState { Name = "Living room", Sensor = 0, SetPoint = 21f, Mode = 3 });
            if (IsNeo64)
            {
                Thermostats.Add(new ThermostatState { Name = "Bedroom", Sensor = 1, SetPoint = 20f, Mode = 2 });
            }

            Wireless.Add(("Bedroom", 20.5f, (byte)48, false));
            Wireless.Add(("Bathroom", 23.0f, (byte)61, false));
            Wireless.Add(("Garage", 8.5f, (byte)255, true));
            Wireless.Add(null);

            Phones.Add(("Manager", "600100200", 'A'));
            Phones.Add(("Anna", "600300400", 'B'));

            AddEvent(EvTrouble, "Power on");
            AddEvent(EvBeep, "Self-test passed");
        }

        private static List<SensorState> Named((string, float)[] list)
        {
            return list.Select(s => new SensorState { Name = s.Item1, Value = s.Item2 }).ToList();
        }

        public void AddEvent(byte type, string name)
        {
            Events.Add(new EventEntry { Time = Now, Type = type, Name = name });
        }

        /// <summary>
        /// The slot whose code this is, or -1.
        /// </summary>
        public int FindUser(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return -1;
            }
            return Array.FindIndex(Users, u => u.Code == code);
        }

        /// <summary>
        /// 0 and the user's slot, or the app's refusal codes: 3 wrong TCP code, 2 unknown code,
        /// -204 a code without the remote-access right.
        /// </summary>
        public int Login(string tcpCode, string code, out int slot)
        {
            slot = FindUser(code);
            if (tcpCode != TcpCode)
            {
                AddEvent(EvTrouble, "Remote login refused: wrong TCP code");
                return 3;
            }
            if (slot < 0)
            {
                AddEvent(EvTrouble, "Remote login refused: wrong code");
                return 2;
            }
            if (!Users[slot].Remote)
            {
                AddEvent(EvTrouble, "Remote login refused for " + Users[slot].Name);
                return -204;
            }
            AddEvent(EvBeep, "Remote login: " + Users[slot].Name);
            return 0;
        }

        private bool HasZone(int slot, int zone) => (Users[slot].Zones >> zone & 1) == 1;

        /// <summary>
        /// Runs action on every zone in the mask the user may use. Returns a refusal text for the
        /// others, or null.
        /// </summary>
        private string ForZones(int slot, byte mask, Action<ZoneState> action)
        {
            var refused = new List<string>();
            for (int z = 0; z < Zones.Count; z++)
            {
                if ((mask >> z & 1) == 0)
                {
                    continue;
                }
                if (!HasZone(slot, z))
                {
                    refused.Add(Zones[z].Name);
                    continue;
                }
                action(Zones[z]);
            }
            return Refusal(slot, refused);
        }

        /// <summary>
        /// Starts the exit delay of every zone in the mask the user may arm. Returns a refusal
        /// text or null.
        /// </summary>
        public string Arm(int slot, byte mask, bool night)
        {
            return ForZones(slot, mask, zone =>
            {
                if (zone.Armed || zone.ExitTimer > 0)
                {
                    return;
                }
                zone.ExitTimer = Math.Max(1, ExitDelay);
                zone.ArmNight = night;
                AddEvent(EvArmedModeChange, (night ? "Night arming " : "Arming ") + zone.Name + " by " + Users[slot].Name);
            });
        }

        public string Disarm(int slot, byte mask)
        {
            string refusal = ForZones(slot, mask, zone =>
            {
                bool wasAlarm = zone.Alarm;
                zone.Armed = zone.Night = zone.Alarm = false;
                zone.ExitTimer = 0;
                AddEvent(EvArmedModeChange, "Disarmed " + zone.Name + " by " + Users[slot].Name);
                if (wasAlarm)
                {
                    AddEvent(EvZoneRestore, "Alarm cleared in " + zone.Name);
                }
            });
            UpdateSiren();
            return refusal;
        }

        private string Refusal(int slot, List<string> zones)
        {
            if (zones.Count == 0)
            {
                return null;
            }
            AddEvent(EvTrouble, Users[slot].Name + " has no rights to " + string.Join(", ", zones));
            return "No rights to " + string.Join(", ", zones);
        }

        /// <summary>
        /// '1' switches on, '0' off, any other character leaves the output as it is. Outputs
        /// without control and outputs outside the user's zones are left alone. A pattern must
        /// have one character per output.
        /// </summary>
        public string SetOutputs(int slot, string pattern)
        {
            if (pattern.Length != Outputs.Count)
            {
                AddEvent(EvTrouble, "Output command refused: " + pattern.Length + " positions for " + Outputs.Count + " outputs");
                return "Bad output command";
            }
            var changed = new List<string>();
            var refused = new List<string>();
            for (int i = 0; i < pattern.Length; i++)
            {
                var o = Outputs[i];
                if ((pattern[i] != '1' && pattern[i] != '0') || o.NoControl)
                {
                    continue;
                }
                if (!HasZone(slot, o.Zone))
                {
                    refused.Add(o.Name);
                    continue;
                }
                o.On = pattern[i] == '1';
                changed.Add(o.Name + (o.On ? " on" : " off"));
            }
            AddEvent(EvBeep, "Outputs by " + Users[slot].Name + ": " + (changed.Count > 0 ? string.Join(", ", changed) : "no change"));
            return Refusal(slot, refused);
        }

        /// <summary>
        /// '1' locks (bypasses) an input, '0' unlocks it, other characters leave it. A pattern
        /// must have one character per input.
        /// </summary>
        public string LockInputs(int slot, string pattern)
        {
            if (pattern.Length != Inputs.Count)
            {
                AddEvent(EvTrouble, "Input command refused: " + pattern.Length + " positions for " + Inputs.Count + " inputs");
                return "Bad input command";
            }
            if (!Users[slot].LockInputs)
            {
                AddEvent(EvTrouble, Users[slot].Name + " may not lock inputs");
                return "No right to lock inputs";
            }
            var changed = new List<string>();
            for (int i = 0; i < pattern.Length; i++)
            {
                if ((pattern[i] == '1' || pattern[i] == '0') && Inputs[i].Used && HasZone(slot, Inputs[i].Zone))
                {
                    Inputs[i].Locked = pattern[i] == '1';
                    changed.Add(Inputs[i].Name + (Inputs[i].Locked ? " locked" : " unlocked"));
                }
            }
            AddEvent(EvBeep, "Inputs by " + Users[slot].Name + ": " + (changed.Count > 0 ? string.Join(", ", changed) : "no change"));
            return null;
        }

        /// <summary>
        /// type 0 one shutter, 1 a group, 2 all, 3 the shutters of the mask; action 0 up, 1 down,
        /// 2 stop, 3 go to value %, 4/5 tilt the slats of a type 1 blind by value degrees up or down.
        /// </summary>
        public void Shutter(int type, int action, int no, int value, uint mask)
        {
            var targets = new List<int>();
            for (int i = 0; i < Shutters.Count; i++)
            {
                bool hit = type == 0 ? i == no
                    : type == 1 ? no >= 0 && no < ShutterGroups.Count && (ShutterGroups[no].Mask >> i & 1) == 1
                    : type == 2 || (i < 32 && (mask >> i & 1) == 1);
                if (hit)
                {
                    targets.Add(i);
                }
            }
            string[] actions = { "up", "down", "stop", "to " + value + "%", "tilt +" + value, "tilt -" + value };
            foreach (int i in targets)
            {
                var s = Shutters[i];
                switch (action)
                {
                    case 0: s.Target = 100; break;
                    case 1: s.Target = 0; break;
                    case 2: s.Target = s.Position; break;
                    case 3: s.Target = Math.Max(0, Math.Min(100, value)); break;
                    case 4: s.Tilt = s.Type == 1 ? Math.Min(90, s.Tilt + value) : s.Tilt; break;
                    case 5: s.Tilt = s.Type == 1 ? Math.Max(-90, s.Tilt - value) : s.Tilt; break;
                }
            }
            AddEvent(EvBeep, "Blinds " + (action >= 0 && action < actions.Length ? actions[action] : "action " + action) + ": " + string.Join(", ", targets.Select(i => Shutters[i].Name)));
        }

        public void SetPresets(byte[] data)
        {
            for (int i = 0; i < Shutters.Count && i * 3 + 2 < data.Length; i++)
            {
                Shutters[i].Presets = new[] { data[i * 3], data[i * 3 + 1], data[i * 3 + 2] };
            }
            AddEvent(EvBeep, "Blind presets saved");
        }

        /// <summary>
        /// Command 0 stops a running macro; any other starts it. A macro runs for two seconds
        /// and then does its work.
        /// </summary>
        public void Macro(int no, int command)
        {
            if (no < 0 || no >= MacroNames.Length)
            {
                AddEvent(EvTrouble, "Macro " + (no + 1) + " is not defined");
                return;
            }
            if (command == 0)
            {
                MacroStates[no] = 3;
                MacroTimers[no] = 0;
                AddEvent(EvBeep, "Macro stopped: " + MacroNames[no]);
            }
            else
            {
                MacroStates[no] = 1;
                MacroTimers[no] = 2;
                AddEvent(EvBeep, "Macro started: " + MacroNames[no]);
            }
        }

        private void RunMacro(int no)
        {
            switch (no)
            {
                case 0:
                case 1:
                    foreach (var o in Outputs.Where(o => o.Name.EndsWith("light")))
                    {
                        o.On = no == 0;
                    }
                    break;
                case 2:
                case 3:
                    Shutter(2, no == 2 ? 1 : 0, 0, 0, 0);
                    break;
            }
            MacroStates[no] = 3;
            AddEvent(EvBeep, "Macro done: " + MacroNames[no]);
        }

        public void Alarm(string what)
        {
            foreach (var z in Zones)
            {
                z.Alarm = true;
            }
            UpdateSiren();
            AddEvent(EvAlarm, what);
        }

        private void UpdateSiren()
        {
            Outputs[7].On = Zones.Any(z => z.Alarm);
        }

        public List<int> FreeSlots() => Enumerable.Range(1, Users.Length - 1).Where(i => Users[i].IsFree).ToList();

        /// <summary>
        /// Clears the codes of the marked slots (index = slot - 1); the manager's slot cannot be
        /// cleared. Returns the cleared slots.
        /// </summary>
        public List<int> DeleteUsers(int slot, uint mask)
        {
            var cleared = new List<int>();
            for (int i = 1; i < Users.Length; i++)
            {
                if ((mask >> (i - 1) & 1) == 1 && !Users[i].IsFree)
                {
                    AddEvent(EvBeep, "Code deleted: " + Users[i].Name + " by " + Users[slot].Name);
                    Users[i] = new UserSlot { Name = "User " + i };
                    cleared.Add(i);
                }
            }
            return cleared;
        }

        /// <summary>
        /// A code must be 4 to 8 digits and not used by another slot.
        /// </summary>
        public bool CodeValid(string code, int slot)
        {
            return code != null && code.Length >= 4 && code.Length <= 8 && code.All(char.IsDigit) && Users.Where((u, i) => i != slot).All(u => u.Code != code);
        }

        /// <summary>
        /// Writes a slot's code and rights; slot -1 takes the first free one. Returns the slot or
        /// -1 when refused. Only the manager may change users.
        /// </summary>
        public int SaveUser(int bySlot, int slot, string name, string code, bool z1, bool z2, bool z3, bool z4, bool remote, bool lockInputs)
        {
            if (bySlot != 0)
            {
                AddEvent(EvTrouble, Users[bySlot].Name + " may not change users");
                return -1;
            }
            if (slot < 0)
            {
                var free = FreeSlots();
                slot = free.Count > 0 ? free[0] : -1;
            }
            if (slot <= 0 || slot >= Users.Length || !CodeValid(code, slot))
            {
                AddEvent(EvTrouble, "User code refused");
                return -1;
            }
            var u = Users[slot];
            u.Name = string.IsNullOrEmpty(name) ? u.Name : name;
            u.Code = code;
            u.Zones = (byte)((z1 ? 1 : 0) | (z2 ? 2 : 0) | (z3 ? 4 : 0) | (z4 ? 8 : 0));
            u.Remote = remote;
            u.LockInputs = lockInputs;
            AddEvent(EvBeep, "Code saved: " + u.Name);
            return slot;
        }

        /// <summary>
        /// Sensor values at or outside these limits cannot be threshold values.
        /// </summary>
        private static bool InRange(int type, float v)
        {
            return type == 2 ? v >= -55 && v <= 120 : v >= 0 && v <= 100;
        }

        public ThresholdState GetThreshold(int type, int no)
        {
            return Thresholds.TryGetValue((type, no), out var t) ? t : new ThresholdState { ModeA = 2, ModeB = 2 };
        }

        /// <summary>
        /// Stores each value that is in range and belongs to a present threshold; returns
        /// whether A and B were taken.
        /// </summary>
        public (bool A, bool B) SetThreshold(int type, int no, float a, float b)
        {
            var t = GetThreshold(type, no);
            bool okA = t.ModeA != 2 && InRange(type, a);
            bool okB = t.ModeB != 2 && InRange(type, b);
            if (okA)
            {
                t.A = a;
            }
            if (okB)
            {
                t.B = b;
            }
            AddEvent(EvBeep, "Thresholds of sensor " + type + "/" + (no + 1) + ": " + (okA ? "A=" + F(a) : "A refused") + ", " + (okB ? "B=" + F(b) : "B refused"));
            return (okA, okB);
        }

        public static string F(float v) => v.ToString("0.0", CultureInfo.InvariantCulture);

        /// <summary>
        /// The "*H" hardware report: id, clock, then value and mode of thresholds A and B of the
        /// two temperature sensors, the two humidity sensors and the analog input.
        /// </summary>
        public string HardwareReport()
        {
            var sb = new StringBuilder("*H,").Append(DeviceId).Append(',').Append(Now.ToString("yy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture));
            foreach (var key in new[] { (2, 0), (2, 1), (3, 0), (3, 1), (8, 0) })
            {
                var t = GetThreshold(key.Item1, key.Item2);
                sb.Append(',').Append(F(t.A)).Append(',').Append(t.ModeA).Append(',').Append(F(t.B)).Append(',').Append(t.ModeB);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Runs a virtual SMS "&lt;code&gt; &lt;command&gt; [args]" in English or Polish and
        /// returns the reply text. restart is set when the controller must restart.
        /// </summary>
        public string Sms(string text, out bool restart)
        {
            restart = false;
            var words = (text ?? "").Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            int slot = words.Length > 0 ? FindUser(words[0]) : -1;
            if (slot < 0)
            {
                AddEvent(EvTrouble, "SMS command refused: wrong code");
                return "Wrong code";
            }
            var user = Users[slot];
            string cmd = words.Length > 1 ? words[1].ToLowerInvariant() : "";
            string Arg(int i) => words.Length > i + 2 ? words[i + 2] : null;
            AddEvent(EvBeep, "SMS command from " + user.Name + ": " + cmd);
            switch (cmd)
            {
                case "arm":
                case "uzbroj":
                case "disarm":
                case "rozbroj":
                    byte mask = 0;
                    foreach (char c in Arg(0) ?? "")
                    {
                        if (c >= '1' && c < '1' + Zones.Count)
                        {
                            mask |= (byte)(1 << (c - '1'));
                        }
                    }
                    if (mask == 0)
                    {
                        return "Give the zone numbers, e.g. " + cmd + " 1";
                    }
                    bool arm = cmd == "arm" || cmd == "uzbroj";
                    string night = Arg(1)?.ToLowerInvariant();
                    string refusal = arm ? Arm(slot, mask, night == "night" || night == "noc") : Disarm(slot, mask);
                    return refusal ?? StatusText();
                case "status":
                case "stan":
                    return StatusText();
                case "hardware":
                case "sprzet":
                    return HardwareReport();
                case "androidtempa":
                case "androidtempb":
                case "androidhuma":
                case "androidhumb":
                case "androidaia":
                case "androidaib":
                    {
                        bool ai = cmd.StartsWith("androidai");
                        int no = ai ? 0 : (int.TryParse(Arg(0), out int n) ? n - 1 : -1);
                        string v = ai ? Arg(0) : Arg(1);
                        if (no < 0 || !float.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                        {
                            return "Bad value";
                        }
                        int type = ai ? 8 : cmd.StartsWith("androidtemp") ? 2 : 3;
                        var t = GetThreshold(type, no);
                        if (cmd.EndsWith("a"))
                        {
                            SetThreshold(type, no, value, t.B);
                        }
                        else
                        {
                            SetThreshold(type, no, t.A, value);
                        }
                        return HardwareReport();
                    }
                case "code":
                case "kod":
                    if (!CodeValid(Arg(0), slot))
                    {
                        return "Code not changed: use 4 to 8 digits not used by another user";
                    }
                    user.Code = Arg(0);
                    AddEvent(EvBeep, "Code changed: " + user.Name);
                    return "Code changed for " + user.Name;
                case "time":
                case "czas":
                    try
                    {
                        var parts = words.Skip(2).Take(5).Select(int.Parse).ToArray();
                        var t = new DateTime(2000 + parts[0], parts[1], parts[2], parts[3], parts[4], 0);
                        ClockOffset = t - DateTime.Now;
                        AddEvent(EvBeep, "Clock set by " + user.Name);
                        return "Time set: " + Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
                    }
                    catch (Exception)
                    {
                        return "Give the time as yy mm dd hh mm";
                    }
                case "output":
                case "wyjscie":
                    {
                        int no = int.TryParse(Arg(0), out int n) ? n - 1 : -1;
                        string state = Arg(1)?.ToLowerInvariant();
                        if (no < 0 || no >= Outputs.Count || state == null)
                        {
                            return "Give the output number and on/off";
                        }
                        var pattern = new string('x', Outputs.Count).ToCharArray();
                        pattern[no] = state == "on" || state == "wl" || state == "1" ? '1' : '0';
                        return SetOutputs(slot, new string(pattern)) ?? Outputs[no].Name + (Outputs[no].On ? " on" : " off");
                    }
                case "restart":
                    restart = true;
                    AddEvent(EvTrouble, "Restart by " + user.Name);
                    return "Restarting";
                default:
                    return "Unknown command " + cmd + ". Commands: arm, disarm, status, hardware, output, time, code, restart";
            }
        }

        public string StatusText()
        {
            return string.Join("; ", Zones.Select(z => z.Name + ": " + (z.Alarm ? "ALARM" : z.ExitTimer > 0 ? "exit delay " + z.ExitTimer + "s" : z.Armed ? (z.Night ? "night armed" : "armed") : "disarmed")));
        }

        /// <summary>
        /// A balance enquiry "*nnn#" answers the balance; "*nnn*voucher#" tops up by 25.
        /// </summary>
        public string Ussd(string text)
        {
            var parts = (text ?? "").Trim().TrimStart('*').TrimEnd('#').Split('*');
            if (parts.Length == 0 || parts[0].Length == 0 || !parts.All(p => p.All(char.IsDigit)))
            {
                return "Unknown USSD code";
            }
            if (parts.Length > 1 && parts[1].Length > 0)
            {
                Balance += 25m;
                AddEvent(EvBeep, "Prepaid top-up");
                return "Top-up accepted. Balance: " + Balance.ToString("0.00", CultureInfo.InvariantCulture) + " PLN";
            }
            return "Balance: " + Balance.ToString("0.00", CultureInfo.InvariantCulture) + " PLN";
        }

        /// <summary>
        /// One second passes: exit delays count down, blinds move 10 %, macros run, and
        /// thermostats note heating time.
        /// </summary>
        public void Tick()
        {
            foreach (var z in Zones.Where(z => z.ExitTimer > 0))
            {
                if (--z.ExitTimer == 0)
                {
                    z.Armed = true;
                    z.Night = z.ArmNight;
                    AddEvent(EvArmOn, z.Name + (z.Night ? " night armed" : " armed"));
                }
            }
            foreach (var s in Shutters.Where(s => s.Position != s.Target))
            {
                s.Position += Math.Max(-10, Math.Min(10, s.Target - s.Position));
            }
            for (int i = 0; i < MacroTimers.Length; i++)
            {
                if (MacroTimers[i] > 0 && --MacroTimers[i] == 0)
                {
                    RunMacro(i);
                }
            }
            foreach (var t in Thermostats.Where(Heating))
            {
                t.HeatingSeconds[Now.Hour] += 1;
            }
        }

        public bool Heating(ThermostatState t)
        {
            return t.Mode != 0 && Sensors[2][t.Sensor].Value < t.SetPoint;
        }

        /// <summary>
        /// Input state codes: 11 unused, 4 locked, 0 armed, 1 open, 3 closed.
        /// </summary>
        public byte InputCode(InputState i)
        {
            return (byte)(!i.Used ? 11 : i.Locked ? 4 : Zones[i.Zone].Armed ? 0 : i.Open ? 1 : 3);
        }

        /// <summary>
        /// A zone is ready when none of its used, unlocked inputs is open.
        /// </summary>
        public bool ZoneReady(int zone) => !Inputs.Any(i => i.Used && i.Open && !i.Locked && i.Zone == zone);

        /// <summary>
        /// Output state codes: 0 off, 1 on, 4 on without control, 5 off without control.
        /// </summary>
        public byte OutputCode(OutputState o)
        {
            return (byte)(o.NoControl ? (o.On ? 4 : 5) : (o.On ? 1 : 0));
        }
    }
}
