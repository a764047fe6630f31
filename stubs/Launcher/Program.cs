// Stand-in for the phone's launcher (the host's part, not Android API): starts the app as Android
// does and lets a person use it from a terminal, or replays the actions of a file.
//   dotnet run --project stubs/Launcher [-- <file of actions>]
using System;
using System.IO;

namespace DraviNor.Launcher
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length > 1 || (args.Length == 1 && !File.Exists(args[0])))
            {
                Console.Error.WriteLine("usage: [<file of actions, one a line>]\nactions: " + Session.Help);
                return 2;
            }
            var input = args.Length == 1 ? File.OpenText(args[0]) : Console.In;
            bool echo = args.Length == 1 || Console.IsInputRedirected;
            var session = new Session(Console.Out);
            session.Start(typeof(DraviNor.Droid.NeoApplication).Assembly);
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (echo && line.Trim().Length > 0)
                    Console.WriteLine("> " + line.Trim());
                if (!session.Execute(line))
                    return 0;
            }
            session.Execute("quit");
            return 0;
        }
    }
}
