using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Host;
using Android.Views;
using DraviNor.Device;
using DraviNor.Droid;
using DraviNor.Launcher;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Xunit;

namespace DraviNor.Tests
{
    /// <summary>
    /// Runs the app as the launcher does, against the controller stand-in (and its Bridge relay)
    /// started on free loopback ports, with the app's data emptied first. Actions are the
    /// launcher's action lines; waits poll a condition until a time-out, never a fixed sleep.
    /// </summary>
    public sealed class AppDriver : IDisposable
    {
        private readonly StringWriter log = new StringWriter();
        private readonly TextWriter output;
        private Controller own;

        /// <summary>
        /// Starts the controller stand-in (exit delay 1 s, off the LAN port) and the Bridge, points
        /// the app's demo and Bridge settings at them and empties the app's database.
        /// The app itself starts with Launch. onLan puts the phone's Wi-Fi and the controller's LAN
        /// port (7000, at .20) on a /24 network of their own in 127.0.0.0/8 (see LanNetwork), so
        /// the app's LAN search finds the controller even when 7000 is busy on 127.0.0.1.
        /// </summary>
        public AppDriver(DeviceType type = DeviceType.Neo64, bool onLan = false)
        {
            AndroidHost.Reset();
            output = TextWriter.Synchronized(log);
            AndroidHost.Output = output;
            Controller = new Controller(type, exitDelay: 1) { UseLanPort = onLan };
            if (onLan)
            {
                string network = LanNetwork();
                AndroidHost.WifiAddress = network + "1";
                Controller.LanAddress = System.Net.IPAddress.Parse(network + "20");
            }
            Controller.Start(0);
            Bridge = new Bridge();
            Bridge.Start(0);
            SiteConnection.DemoHost = "127.0.0.1";
            SiteConnection.DemoPort = Controller.Port;
            SiteConnection.BridgeHost = "127.0.0.1";
            SiteConnection.BridgePort = Bridge.Port;
            Common.ResetDatabase();
            // The reset keeps purchases; the one a test set stays with that test.
            Database.Instance.DeleteAllProducts();
            Session = new Session(output) { SettleMs = 0 };
        }

        public Controller Controller { get; }

        public Bridge Bridge { get; }

        /// <summary>The launcher's session that runs the action lines.</summary>
        public Session Session { get; }

        /// <summary>A random "127.x.y." network, for a Wi-Fi of its own.</summary>
        public static string LanNetwork() => "127." + Random.Shared.Next(1, 255) + "." + Random.Shared.Next(0, 256) + ".";

        /// <summary>All that was printed so far: screens, toasts, intents, notifications, crashes.</summary>
        public string Log => log.ToString();

        /// <summary>The screen now, as the launcher prints it.</summary>
        public string Screen => ScreenText.Render();

        /// <summary>The top activity.</summary>
        public Android.App.Activity Top => AndroidHost.TopActivity;

        /// <summary>
        /// Saves a site that points straight at the controller stand-in and makes it the start site.
        /// </summary>
        public Site AddSite(string code = null, bool saveCode = false)
        {
            var site = new Site { Name = "Test site", Ip = "127.0.0.1", Port = Controller.Port, TcpCode = SiteConnection.DemoTcpCode, DeviceId = SiteConnection.DemoDeviceId, Code = code, SaveCode = saveCode };
            site.Id = Database.Instance.SaveSite(site);
            Database.Instance.SaveIntParameter("start.site.id", site.Id);
            return site;
        }

        /// <summary>
        /// Starts a controller of the user's own, which the Bridge relays only with a paid licence,
        /// and saves a site that reaches it through the Bridge as the start site.
        /// </summary>
        public void AddUnlicensedBridgeSite()
        {
            own = new Controller(deviceId: "00000000000000AB") { UseLanPort = false };
            own.Start(0);
            var site = new Site { Name = "Remote", ViaBridge = true, DeviceId = own.State.DeviceId, TcpCode = SiteConnection.DemoTcpCode, Code = SiteConnection.DemoCode, SaveCode = true };
            Database.Instance.SaveIntParameter("start.site.id", Database.Instance.SaveSite(site));
        }

        /// <summary>Starts the app as Android does (Application, then the MainLauncher activity).</summary>
        public AppDriver Launch()
        {
            Session.Start(typeof(NeoApplication).Assembly);
            return this;
        }

