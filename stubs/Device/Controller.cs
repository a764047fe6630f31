// Stand-in for the alarm and home-automation controller's network side: it serves the app's
// protocol on 127.0.0.1 (and the LAN probe), keeps one DeviceState and answers from it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DraviNor.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DraviNor.Device
{
    /// <summary>
    /// Frame types: requests from the app, replies (request | 0x80) and pushes (0x41-0x47).
    /// A frame is [0xA5][type][length u16 LE][payload].
    /// </summary>
    public enum Frame : byte
    {
        Login = 0x01, Logout = 0x02, GetConfig = 0x05, GetEvents = 0x06, Subscribe = 0x09,
        Arm = 0x10, Disarm = 0x11, SetOutputs = 0x12, LockInputs = 0x13, Shutter = 0x14,
        PresetsGet = 0x15, PresetsSet = 0x16, Macro = 0x17, Wicket = 0x18, Panic = 0x19, Fire = 0x1A,
        ServiceConnect = 0x1B, CheckAccess = 0x20, ReadUsers = 0x21, DeleteUsers = 0x22,
        GetUserMask = 0x23, SetUser = 0x24, AddUser = 0x25, ThresholdGet = 0x28, ThresholdSet = 0x29,
        ProfileGet = 0x2A, ProfileSet = 0x2B, Sms = 0x30, Ussd = 0x31, BridgeHello = 0x3F,
        Status = 0x41, Message = 0x42, Kick = 0x43, ExtStatus = 0x44, Phones = 0x47
    }

    /// <summary>
    /// The controller: a TCP server on 127.0.0.1 with its state. Start(port) (0 = any free
    /// port, see Port) also takes the LAN port 7000 when it is free; Stop ends everything.
    /// </summary>
    public class Controller
    {
        public const byte Magic = 0xA5;
        public const int LanPort = 7000;

        /// <summary>Running controllers by device id, for the Bridge relay.</summary>
        public static readonly ConcurrentDictionary<string, Controller> Registry = new ConcurrentDictionary<string, Controller>();

        private readonly List<TcpListener> listeners = new List<TcpListener>();
        private readonly List<Session> sessions = new List<Session>();
        private Timer timer;

        public DeviceState State { get; }
        public int Port { get; private set; }
        /// <summary>False keeps the controller off the LAN port.</summary>
        public bool UseLanPort { get; set; } = true;
        /// <summary>
        /// Milliseconds a request takes to reach the controller, as over a real link, so a screen
        /// that asks while it opens is in front when the reply comes.
        /// </summary>
        public int Latency { get; set; } = 100;
        /// <summary>True drops the app's requests after login unanswered, as a link that loses them.</summary>
        public bool Deaf { get; set; }
        /// <summary>The address of the LAN port's listener (any loopback address; 127.0.0.1 by default).</summary>
        public IPAddress LanAddress { get; set; } = IPAddress.Loopback;

        /// <summary>Local ports of the Bridge relay's connections to this controller, until their session starts.</summary>
        private readonly ConcurrentDictionary<int, bool> bridged = new ConcurrentDictionary<int, bool>();

        public Controller(DeviceType type = DeviceType.Neo64, string deviceId = null, string tcpCode = null, string lang = "en", int exitDelay = 5)
        {
            State = new DeviceState(type, deviceId ?? SiteConnection.DemoDeviceId, tcpCode ?? SiteConnection.DemoTcpCode, SiteConnection.DemoDevicePhone, lang, exitDelay);
        }

        public void Start(int port)
        {
            var main = new TcpListener(IPAddress.Loopback, port);
            main.Start();
            Port = ((IPEndPoint)main.LocalEndpoint).Port;
            listeners.Add(main);
            if (UseLanPort && Port != LanPort)
            {
                try
                {
                    var lan = new TcpListener(LanAddress, LanPort);
                    lan.Start();
                    listeners.Add(lan);
                }
                catch (SocketException)
                {
                    // The LAN port is taken; the controller serves its main port only.
                }
            }
            foreach (var l in listeners)
            {
                new Thread(() => Accept(l)) { IsBackground = true }.Start();
            }
            Registry[State.DeviceId] = this;
            timer = new Timer(_ => Tick(), null, 1000, 1000);
        }

        public void Stop()
        {
            Registry.TryRemove(new KeyValuePair<string, Controller>(State.DeviceId, this));
            timer?.Dispose();
            foreach (var l in listeners)
            {
                l.Stop();
            }
            listeners.Clear();
            foreach (var s in Sessions())
            {
                s.Close();
            }
        }

        /// <summary>
        /// The Bridge relay tells which of its connections (by their local port) carries an app,
        /// before the app's first frame arrives on it.
        /// </summary>
        public void ConnectedByBridge(TcpClient relay)
        {
            bridged[((IPEndPoint)relay.Client.LocalEndPoint).Port] = true;
        }

        private List<Session> Sessions()
        {
            lock (sessions)
            {
                return sessions.ToList();
            }
        }

        private void Accept(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private void Tick()
        {
            lock (State)
            {
                State.Tick();
            }
            foreach (var s in Sessions().Where(s => s.Subscribed))
            {
                SendStatus(s);
            }
        }

        private void Serve(TcpClient client)
        {
            var session = new Session(client);
            try
            {
                var stream = client.GetStream();
                int first = stream.ReadByte();
                if (first == 'N')
                {
                    // The LAN probe: "NeoGSMIP\n" answered with the address and the device id.
                    var line = new StringBuilder("N");
                    int c;
                    while ((c = stream.ReadByte()) >= 0 && c != '\n' && line.Length < 20)
                    {
                        line.Append((char)c);
                    }
                    if (line.ToString() == "NeoGSMIP")
                    {
                        var reply = Encoding.ASCII.GetBytes("IP:" + ((IPEndPoint)client.Client.LocalEndPoint).Address + ";ID:" + State.DeviceId + "\r");
                        stream.Write(reply, 0, reply.Length);
                    }
                    return;
                }
                lock (sessions)
                {
                    sessions.Add(session);
                }
                session.ViaBridge = bridged.TryRemove(((IPEndPoint)client.Client.RemoteEndPoint).Port, out _);
                while (first == Magic)
                {
                    var header = ReadExactly(stream, 3);
                    var payload = ReadExactly(stream, header[1] | header[2] << 8);
                    Thread.Sleep(Latency);
                    if (!Handle(session, (Frame)header[0], payload))
                    {
                        break;
                    }
                    first = stream.ReadByte();
                }
            }
            catch (Exception)
            {
                // The app went away; the session ends.
            }
            finally
            {
                lock (sessions)
                {
                    sessions.Remove(session);
                }
                session.Close();
            }
        }

        internal static byte[] ReadExactly(Stream stream, int len)
        {
            var buffer = new byte[len];
            for (int idx = 0; idx < len;)
            {
                int n = stream.Read(buffer, idx, len - idx);
                if (n <= 0)
                {
                    throw new IOException("closed");
                }
                idx += n;
            }
            return buffer;
        }

        private static string Text(byte[] payload) => Encoding.UTF8.GetString(payload);

        private static JObject Json(byte[] payload) => JObject.Parse(Text(payload));

        /// <summary>
        /// Runs one request. Returns false when the session must end.
        /// </summary>
        private bool Handle(Session s, Frame type, byte[] p)
        {
            if (type == Frame.Login)
            {
                return Login(s, Json(p));
            }
            if (s.Slot < 0)
            {
                return false;
            }
            if (Deaf)
            {
                return true;
            }
            string message = null;
            bool push = true;
            lock (State)
            {
                var user = State.Users[s.Slot];
                switch (type)
                {
                    case Frame.Logout:
                        State.AddEvent(DeviceState.EvBeep, "Remote logout: " + user.Name);
                        return false;
                    case Frame.Subscribe:
                        s.Subscribed = true;
                        s.Send(Frame.Phones, Replies.Phones(State));
                        break;
                    case Frame.GetConfig:
                        s.Send(Frame.GetConfig | (Frame)0x80, Replies.ConfigReply(State));
                        push = false;
                        break;
                    case Frame.GetEvents:
                        s.Send(Frame.GetEvents | (Frame)0x80, Replies.Events(State, BitConverter.ToInt16(p, 0), BitConverter.ToUInt16(p, 2)));
                        push = false;
                        break;
                    case Frame.Arm:
                        message = State.Arm(s.Slot, p[0], p[1] == 1);
                        break;
                    case Frame.Disarm:
                        message = State.Disarm(s.Slot, p[0]);
                        break;
                    case Frame.SetOutputs:
                        message = State.SetOutputs(s.Slot, Text(p));
                        break;
                    case Frame.LockInputs:
                        message = State.LockInputs(s.Slot, Text(p));
                        break;
                    case Frame.Shutter:
                        State.Shutter(p[0], p[1], p[2], p[3], BitConverter.ToUInt32(p, 4));
                        break;
                    case Frame.PresetsGet:
                        State.AddEvent(DeviceState.EvBeep, "Blind presets read by " + user.Name);
                        s.Send(Frame.PresetsGet | (Frame)0x80, Replies.Presets(State));
                        break;
                    case Frame.PresetsSet:
                        State.SetPresets(p);
                        break;
                    case Frame.Macro:
                        State.Macro(p[0], p[1]);
                        break;
                    case Frame.Wicket:
                        State.AddEvent(DeviceState.EvBeep, "Wicket opened by " + user.Name);
                        break;
                    case Frame.Panic:
                        State.Alarm("Panic alarm from the app (" + user.Name + ")");
                        Broadcast(DeviceState.EvAlarm, "Panic alarm");
                        break;
                    case Frame.Fire:
                        State.Alarm("Fire alarm from the app (" + user.Name + ")");
                        Broadcast(DeviceState.EvAlarm, "Fire alarm");
                        break;
                    case Frame.ServiceConnect:
                        State.AddEvent(DeviceState.EvTrouble, "Service connection requested by " + user.Name);
                        break;
                    case Frame.CheckAccess:
                        int slot = State.FindUser(Text(p));
                        State.AddEvent(DeviceState.EvBeep, slot >= 0 ? "Code confirmed: " + State.Users[slot].Name : "Code check failed");
                        s.Send(Frame.CheckAccess | (Frame)0x80, Replies.Access(State, slot, false));
                        break;
                    case Frame.ReadUsers:
                        State.AddEvent(DeviceState.EvBeep, "User list read by " + user.Name);
                        s.Send(Frame.ReadUsers | (Frame)0x80, Replies.Users(State));
                        break;
                    case Frame.DeleteUsers:
                        var cleared = s.Slot == 0 ? State.DeleteUsers(s.Slot, BitConverter.ToUInt32(p, 0)) : null;
                        if (cleared == null)
                        {
                            State.AddEvent(DeviceState.EvTrouble, user.Name + " may not delete codes");
                        }
                        s.Send(Frame.DeleteUsers | (Frame)0x80, new[] { (byte)(cleared != null ? 1 : 0) });
                        Kick(s, cleared ?? new List<int>());
                        break;
                    case Frame.GetUserMask:
                        State.AddEvent(DeviceState.EvBeep, "User " + p[0] + " read by " + user.Name);
                        s.Send(Frame.GetUserMask | (Frame)0x80, Replies.Access(State, p[0] > 0 && p[0] < State.Users.Length && s.Slot == 0 ? p[0] : -1, true));
                        break;
                    case Frame.SetUser:
                    case Frame.AddUser:
                        var j = Json(p);
                        int saved = State.SaveUser(s.Slot, type == Frame.SetUser ? (int)j["codeNo"] : -1, (string)j["name"], (string)j["code"],
                            (bool)j["z1"], (bool)j["z2"], (bool)j["z3"], (bool)j["z4"], (bool)j["remote"], (bool)j["lockInputs"]);
                        s.Send(type | (Frame)0x80, new[] { (byte)(saved > 0 ? 1 : 0) });
                        Kick(s, saved > 0 ? new List<int> { saved } : new List<int>());
                        break;
                    case Frame.ThresholdGet:
                    case Frame.ThresholdSet:
                        s.Send(type | (Frame)0x80, Encoding.ASCII.GetBytes(Replies.Threshold(State, Text(p))));
                        break;
                    case Frame.ProfileGet:
                        State.AddEvent(DeviceState.EvBeep, "Thermostat profile read by " + user.Name);
                        s.Send(Frame.ProfileGet | (Frame)0x80, Replies.Profile(State, p[0]));
                        break;
                    case Frame.ProfileSet:
                        Replies.SetProfile(State, p[0], Text(p.Skip(1).ToArray()));
                        break;
                    case Frame.Sms:
                        string reply = State.Sms(Text(p), out bool restart);
                        Later(1, () => s.Send(Frame.Message, Replies.Message(DeviceState.MsgSmsReply, reply)));
                        if (restart)
                        {
                            Later(2, () => Sessions().ForEach(x => x.Close()));
                        }
                        break;
                    case Frame.Ussd:
                        string answer = State.Ussd(Text(p));
                        Later(1, () => s.Send(Frame.Message, Replies.Message(DeviceState.MsgUssdReply, answer)));
                        break;
                    default:
                        State.AddEvent(DeviceState.EvTrouble, "Unknown request " + (int)type);
                        break;
                }
            }
            if (message != null)
            {
                s.Send(Frame.Message, Replies.Message(DeviceState.EvTrouble, message));
            }
            if (type == Frame.Subscribe)
            {
                SendStatus(s);
            }
            else if (push)
            {
                foreach (var x in Sessions().Where(x => x.Subscribed))
                {
                    SendStatus(x);
                }
            }
            return true;
        }

        private bool Login(Session s, JObject j)
        {
            int result;
            lock (State)
            {
                result = State.Login((string)j["tcpCode"], (string)j["code"], out int slot);
                if (result == 0)
                {
                    s.Slot = slot;
                    if (j["token"] != null)
                    {
                        State.PushTokens.Add((string)j["token"]);
                    }
                }
                s.Send(Frame.Login | (Frame)0x80, Replies.LoginReply(State, result, slot));
            }
            return result == 0;
        }

        /// <summary>
        /// Ends the other sessions of users whose codes were just deleted or changed.
        /// </summary>
        private void Kick(Session by, List<int> slots)
        {
            foreach (var x in Sessions().Where(x => x != by && slots.Contains(x.Slot)))
            {
                x.Send(Frame.Kick, new byte[] { 1 });
                x.Close();
            }
        }

        private void Broadcast(byte type, string text)
        {
            foreach (var x in Sessions().Where(x => x.Subscribed))
            {
                x.Send(Frame.Message, Replies.Message(type, text));
            }
        }

        private static void Later(int seconds, Action action)
        {
            System.Threading.Tasks.Task.Delay(seconds * 1000).ContinueWith(_ => action());
        }

        /// <summary>
        /// Sent under the state lock, so statuses leave in the order of the changes. The ext status
        /// follows every status: the tiles take a status alone as "no wireless reading".
        /// </summary>
        private void SendStatus(Session s)
        {
            lock (State)
            {
                s.Send(Frame.Status, Replies.Status(State, s.ViaBridge));
                s.Send(Frame.ExtStatus, Replies.ExtStatus(State));
            }
        }

        /// <summary>
        /// One app connection. Slot is the logged-in user (-1 before login).
        /// </summary>
        private class Session
        {
            private readonly TcpClient client;
            public int Slot = -1;
            public bool Subscribed;
            /// <summary>The app came through the Bridge relay.</summary>
            public bool ViaBridge;

            public Session(TcpClient client)
            {
                this.client = client;
            }

            public void Send(Frame type, byte[] payload)
            {
                var frame = new byte[4 + payload.Length];
                frame[0] = Magic;
                frame[1] = (byte)type;
                frame[2] = (byte)payload.Length;
                frame[3] = (byte)(payload.Length >> 8);
                payload.CopyTo(frame, 4);
                lock (this)
                {
                    try
                    {
                        client.GetStream().Write(frame, 0, frame.Length);
                    }
                    catch (Exception)
                    {
                        Subscribed = false;
                    }
                }
            }

            public void Close()
            {
                Subscribed = false;
                client.Dispose();
            }
        }
    }
}
