// Stand-in for the alarm and home-automation controller and the Bridge relay, run from the
// command line: dotnet run --project stubs/Device -- <port> [options]
using System;
using System.Threading;

namespace DraviNor.Device
{
    public static class Program
    {
        private const string Usage = "usage: <port> [--type Neo64|Neo|Basic] [--id <device id>] [--tcpcode <code>] [--lang en|pl] [--exit <seconds>] [--bridge <port>] [--no-lan]";

        public static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            var type = DeviceType.Neo64;
            string id = null, tcpCode = null, lang = "en";
            int exit = 5, bridgePort = port + 1;
            bool lan = true;
            for (int i = 1; i < args.Length; i++)
            {
                string Next() => i + 1 < args.Length ? args[++i] : throw new ArgumentException(Usage);
                switch (args[i])
                {
                    case "--type": type = Enum.Parse<DeviceType>(Next(), true); break;
                    case "--id": id = Next(); break;
                    case "--tcpcode": tcpCode = Next(); break;
                    case "--lang": lang = Next(); break;
                    case "--exit": exit = int.Parse(Next()); break;
                    case "--bridge": bridgePort = int.Parse(Next()); break;
                    case "--no-lan": lan = false; break;
                    default: Console.Error.WriteLine(Usage); return 2;
                }
            }
            var controller = new Controller(type, id, tcpCode, lang, exit) { UseLanPort = lan };
            controller.Start(port);
            var bridge = new Bridge();
            bridge.Start(bridgePort);
            var s = controller.State;
            Console.WriteLine("Controller " + s.Type + " id " + s.DeviceId + " on 127.0.0.1:" + controller.Port + ", TCP code " + s.TcpCode + ", Bridge on 127.0.0.1:" + bridge.Port);
            for (int i = 0; i < s.Users.Length; i++)
            {
                if (!s.Users[i].IsFree)
                {
                    Console.WriteLine("  user " + i + " " + s.Users[i].Name + ": code " + s.Users[i].Code);
                }
            }
            Console.WriteLine("Ctrl+C stops.");
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (o, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            bridge.Stop();
            controller.Stop();
            return 0;
        }
    }
}
