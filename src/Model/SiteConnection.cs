using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DraviNor.Model.Beans;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DraviNor.Model
{
    /// <summary>
    /// The app's link to one controller (a site): directly over TCP, on the local network, or
    /// through the Bridge relay. Requests are frames [0xA5][type][length u16 LE][payload]; replies
    /// and the controller's pushes arrive on a reader thread (after Start) and reach the app
    /// through the On* callbacks, which therefore run off the UI thread.
    /// </summary>
    public class SiteConnection
    {
        /// <summary>
        /// Device families. Neo32, Basic and Ellelio are other names of Neo, the default family: the
        /// threshold screens take the same path for Basic as for every device that is not a Neo64.
        /// </summary>
        public enum RemoteDeviceTypes : byte { Neo = 0, Neo32 = Neo, Basic = Neo, Neo64 = 1, Ellelio = Neo }

        /// <summary>
        /// The route of the connection: direct TCP (also on the local network) or the Bridge.
        /// </summary>
        public enum Channels { Tcp, Bridge }

        /// <summary>
        /// Close reasons beside the plain numbers callers pass (0 reset, 1 user, 3 not logged in,
        /// 5 app closing).
        /// </summary>
        public static class CloseTypes
        {
            public const int Logout = 2;
            /// <summary>The controller ended the session (the user's code was deleted or changed).</summary>
            public const int AuthorizationDrop = 4;
            /// <summary>The link broke or fell silent.</summary>
            public const int Error = 6;
            public const int Exit = 7;
        }

        public const string DemoCode = "1234";
        public const string DemoTcpCode = "ABCD1234";
        public const string DemoDeviceId = "0000000000000001";
        public const string DemoDevicePhone = "500600700";
        /// <summary>The one device id that gets no freeware licence.</summary>
        public const string AppleDeviceId = "FFFFFFFFFFFFFFFF";

        /// <summary>Demo controller address: DRAVINOR_DEMO_HOST / DRAVINOR_DEMO_PORT, default 127.0.0.1:7001.</summary>
        public static string DemoHost { get; set; } = Setting("DRAVINOR_DEMO_HOST", "127.0.0.1");
        public static int DemoPort { get; set; } = int.Parse(Setting("DRAVINOR_DEMO_PORT", "7001"));
        /// <summary>Bridge relay address: DRAVINOR_BRIDGE_HOST / DRAVINOR_BRIDGE_PORT, default 127.0.0.1:7002.</summary>
        public static string BridgeHost { get; set; } = Setting("DRAVINOR_BRIDGE_HOST", "127.0.0.1");
        public static int BridgePort { get; set; } = int.Parse(Setting("DRAVINOR_BRIDGE_PORT", "7002"));

        /// <summary>
        /// The connection of the app's main screen.
        /// </summary>
        public static SiteConnection Instance { get; set; }

        /// <summary>
        /// SMS command templates by key; Format takes the code as {0}, then the command's
        /// arguments. FormatShort (without the code) fills the system command screen.
        /// </summary>
        public static Dictionary<string, Command> Commands { get; } = new Dictionary<string, Command>
        {
            ["arm"] = Cmd(true, "{0} arm {1} {2}", "{0} uzbroj {1} {2}", "Arm", "Uzbrojenie", "zones 1-4, then night for night arming", "strefy 1-4, potem noc dla uzbrojenia nocnego"),
            ["disarm"] = Cmd(true, "{0} disarm {1}", "{0} rozbroj {1}", "Disarm", "Rozbrojenie", "zones 1-4", "strefy 1-4"),
            ["status"] = Cmd(true, "{0} status", "{0} stan", "Status", "Stan", "state of the zones", "stan stref"),
            ["hardware"] = Cmd(true, "{0} hardware", "{0} sprzet", "Sensors", "Czujniki", "sensor thresholds and modes", "progi i tryby czujnikow"),
            ["output"] = Cmd(true, "{0} output {1} {2}", "{0} wyjscie {1} {2}", "Output", "Wyjscie", "output number, then on or off", "numer wyjscia, potem wl lub wyl"),
            ["time"] = Cmd(true, "{0} time {1}", "{0} czas {1}", "Clock", "Zegar", "yy, MM, dd, HH, mm", "rr, MM, dd, GG, mm"),
            ["code"] = Cmd(false, "{0} code {1}", "{0} kod {1}"),
            ["restart"] = Cmd(false, "{0} restart", "{0} restart"),
            ["androidtempa"] = Cmd(false, "{0} androidtempa {1} {2}"),
            ["androidtempb"] = Cmd(false, "{0} androidtempb {1} {2}"),
            ["androidhuma"] = Cmd(false, "{0} androidhuma {1} {2}"),
            ["androidhumb"] = Cmd(false, "{0} androidhumb {1} {2}"),
            ["androidaia"] = Cmd(false, "{0} androidaia {1}"),
            ["androidaib"] = Cmd(false, "{0} androidaib {1}"),
        };

        /// <summary>
        /// Frame types: requests, their replies (request | Reply) and the controller's pushes.
        /// </summary>
        private enum Op : byte
        {
            Login = 0x01, Logout = 0x02, GetConfig = 0x05, GetEvents = 0x06, Subscribe = 0x09,
            Arm = 0x10, Disarm = 0x11, Outputs = 0x12, Inputs = 0x13, Shutter = 0x14, PresetsGet = 0x15, PresetsSet = 0x16,
            Macro = 0x17, Wicket = 0x18, Panic = 0x19, Fire = 0x1A, Service = 0x1B, Access = 0x20, Users = 0x21,
            DeleteUsers = 0x22, UserMask = 0x23, SetUser = 0x24, AddUser = 0x25, ThresholdGet = 0x28, ThresholdSet = 0x29,
            ProfileGet = 0x2A, ProfileSet = 0x2B, Sms = 0x30, Ussd = 0x31, BridgeHello = 0x3F, Reply = 0x80,
            Status = 0x41, Message = 0x42, Kick = 0x43, ExtStatus = 0x44, Phones = 0x47
        }

        private const byte Magic = 0xA5;
        private const int LanPort = 7000;

        private readonly object writeLock = new object();
        private readonly object stateLock = new object();
        private ITcpClient tcp;
        private int pending;

        public Action<Site, int> OnClosed { get; set; }
        public Action<Site, Config> OnConfig { get; set; }
        public Action<Site, List<Event>> OnEvents { get; set; }
        public Action<Site, List<Contact>> OnPhones { get; set; }
        public Action<Site, List<NeoModel>> OnStates { get; set; }
        public Action<Site, Message> OnMessage { get; set; }
        /// <summary>Every status: the pushed ones (Reason 0) and replies (a copy of the last status with Reason and the reply fields set).</summary>
        public Action<Site, NeoModel> OnStatus { get; set; }
        public Action<Site, NeoModelExt> OnExtStatus { get; set; }

        public Site Site { get; set; }
        public bool Connected { get; private set; }
        public bool Logged { get; private set; }
        public Channels Channel { get; private set; }
        public RemoteDeviceTypes RemoteDeviceType { get; private set; }
        /// <summary>Rights of the logged-in user.</summary>
        public Access Access { get; private set; }
        public NeoModel LastStatus { get; private set; }
        public NeoModelExt LastExtStatus { get; private set; }
        public Config LastConfig { get; set; }
        /// <summary>The controller's configuration checksum, known after Login.</summary>
        public int SettingsCrc { get; private set; }
        /// <summary>True while a request waits for its reply.</summary>
        public bool LongTakingAction => pending > 0;

        public bool IsNeoLicence { get; set; }
        public byte LicenseType { get; set; }
        public DateTime LicenseTime { get; set; }
        public string LicenseId { get; set; }

        private static string Setting(string name, string def)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? def : value;
        }

        /// <summary>
        /// FormatShort is Format without the code and the arguments, for the user to complete.
        /// </summary>
        private static Command Cmd(bool manual, string en, string pl = null, string nameEn = null, string namePl = null, string hintEn = null, string hintPl = null)
        {
            var command = new Command { ManualSend = manual };
            foreach (var (lang, format, name, hint) in new[] { ("en", en, nameEn, hintEn), ("pl", pl ?? en, namePl, hintPl) })
            {
                command.Format[lang] = format;
                command.FormatShort[lang] = format.Split(' ')[1] + " ";
                command.Name[lang] = name;
                command.Hint[lang] = hint;
            }
            return command;
        }

        /// <summary>
        /// Opens the route: the site's local address Ip2 when it answers the LAN probe (unless
        /// localPortsBusy), else the Bridge when the site says ViaBridge (only with a licence),
        /// else Ip/Port. Returns false when no route may be used; throws TcpConnectException when
        /// the socket cannot be opened. ssid and frequency are not known here (null, 0).
        /// </summary>
        public bool Connect(bool localPortsBusy, out bool useLocalAddress, out string ssid, out int frequency)
        {
            useLocalAddress = false;
            ssid = null;
            frequency = 0;
            var client = new SocketTcpClient { ConnectionTimeout = 10000, ReceiveTimeout = 10000, SendTimeout = 10000 };
            if (!localPortsBusy && !string.IsNullOrEmpty(Site.Ip2) && ProbeLocal(Site.Ip2))
            {
                client.Connect(Site.Ip2, LanPort, AddressFamily.InterNetwork);
                useLocalAddress = true;
                Channel = Channels.Tcp;
            }
            else if (Site.ViaBridge)
            {
                if (!IsNeoLicence)
                {
                    return false;
                }
                client.Connect(BridgeHost, BridgePort, AddressFamily.InterNetwork);
                Channel = Channels.Bridge;
            }
            else if (!string.IsNullOrEmpty(Site.Ip) && Site.Port != 0)
            {
                client.Connect(Site.Ip, Site.Port, AddressFamily.InterNetwork);
                Channel = Channels.Tcp;
            }
            else
            {
                return false;
            }
            lock (stateLock)
            {
                tcp = client;
                Connected = true;
                Logged = false;
                pending = 0;
                LastStatus = null;
                LastExtStatus = null;
            }
            return true;
        }

        /// <summary>
        /// The LAN probe: "NeoGSMIP\n" on port 7000 answered within 200 ms by "IP:...;ID:&lt;id&gt;"
        /// with this site's device id.
        /// </summary>
        private bool ProbeLocal(string ip)
        {
            try
            {
                using (var client = new TcpClient())
                {
                    if (!client.ConnectAsync(ip, LanPort).Wait(200))
                    {
                        return false;
                    }
                    var stream = client.GetStream();
                    stream.ReadTimeout = stream.WriteTimeout = 200;
                    var probe = Encoding.ASCII.GetBytes("NeoGSMIP\n");
                    stream.Write(probe, 0, probe.Length);
                    var reply = new StringBuilder();
                    for (int b; reply.Length < 50 && (b = stream.ReadByte()) >= 0 && b != '\r';)
                    {
                        reply.Append((char)b);
                    }
                    string s = reply.ToString();
                    int id = s.IndexOf("ID:");
                    return s.Contains("IP:") && id >= 0 && (string.IsNullOrEmpty(Site.DeviceId) || s.Substring(id + 3) == Site.DeviceId);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Logs in with the site's codes and waits for the answer (10 s). Returns 0, the
        /// controller's or the Bridge's refusal code, or Constants.ErrorWrongLogin when no answer
        /// comes. After 0, Access, RemoteDeviceType and SettingsCrc are known; the push token is
        /// sent when the site's notification settings changed, and the site's LastLoginLocal is stored.
        /// </summary>
        public int Login(bool useLocalAddress)
        {
            try
            {
                if (Channel == Channels.Bridge)
                {
                    Send(Op.BridgeHello, Json(new { deviceId = Site.DeviceId, licenseType = LicenseType, licenseId = LicenseId }));
                    short bridgeResult = BitConverter.ToInt16(ReadReply(Op.BridgeHello), 0);
                    if (bridgeResult != 0)
                    {
                        return bridgeResult;
                    }
                }
                string token = Site.NotificationCfgChanged ? Database.Instance.GetStringParameter("token", null) : null;
                Send(Op.Login, Json(new { deviceId = Site.DeviceId, tcpCode = Site.TcpCode, code = Site.Code, local = useLocalAddress, token }));
                var reply = JObject.Parse(Encoding.UTF8.GetString(ReadReply(Op.Login)));
                int result = (int)reply["result"];
                if (result != 0)
                {
                    return result;
                }
                RemoteDeviceType = (RemoteDeviceTypes)(int)reply["deviceType"];
                Access = reply["access"].ToObject<Access>();
                SettingsCrc = (int)reply["settingsCrc"];
                Logged = true;
                Site.LastLoginLocal = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                var known = Database.Instance.GetSite(Site.Id);
                if (known != null)
                {
                    known.LastLoginLocal = Site.LastLoginLocal;
                    if (Site.NotificationCfgChanged)
                    {
                        known.NotificationCfgChanged = false;
                    }
                    Database.Instance.SaveSite(known);
                }
                Site.NotificationCfgChanged = false;
                string lang = (string)reply["deviceLang"], phone = (string)reply["devicePhone"];
                if (Site.DeviceLang != lang)
                {
                    Site.DeviceLang = lang;
                    Database.Instance.SaveSiteDeviceLang(Site.Id, lang);
                }
                if (!string.IsNullOrEmpty(phone) && Site.DevicePhone != phone)
                {
                    Site.DevicePhone = phone;
                    Database.Instance.SaveSiteDevicePhone(Site.Id, phone);
                }
                return 0;
            }
            catch (IOException)
            {
                return Constants.ErrorWrongLogin;
            }
        }

        /// <summary>
        /// Reads frames until the reply to the request; used only before Start.
        /// </summary>
        private byte[] ReadReply(Op request)
        {
            while (true)
            {
                Op type = ReadFrame(tcp, out byte[] payload);
                if (type == (request | Op.Reply))
                {
                    return payload;
                }
            }
        }

        /// <summary>
        /// Starts the reader thread and asks the controller for its statuses (pushed about
        /// every second). Replies to requests sent before (GetConfig) are handled then.
        /// </summary>
        public void Start()
        {
            var client = tcp;
            CheckLogged();
            client.ReceiveTimeout = 15000;
            new Thread(() => Read(client)) { IsBackground = true, Name = "SiteConnection" }.Start();
            Send(Op.Subscribe, new byte[0]);
        }

        private void Read(ITcpClient client)
        {
            try
            {
                while (true)
                {
                    Op type = ReadFrame(client, out byte[] payload);
                    try
                    {
                        Dispatch(type, payload);
                    }
                    catch (Exception e) when (!(e is IOException))
                    {
                        Database.Instance.SaveLogItem(new LogItem { Place = "SiteConnection.Dispatch", Type = LogItem.TYPE_ERROR, Time = DateTime.Now, Message = e.Message });
                    }
                }
            }
            catch (Exception)
            {
                if (client == tcp && Logged)
                {
                    Close(CloseTypes.Error);
                }
            }
        }

        /// <summary>
        /// Reads one frame. After bytes that do not start a frame, whatever is buffered is
        /// dropped and reading resumes with the next frame.
        /// </summary>
        private static Op ReadFrame(ITcpClient client, out byte[] payload)
        {
            var header = new byte[4];
            client.Read(header, 0, 4);
            while (header[0] != Magic)
            {
                client.ClearReadBuffer();
                client.Read(header, 0, 4);
            }
            payload = new byte[header[2] | header[3] << 8];
            client.Read(payload, 0, payload.Length);
            return (Op)header[1];
        }

        private void Dispatch(Op type, byte[] payload)
        {
            string text = Encoding.UTF8.GetString(payload);
            switch (type)
            {
                case Op.Status:
                    bool first = LastStatus == null;
                    LastStatus = JsonConvert.DeserializeObject<NeoModel>(text);
                    if (first && LastStatus.AnalogInputs != null)
                    {
                        // The analog inputs' names come with the status; the screens read them from the site's table.
                        Database.Instance.SaveSiteAnalogInputs(Site.Id, LastStatus.AnalogInputs.Select(a => a.Name).ToList());
                    }
                    OnStatus?.Invoke(Site, LastStatus);
                    break;
                case Op.ExtStatus:
                    var ext = payload[0] == 0 ? new NeoModelExt(Encoding.UTF8.GetString(payload, 1, payload.Length - 1)) : new NeoModelExt(payload.Skip(1).ToArray());
                    ext.Reason = 0;
                    LastExtStatus = ext;
                    OnExtStatus?.Invoke(Site, ext);
                    break;
                case Op.Message:
                    var m = JObject.Parse(text);
                    var message = new Message { Site = Site.Id, Channel = 0, Type = (byte)m["Type"], Text = (string)m["Text"], Time = DateTime.Now };
                    if (message.Type != 90 && message.Type != 91)
                    {
                        Database.Instance.SaveMessage(message);
                    }
                    OnMessage?.Invoke(Site, message);
                    break;
                case Op.Kick:
                    Close(CloseTypes.AuthorizationDrop);
                    break;
                case Op.Phones:
                    OnPhones?.Invoke(Site, JsonConvert.DeserializeObject<List<Contact>>(text));
                    break;
                case Op.GetConfig | Op.Reply:
                    Replied();
                    var reply = JObject.Parse(text);
                    var config = reply["config"].ToObject<Config>();
                    int crc = (int)reply["crc"];
                    StoreConfig(config, crc);
                    LastConfig = config;
                    SettingsCrc = crc;
                    OnConfig?.Invoke(Site, config);
                    break;
                case Op.GetEvents | Op.Reply:
                    Replied();
                    OnEvents?.Invoke(Site, JsonConvert.DeserializeObject<List<Event>>(text));
                    break;
                case Op.PresetsGet | Op.Reply:
                    ReplyStatus(54, s => s.RollerShutters = JsonConvert.DeserializeObject<List<RollerShutter>>(text));
                    break;
                case Op.Access | Op.Reply:
                    ReplyStatus(30, s => s.Access = JsonConvert.DeserializeObject<Access>(text));
                    break;
                case Op.Users | Op.Reply:
                    ReplyStatus(31, s => s.Users = JsonConvert.DeserializeObject<List<User>>(text));
                    break;
                case Op.DeleteUsers | Op.Reply:
                    ReplyStatus(32, s => s.ByteRet = payload[0]);
                    break;
                case Op.UserMask | Op.Reply:
                    ReplyStatus(NeoModel.RES_GET_USER_MASK, s => s.Access = JsonConvert.DeserializeObject<Access>(text));
                    break;
                case Op.SetUser | Op.Reply:
                    ReplyStatus(NeoModel.RES_SET_USER_MASK, s => s.ByteRet = payload[0]);
                    break;
                case Op.AddUser | Op.Reply:
                    ReplyStatus(NeoModel.RES_ADD_USER_CODE, s => s.ByteRet = payload[0]);
                    break;
                case Op.ThresholdGet | Op.Reply:
                case Op.ThresholdSet | Op.Reply:
                    ReplyStatus(type == (Op.ThresholdGet | Op.Reply) ? NeoModelExt.SiteReasons.NeoThrInfoMessage : NeoModelExt.SiteReasons.NeoThrSaveStatusMessage, s => s.Thresholds = ParseThresholds(text));
                    break;
                case Op.ProfileGet | Op.Reply:
                    ReplyStatus(NeoModel.RES_THERMOSTAT_PROFILE, s => s.ThermostatProfile = JsonConvert.DeserializeObject<ThermostatProfile>(text));
                    break;
            }
        }

        /// <summary>
        /// A reply reaches the app as a copy of the last full status with Reason and the reply
        /// fields set, so every status handler sees a complete status.
        /// </summary>
        private void ReplyStatus(int reason, Action<NeoModel> fill)
        {
            Replied();
            var status = LastStatus?.Clone();
            if (status == null)
            {
                return;
            }
            status.Reason = reason;
            fill(status);
            OnStatus?.Invoke(Site, status);
        }

        private void Replied()
        {
            if (pending > 0)
            {
                Interlocked.Decrement(ref pending);
            }
        }

        /// <summary>
        /// "*LT&lt;type&gt;,&lt;no&gt;,&lt;modeA&gt;,&lt;modeB&gt;,&lt;A&gt;,&lt;B&gt;#" (read) or
        /// "*ST&lt;type&gt;,&lt;no&gt;,&lt;Y|N&gt;,&lt;Y|N&gt;,&lt;A&gt;,&lt;B&gt;#" (set result).
        /// </summary>
        private static Thresholds ParseThresholds(string text)
        {
            var f = text.Substring(3).TrimEnd('#').Split(',');
            var t = new Thresholds
            {
                SensorType = byte.Parse(f[0]),
                SensorNo = int.Parse(f[1]),
                Tha = float.Parse(f[4], CultureInfo.InvariantCulture),
                Thb = float.Parse(f[5], CultureInfo.InvariantCulture)
            };
            if (text.StartsWith("*LT"))
            {
                t.Modea = int.Parse(f[2]);
                t.Modeb = int.Parse(f[3]);
            }
            else
            {
                t.ChangeASuccess = f[2] == "Y";
                t.ChangeBSuccess = f[3] == "Y";
            }
            return t;
        }

        /// <summary>
        /// Keeps what the app reads back later: the config, its blinds part and its checksum as
        /// parameters, and the names of zones, inputs, outputs and sensors and the can-edit flag
        /// in the site's tables.
        /// </summary>
        private void StoreConfig(Config config, int crc)
        {
            var db = Database.Instance;
            string key = "site." + Site.Id;
            db.SaveStringParameter(key + ".settings", JsonConvert.SerializeObject(config));
            db.SaveStringParameter(key + ".shutterscfg", JsonConvert.SerializeObject(new Config { shutters = config.shutters, shutterGroups = config.shutterGroups }));
            db.SaveIntParameter(key + ".settings.crc", crc);
            if (config.zones != null) db.SaveSiteZones(Site.Id, config.zones);
            if (config.inputs != null) db.SaveSiteInputs(Site.Id, config.inputs);
            if (config.outputs != null) db.SaveSiteOutputs(Site.Id, config.outputs);
            if (RemoteDeviceType == RemoteDeviceTypes.Neo64)
            {
                if (config.temps != null) db.SaveSiteSensors(Site.Id, 2, config.temps);
                if (config.hums != null) db.SaveSiteSensors(Site.Id, 3, config.hums);
                if (config.co2sens != null) db.SaveSiteSensors(Site.Id, 4, config.co2sens);
                if (config.tvocsens != null) db.SaveSiteSensors(Site.Id, 5, config.tvocsens);
                // The one dust sensor's name serves its PM2.5 and PM10 readings.
                if (config.smogsens != null)
                {
                    db.SaveSiteSensors(Site.Id, 6, new List<string> { config.smogsens });
                    db.SaveSiteSensors(Site.Id, 7, new List<string> { config.smogsens });
                }
            }
            else if (config.temps != null)
            {
                // Two wired temperature sensors, then the wireless ones.
                db.SaveSiteTempSensors(Site.Id, config.temps);
                db.SaveSiteWirelessSensors(Site.Id, config.temps);
                // The information screen names the two wired ones from the sensors of type 2.
                db.SaveSiteSensors(Site.Id, 2, config.temps.Take(2).ToList());
            }
            Site.CanEditMenu = config.canedit;
            db.SaveSiteCanEditMenu(Site.Id, config.canedit);
        }

        /// <summary>
        /// Asks for the controller's configuration; the answer comes through OnConfig and is
        /// stored (see StoreConfig). May be called before Start.
        /// </summary>
        public void GetConfig()
        {
            Request(Op.GetConfig, new byte[0]);
        }

        /// <summary>
        /// Tells the controller the session ends (best effort); Close follows.
        /// </summary>
        public void Logout()
        {
            if (!Logged)
            {
                return;
            }
            // Cleared first, so the reader does not take the controller's hang-up for a fault.
            Logged = false;
            try
            {
                Send(Op.Logout, new byte[0]);
            }
            catch (Exception)
            {
                // The link is already gone.
            }
        }

        /// <summary>
        /// Ends the session and raises OnClosed(site, reason) once; does nothing when no session
        /// is open.
        /// </summary>
        public void Close(int reason)
        {
            ITcpClient client;
            lock (stateLock)
            {
                client = tcp;
                if (!Connected)
                {
                    return;
                }
                tcp = null;
                Connected = false;
                Logged = false;
                pending = 0;
            }
            client.Disconnect();
            OnClosed?.Invoke(Site, reason);
        }

        public void ArmZone(byte zoneMask, bool night) => Post(Op.Arm, zoneMask, (byte)(night ? 1 : 0));

        public void DisarmZone(byte zoneMask) => Post(Op.Disarm, zoneMask);

        /// <summary>
        /// One character per output: '1' on, '0' off, 'x' unchanged.
        /// </summary>
        public void SetOutputs(string outputs) => Post(Op.Outputs, Encoding.ASCII.GetBytes(outputs));

        /// <summary>
        /// One character per input: '1' lock, '0' unlock, 'x' unchanged.
        /// </summary>
        public void LockInputs(string inputs) => Post(Op.Inputs, Encoding.ASCII.GetBytes(inputs));

        /// <summary>
        /// type 0 shutter no, 1 group no, 2 all, 3 the shutters in mask; action 0 up, 1 down,
        /// 2 stop, 3 to value %, 4/5 tilt by value.
        /// </summary>
        public void SetRollerShutter(int type, int action, int no, int value = 0, uint mask = 0)
        {
            var data = new byte[8];
            data[0] = (byte)type;
            data[1] = (byte)action;
            data[2] = (byte)no;
            data[3] = (byte)value;
            BitConverter.GetBytes(mask).CopyTo(data, 4);
            Post(Op.Shutter, data);
        }

        /// <summary>
        /// Answered by a Reason 54 status whose RollerShutters carry the presets.
        /// </summary>
        public void ShuttersGetPresets() => Request(Op.PresetsGet, new byte[0]);

        /// <summary>
        /// Three bytes (presets 1-3) per shutter in status order.
        /// </summary>
        public void ShuttersSetPresets(byte[] data) => Post(Op.PresetsSet, data);

        public void MacroControl(byte macroNo, byte command) => Post(Op.Macro, macroNo, command);

        public void OpenWicket() => Post(Op.Wicket);

        public void Panic() => Post(Op.Panic);

        public void Fire() => Post(Op.Fire);

        public void ServiceConnectRequest() => Post(Op.Service);

        /// <summary>
        /// Answered by a Reason 30 status whose Access is that code's user (UserNo 255: none).
        /// </summary>
        public void CheckAccess(string code) => Request(Op.Access, Encoding.UTF8.GetBytes(code ?? ""));

        /// <summary>
        /// Answered by a Reason 31 status with Users (No = code number 1-31).
        /// </summary>
        public void ReadUserNames() => Request(Op.Users, new byte[0]);

        /// <summary>
        /// mask[i] deletes code number i + 1; answered by a Reason 32 status (ByteRet 1 = done).
        /// </summary>
        public void DeleteUserCodes(bool[] mask)
        {
            uint bits = 0;
            for (int i = 0; i < Math.Min(32, mask.Length); i++)
            {
                bits |= mask[i] ? 1u << i : 0;
            }
            Request(Op.DeleteUsers, BitConverter.GetBytes(bits));
        }

        /// <summary>
        /// Answered by a RES_GET_USER_MASK status: Access holds the rights and, in UserName, the code.
        /// </summary>
        public void GetUserMask(byte codeNo) => Request(Op.UserMask, codeNo);

        public void UserChange(byte codeNo, string code, bool z1, bool z2, bool z3, bool z4, bool remote, bool lockInputs)
        {
            Request(Op.SetUser, Json(new { codeNo, code, z1, z2, z3, z4, remote, lockInputs }));
        }

        public void NewUserCode(string name, string code, bool z1, bool z2, bool z3, bool z4, bool remote, bool lockInputs)
        {
            Request(Op.AddUser, Json(new { name, code, z1, z2, z3, z4, remote, lockInputs }));
        }

        /// <summary>
        /// sensorType 2 temperature, 3 humidity, 8 analog; answered by a Reason 50 status.
        /// </summary>
        public void GetThreshold(byte sensorType, byte sensorNo)
        {
            Request(Op.ThresholdGet, Encoding.ASCII.GetBytes("*GT" + sensorType + "," + sensorNo + "#"));
        }

        /// <summary>
        /// Answered by a Reason 51 status telling which of the two values were taken.
        /// </summary>
        public void SetThreshold(byte sensorType, byte sensorNo, float tha, float thb)
        {
            Request(Op.ThresholdSet, Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture, "*ST{0},{1},{2:0.0},{3:0.0}#", sensorType, sensorNo, tha, thb)));
        }

        public void ThermostatGetProfile(byte thermostatId) => Request(Op.ProfileGet, thermostatId);

        public void ThermostatSetProfile(byte thermostatId, ThermostatProfile profile)
        {
            Post(Op.ProfileSet, new[] { thermostatId }.Concat(Json(profile)).ToArray());
        }

        /// <summary>
        /// Asks for count events from startIdx (0 = newest); answered through OnEvents, and a
        /// page shorter than count is the end of the log. The third argument is not used.
        /// </summary>
        public void GetEvents(short startIdx, int count, int reserved)
        {
            var data = new byte[4];
            BitConverter.GetBytes(startIdx).CopyTo(data, 0);
            BitConverter.GetBytes((ushort)count).CopyTo(data, 2);
            Request(Op.GetEvents, data);
        }

        /// <summary>
        /// The operator's answer comes as a Message of type 91.
        /// </summary>
        public void SendUssd(string ussd) => Post(Op.Ussd, Encoding.UTF8.GetBytes(ussd));

        /// <summary>
        /// Sends the SMS command Commands[command] in language lang to the controller over the
        /// link; the reply comes as a Message of type 90.
        /// </summary>
        public void SmsVirtual(string command, string lang, string code, params object[] args)
        {
            string text = string.Format(CultureInfo.InvariantCulture, Commands[command].Format[lang], new object[] { code }.Concat(args).ToArray()).Trim();
            Post(Op.Sms, Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Sends text typed by the user as an SMS command with the code in front; the reply comes
        /// as a Message of type 90.
        /// </summary>
        public void SmsVirtualNative(string code, string text) => Post(Op.Sms, Encoding.UTF8.GetBytes(code + " " + text));

        private void CheckLogged()
        {
            if (!Logged)
            {
                throw new NotLoggedException("Not logged in");
            }
        }

        private void Post(Op type, params byte[] payload)
        {
            CheckLogged();
            Send(type, payload);
        }

        private void Request(Op type, params byte[] payload)
        {
            CheckLogged();
            Interlocked.Increment(ref pending);
            Send(type, payload);
        }

        private static byte[] Json(object value) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));

        private void Send(Op type, byte[] payload)
        {
            var frame = new byte[4 + payload.Length];
            frame[0] = Magic;
            frame[1] = (byte)type;
            frame[2] = (byte)payload.Length;
            frame[3] = (byte)(payload.Length >> 8);
            payload.CopyTo(frame, 4);
            lock (writeLock)
            {
                var client = tcp ?? throw new NotLoggedException("Not connected");
                client.Write(frame, 0, frame.Length);
                client.Flush();
            }
        }
    }
}
