/*
 * Runs SiteConnection end to end against a Controller started in this process on a free loopback
 * port. xUnit builds a new instance of this class for each test, so every test gets its own
 * controller. Connect saves a Site that points at that controller and opens a socket. Start adds a
 * successful Login and then Start, after which replies arrive through the OnStatus, OnEvents,
 * OnConfig and OnClosed callbacks. Those callbacks fill BlockingCollections, and WaitFor drains
 * them against a deadline. Dispose closes every recorded connection before it stops the
 * controller.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using DraviNor.Device;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Newtonsoft.Json;
using Xunit;

namespace DraviNor.Tests
{
    /// <summary>
    /// SiteConnection against the controller stand-in, started in this process on a free
    /// loopback port (and kept off the LAN port).
    /// </summary>
    public class SiteConnectionTests : IDisposable
    {
        private readonly Controller controller = new Controller(exitDelay: 1) { UseLanPort = false };
        /// <summary>
        /// Every connection a test opens, so that Dispose can close it even when an assertion fails
        /// partway through.
        /// </summary>
        private readonly List<SiteConnection> connections = new List<SiteConnection>();
        /// <summary>
        /// All connections of a test share this collection. WaitFor can therefore see statuses from
        /// any of them, and each matcher picks by Reason.
        /// </summary>
        private readonly BlockingCollection<NeoModel> statuses = new BlockingCollection<NeoModel>();

        public SiteConnectionTests()
        {
            // Port 0 asks for a free port, which Connect then reads back from controller.Port.
            controller.Start(0);
        }

        public void Dispose()
        {
            foreach (var con in connections)
            {
                con.Close(1);
            }
            // The connections are closed first so that none is still talking when the controller
            // goes away.
            controller.Stop();
        }

        /// <summary>
        /// A saved site pointing at the stand-in, connected but not logged in.
        /// </summary>
        private SiteConnection Connect(string code, Action<Site> change = null)
        {
            // Uses the demo TCP code and device id with the caller's login code. The optional
            // change then edits any field before the site is saved.
            var site = new Site { Name = "Test", Ip = "127.0.0.1", Port = controller.Port, Code = code, TcpCode = SiteConnection.DemoTcpCode, DeviceId = SiteConnection.DemoDeviceId };
            change?.Invoke(site);
            // The site is saved so it gets an Id. The stored parameters checked later are keyed
            // "site.<Id>".
            site.Id = Database.Instance.SaveSite(site);
            var con = new SiteConnection { Site = site, OnStatus = (s, m) => statuses.Add(m) };
            connections.Add(con);
            // Only the socket is opened here. Login is left to the caller, so a test can try a
            // wrong code.
            Assert.True(con.Connect(false, out _, out _, out _));
            return con;
        }

        private SiteConnection Start(string code = SiteConnection.DemoCode)
        {
            var con = Connect(code);
            // Start is called only after Login returned 0, the value every test treats as success.
            Assert.Equal(0, con.Login(false));
            con.Start();
            return con;
        }

        private static T WaitFor<T>(BlockingCollection<T> items, Func<T, bool> match)
        {
            var until = DateTime.Now.AddSeconds(10);
            // Each TryTake waits only for the time left, clamped at zero. A deadline already
            // passed makes TryTake return false at once instead of getting a negative timeout.
            // Items that don't match are dropped and cannot be waited for again.
            while (items.TryTake(out T item, Math.Max(0, (int)(until - DateTime.Now).TotalMilliseconds)))
            {
                if (match(item))
                {
                    return item;
                }
            }
            // Reached when no matching item arrives within the ten seconds.
            throw new TimeoutException("No matching " + typeof(T).Name);
        }

        [Fact]
        public void LoginWithTheRightCodeGivesTheUsersRightsAndAWrongCodeIsRefused()
        {
            var con = Connect(SiteConnection.DemoCode);
            Assert.Equal(0, con.Login(false));
            Assert.True(con.Logged);
            Assert.Equal(0, con.Access.UserNo);
            Assert.Equal(SiteConnection.RemoteDeviceTypes.Neo64, con.RemoteDeviceType);

            var wrong = Connect("9876");
            // A refused code returns 2 and leaves Logged false. Commands on that connection then
            // throw NotLoggedException.
            Assert.Equal(2, wrong.Login(false));
            Assert.False(wrong.Logged);
            Assert.Throws<NotLoggedException>(() => wrong.ArmZone(1, false));
        }

        [Fact]
        public void AThresholdSetIsReadBackInACompleteStatus()
        {
            var con = Start();
            con.SetThreshold(2, 1, 16.5f, 27.5f);
            var set = WaitFor(statuses, s => s.Reason == NeoModelExt.SiteReasons.NeoThrSaveStatusMessage);
            Assert.True(set.Thresholds.ChangeASuccess);
            Assert.True(set.Thresholds.ChangeBSuccess);

            con.GetThreshold(2, 1);
            var read = WaitFor(statuses, s => s.Reason == NeoModelExt.SiteReasons.NeoThrInfoMessage);
            Assert.Equal((2, 1, 16.5f, 27.5f), (read.Thresholds.SensorType, read.Thresholds.SensorNo, read.Thresholds.Tha, read.Thresholds.Thb));
            // The info reply is a complete status that carries the four zones. Afterwards
            // LastStatus holds Reason 0.
            Assert.Equal(4, read.Zones.Count);
            Assert.Equal(0, con.LastStatus.Reason);
        }

        [Fact]
        public void AnEventsPageShorterThanAskedIsTheEndOfTheLog()
        {
            var con = Start();
            var pages = new BlockingCollection<List<Event>>();
            con.OnEvents = (s, e) => pages.Add(e);
            con.GetEvents(0, 2, 100);
            var first = WaitFor(pages, p => true);
            Assert.Equal(2, first.Count);
            Assert.Contains("login", first[0].Name);

            // This call asks for 50 events from index 2. Getting back 1 to 49 means the log ended,
            // and the last entry is "Power on".
            con.GetEvents(2, 50, 100);
            var rest = WaitFor(pages, p => true);
            Assert.InRange(rest.Count, 1, 49);
            Assert.Equal("Power on", rest.Last().Name);
            Assert.False(con.LongTakingAction);
        }

        [Fact]
        public void CloseRaisesOnClosedOnceWithItsReason()
        {
            var con = Start();
            var reasons = new List<int>();
            con.OnClosed = (s, r) => reasons.Add(r);
            // The second Close, with another reason, must not raise OnClosed again, so the list
            // holds only Logout.
            con.Close(SiteConnection.CloseTypes.Logout);
            con.Close(1);
            Assert.Equal(new[] { SiteConnection.CloseTypes.Logout }, reasons);
            Assert.False(con.Connected);
            Assert.Throws<NotLoggedException>(() => con.OpenWicket());
        }

        [Fact]
        public void TheControllerDroppingTheAuthorisationClosesWithReason4()
        {
            var user = Start("1111");
            var reasons = new BlockingCollection<int>();
            user.OnClosed = (s, r) => reasons.Add(r);
            var manager = Start();
            var mask = new bool[32];
            mask[0] = true;
            // Only the first entry of the 32-entry mask is set.
            manager.DeleteUserCodes(mask);
            // The delete is answered by a status with Reason 32 and ByteRet 1. The connection of
            // the user with code "1111" then closes with AuthorizationDrop.
            Assert.Equal(1, WaitFor(statuses, s => s.Reason == 32).ByteRet);
            Assert.Equal(SiteConnection.CloseTypes.AuthorizationDrop, WaitFor(reasons, r => true));
        }

        [Fact]
        public void AConfigReplyIsStoredForTheNextLogin()
        {
            var con = Connect(SiteConnection.DemoCode);
            var configs = new BlockingCollection<Config>();
            con.OnConfig = (s, c) => configs.Add(c);
            Assert.Equal(0, con.Login(false));
            // Config is asked for between Login and Start. Its reply reaches OnConfig once Start
            // runs.
            con.GetConfig();
            con.Start();
            var config = WaitFor(configs, c => true);

            string key = "site." + con.Site.Id;
            // The reply is stored under "site.<Id>" keys: the CRC, the full config as JSON and the
            // shutters. The input names become site inputs, and the site is marked CanEditMenu.
            Assert.Equal(con.SettingsCrc, Database.Instance.GetIntParameter(key + ".settings.crc", 0));
            var stored = JsonConvert.DeserializeObject<Config>(Database.Instance.GetStringParameter(key + ".settings", null));
            Assert.Equal(config.widgets.Select(w => w.type), stored.widgets.Select(w => w.type));
            var shutters = JsonConvert.DeserializeObject<Config>(Database.Instance.GetStringParameter(key + ".shutterscfg", null));
            Assert.Equal(config.shutters.Select(r => r.Name), shutters.shutters.Select(r => r.Name));
            Assert.Equal(config.inputs[0], Database.Instance.GetSiteInputs(con.Site.Id, true).First(i => i.No == 0).Name);
            Assert.True(Database.Instance.GetSite(con.Site.Id).CanEditMenu);
        }

        [Fact]
        public void ASiteViaTheBridgeNeedsALicenceAndReachesTheControllerByItsId()
        {
            var bridge = new Bridge();
            bridge.Start(0);
            int port = SiteConnection.BridgePort;
            // BridgePort is static, so it is swapped to the in-process Bridge and restored in
            // finally.
            SiteConnection.BridgePort = bridge.Port;
            try
            {
                var site = new Site { ViaBridge = true, Code = SiteConnection.DemoCode, TcpCode = SiteConnection.DemoTcpCode, DeviceId = SiteConnection.DemoDeviceId };
                var con = new SiteConnection { Site = site };
                connections.Add(con);
                // The site has no Ip or Port and goes only through the bridge. Without a Neo
                // licence Connect fails. With IsNeoLicence and LicenseType 2 it succeeds on the
                // Bridge channel.
                Assert.False(con.Connect(false, out _, out _, out _));

                con.IsNeoLicence = true;
                con.LicenseType = 2;
                Assert.True(con.Connect(false, out _, out _, out _));
                Assert.Equal(SiteConnection.Channels.Bridge, con.Channel);
                Assert.Equal(0, con.Login(false));

                // After reconnecting with a device id other than the controller's, Login returns
                // ErrorNotSupportedNeo.
                site.DeviceId = "0000000000000099";
                con.Close(0);
                con.Connect(false, out _, out _, out _);
                Assert.Equal(Constants.ErrorNotSupportedNeo, con.Login(false));
            }
            finally
            {
                SiteConnection.BridgePort = port;
                bridge.Stop();
            }
        }
    }
}