        /// <summary>Launches the app, taps the Start view's demo button and waits for the dashboard's first page.</summary>
        public AppDriver LogInToDemo()
        {
            Launch();
            WaitForView("startDemo");
            Do("click startDemo");
            WaitForView("gridLayout");
            WaitForScreen("\"Arm\"");
            return this;
        }

        /// <summary>Runs one of the launcher's action lines; fails if the app crashed on it.</summary>
        public AppDriver Do(string action)
        {
            Session.Execute(action);
            Assert.Empty(AndroidHost.Crashes);
            return this;
        }

        /// <summary>Waits until the condition holds, checked on the UI thread; fails with the screen on time-out.</summary>
        public void WaitFor(Func<bool> condition, string what, int timeoutMs = 15000)
        {
            var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!AndroidHost.Run(condition))
            {
                if (DateTime.UtcNow > until)
                {
                    var log = Log;
                    throw new TimeoutException("Waited for " + what + "; the screen:\n" + Screen + "\nlast printed:\n" + log.Substring(Math.Max(0, log.Length - 3000)));
                }
                Thread.Sleep(50);
            }
        }

        private static readonly System.Reflection.FieldInfo tileCreated = typeof(MenuItemWidget).GetField("createTime", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        /// <summary>
        /// Waits until the dashboard's tiles were drawn a moment ago: a tile takes a tap within
        /// 100 ms of drawing as the tap that drew it.
        /// </summary>
        public void WaitForTilesDrawn()
        {
            WaitFor(() =>
            {
                var tiles = AndroidHost.TopActivity is MainActivity main ? AndroidHost.Descendants(main.FindViewById(Resource.Id.gridLayout)).OfType<MenuItemWidget>().ToList() : new List<MenuItemWidget>();
                return tiles.Count > 0 && tiles.All(t => (DateTime)tileCreated.GetValue(t) < DateTime.Now.AddMilliseconds(-150));
            }, "the page drawn a moment ago");
        }

        /// <summary>Waits until the top activity shows the view of that id name; returns it.</summary>
        public View WaitForView(string idName, int timeoutMs = 15000)
        {
            WaitFor(() => AndroidHost.FindView(idName) != null, "view " + idName, timeoutMs);
            return AndroidHost.FindView(idName);
        }

        /// <summary>Waits until the screen has a line with that text; returns the screen.</summary>
        public string WaitForScreen(string text, int timeoutMs = 15000)
        {
            WaitFor(() => ScreenText.Render().Contains(text), "\"" + text + "\" on the screen", timeoutMs);
            return Screen;
        }

        /// <summary>Waits until the top activity is of that type.</summary>
        public void WaitForTop<T>() => WaitFor(() => Top is T, typeof(T).Name);

        /// <summary>Taps the image of the first tile of that type on the screen.</summary>
        public void TapTile<T>() where T : MenuItemWidget =>
            Assert.True(AndroidHost.Click(AndroidHost.Run(() => AndroidHost.Descendants(AndroidHost.TopView).OfType<T>().First().GetChildAt(0))));

        /// <summary>Starts editing the dashboard from the site menu (the title shows the mode).</summary>
        public void EnterDefineMode()
        {
            Do("click menu_site").Do("menu site_menu_define_begin");
            WaitForScreen(Text(Resource.String.info_prog_mode));
        }

        /// <summary>Types the code into the code dialog and presses Enter, which ends the code.</summary>
        public void EnterCode(string code = SiteConnection.DemoCode)
        {
            WaitForView("codeField");
            Do("type codeField " + code).Do("key codeField enter");
        }

        /// <summary>The text of the top dialog's message, once a dialog with a message shows.</summary>
        public string WaitForDialogMessage(int timeoutMs = 15000)
        {
            string message = null;
            WaitFor(() => (message = (AndroidHost.Dialogs.LastOrDefault()?.FindViewById(Android.Resource.Id.Message) as Android.Widget.TextView)?.Text) != null
                && !(AndroidHost.Dialogs.Last() is Android.App.ProgressDialog), "a dialog with a message", timeoutMs);
            return message;
        }

        /// <summary>A string of the app's resources.</summary>
        public static string Text(int id) => Android.App.Application.Context.GetString(id);

        /// <summary>Ends the app (its activities log out) and stops the stand-ins.</summary>
        public void Dispose()
        {
            AndroidHost.Reset();
            AndroidHost.Output = Console.Out;
            Bridge.Stop();
            Controller.Stop();
            own?.Stop();
        }
    }
}
