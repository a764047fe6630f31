using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Android.Host;
using Android.Views;
using Android.Widget;
using DraviNor.Droid;
using DraviNor.Droid.Widgets;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Xunit;

namespace DraviNor.Tests
{
    /// <summary>
    /// The site, logs, failures, thermostat, shop and tile editor screens, reached as a user
    /// reaches them, through the launcher against the controller stand-in.
    /// </summary>
    public class ScreensTests : IDisposable
    {
        private readonly AppDriver app = new AppDriver();

        public void Dispose() => app.Dispose();

        /// <summary>Taps the image of the first tile of that type on the screen; false when none shows.</summary>
        private static bool TapTile<T>() where T : MenuItemWidget
        {
            var button = AndroidHost.Run(() => AndroidHost.Descendants(AndroidHost.TopView).OfType<T>().FirstOrDefault()?.GetChildAt(0));
            return button != null && AndroidHost.Click(button);
        }

        /// <summary>
        /// Opens the editor of the arming tile in define mode. A tile treats a tap in the first
        /// 100 ms after the menu is drawn as an ordinary tap, so the tap comes later than that.
        /// </summary>
        private void EditArmTile()
        {
            app.Do("click menu_site").Do("menu site_menu_define_begin");
            app.WaitForScreen("ArmWidget");
            app.WaitForTilesDrawn();
            Assert.True(TapTile<ArmWidget>());
            app.Do("menu popup_edit");
            WaitForTop<WidgetEditActivity>();
        }

        private void WaitForTop<T>() => app.WaitFor(() => app.Top is T, typeof(T).Name);

        [Fact]
        public void ASiteScannedFromAQrCodeIsSavedAndShownForLogin()
        {
            app.Launch();
            app.WaitForView("startQrScan");
            app.Do("scan ABCD1234;500600700;00000000000000AB;192.168.1.20;Cottage;True;10.0.0.1;7100;");
            app.Do("click startQrScan");
            app.WaitForView("siteName");
            app.Do("menu siteSave");
            app.WaitForView("loginSiteName");

            var site = Database.Instance.GetSites().Single();
            Assert.Equal(("Cottage", "ABCD1234", "500600700", "00000000000000AB", "192.168.1.20", true, "10.0.0.1", 7100),
                (site.Name, site.TcpCode, site.DevicePhone, site.DeviceId, site.Ip2, site.ViaBridge, site.Ip, site.Port));
            Assert.Equal("Cottage", ((TextView)AndroidHost.FindView("loginSiteName")).Text);
        }

        [Fact]
        public void ASiteWithoutANameOrAnAddressIsRefused()
        {
            app.Launch();
            app.WaitForView("startAddSite");
            app.Do("click startAddSite");
            app.WaitForView("siteName");
            app.Do("menu siteSave");
            Assert.Equal(AppDriver.Text(Resource.String.message_site_name_required), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.button_ok));
            app.Do("type siteName Home").Do("type siteIp 10.0.0.1").Do("menu siteSave");
            Assert.Equal(AppDriver.Text(Resource.String.message_site_address_required), app.WaitForDialogMessage());
            Assert.Empty(Database.Instance.GetSites());
        }

        [Fact]
        public void TheLogShowsTheChosenTypeAndDeletesAnEntry()
        {
            Database.Instance.SaveLogItem(new LogItem { Place = "Test.Error", Message = "broken", Type = LogItem.TYPE_ERROR, Time = DateTime.Now });
            Database.Instance.SaveLogItem(new LogItem { Place = "Test.Info", Message = "fine", Type = 1, Time = DateTime.Now.AddSeconds(-1) });
            app.Launch();
            app.WaitForView("startDemo");
            app.Do("click menu_site").Do("menu site_menu_logs");
            app.WaitForScreen("\"broken\"");

            app.Do("select logsType 4");
            app.WaitFor(() => ((ListView)AndroidHost.FindView("logsList")).Count == 1, "only the error");
            app.Do("item logsList 0");
            app.WaitForDialogMessage();
            app.Do("dialog " + AppDriver.Text(Resource.String.activity_deleteButton));
            app.WaitFor(() => ((ListView)AndroidHost.FindView("logsList")).Count == 0, "the error deleted");
            Assert.DoesNotContain(Database.Instance.GetLogItems(), l => l.Place == "Test.Error");
            Assert.Contains(Database.Instance.GetLogItems(), l => l.Place == "Test.Info");
        }

        [Fact]
        public void TheFailuresScreenNamesTheFailuresAndClosesWithTheConnection()
        {
            app.LogInToDemo();
            app.Do("start FailuresActivity");
            app.WaitForScreen("\"" + AppDriver.Text(Resource.String.failures_none) + "\"");
            var failures = app.Top;
            NeoActivity.Con.Close(SiteConnection.CloseTypes.Error);
            app.WaitFor(() => failures.IsFinishing, "the failures screen to close");

            // The last status, now left as it is, with two kinds of trouble.
            NeoActivity.Con.LastStatus.ModFailCodeBinary = 0b101;
            NeoActivity.Con.LastStatus.LowBatteriesBinary = 0b10;
            app.Do("start FailuresActivity");
            app.WaitForScreen("\"" + string.Format(AppDriver.Text(Resource.String.failures_module), "1, 3") + "\"");
            Assert.Contains("\"" + string.Format(AppDriver.Text(Resource.String.failures_low_battery), "2") + "\"", app.Screen);
            Assert.Equal(2, ((ListView)AndroidHost.FindView("failuresList")).Count);
        }

        [Fact]
        public void TheThermostatFollowsTheControllerAndOpensItsProfiles()
        {
            app.LogInToDemo();
            Assert.True(TapTile<ThermostatWidget>());
            WaitForTop<ThermostatActivity>();
            app.WaitForScreen("\"" + string.Format(AppDriver.Text(Resource.String.thermostat_inner), 21.5f.ToString("0.0")) + "\"");
            lock (app.Controller.State)
            {
                app.Controller.State.Thermostats[0].SetPoint = 23.5f;
            }
            app.WaitForScreen("\"" + string.Format(AppDriver.Text(Resource.String.thermostat_set_point), 23.5f.ToString("0.0")) + "\"");

            app.Do("click thermostatProfiles");
            WaitForTop<ThermostatProfilesActivity>();
            app.Do("back");
            WaitForTop<ThermostatActivity>();
            var thermostat = app.Top;
            NeoActivity.Con.Close(SiteConnection.CloseTypes.Error);
            app.WaitFor(() => thermostat.IsFinishing, "the thermostat screen to close");
        }

        [Fact]
        public void AMissingLicenceOpensTheShopWhereAPurchaseEndsUnpaid()
        {
            // A Bridge that refuses every device for want of a licence (-203).
            var bridge = new TcpListener(IPAddress.Loopback, 0);
            bridge.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (var client = bridge.AcceptTcpClient())
                        {
                            var stream = client.GetStream();
                            var header = new byte[4];
                            for (int read = 0; read < 4; read += stream.Read(header, read, 4 - read)) { }
                            for (int left = header[2] | header[3] << 8; left > 0; left -= stream.Read(new byte[left], 0, left)) { }
                            stream.Write(new byte[] { 0xA5, 0xBF, 2, 0, unchecked((byte)-203), 0xFF }, 0, 6);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }) { IsBackground = true }.Start();
            SiteConnection.BridgePort = ((IPEndPoint)bridge.LocalEndpoint).Port;
            try
            {
                var site = new Site { Name = "Remote", ViaBridge = true, DeviceId = SiteConnection.DemoDeviceId, TcpCode = SiteConnection.DemoTcpCode, Code = SiteConnection.DemoCode, SaveCode = true };
                Database.Instance.SaveIntParameter("start.site.id", Database.Instance.SaveSite(site));
                app.Launch();
                Assert.Equal(AppDriver.Text(Resource.String.message_login_licence_missing), app.WaitForDialogMessage());
                app.WaitFor(() => MainActivity.Instance.Products?.Count > 0, "the store's products");
                app.Do("dialog " + AppDriver.Text(Resource.String.button_ok));
                WaitForTop<ShopActivity>();
                app.WaitForView("btnBuyProduct");

                app.Do("click btnBuyProduct");
                app.WaitFor(() => app.Log.Contains("[toast] " + AppDriver.Text(Resource.String.shop_cancelled)), "the cancelled purchase told");
                Assert.DoesNotContain(Database.Instance.GetProducts(), p => p.Purchased);
            }
            finally
            {
                bridge.Stop();
            }
        }

        [Fact]
        public void TheTileEditorSavesTheZonesTheCodeFlagAndTheName()
        {
            app.LogInToDemo();
            EditArmTile();
            app.Do("check Garden off").Do("check " + AppDriver.Text(Resource.String.label_code_required) + " on").Do("type widgetEditName Arm house");
            app.Do("menu miSave");
            WaitForTop<MainActivity>();
            app.WaitForScreen("\"Arm house\"");

            var item = Database.Instance.GetMenuItems(NeoActivity.Con.Site.Id, 0, 0).Single(i => i.Name == "Arm house");
            var zones = Database.Instance.GetZoneSet(item.ZoneSetId);
            Assert.Equal((1, true, true, true, true, false), (item.Type, item.CodeRequired, zones.Zone0, zones.Zone1, zones.Zone2, zones.Zone3));
        }

        [Fact]
        public void AMacroGetsTheStepsAddedInItsOwnEditor()
        {
            app.LogInToDemo();
            EditArmTile();
            // Back from the first type comes round to the last, the macro.
            Assert.True(TapTile<PrevWidget>());
            app.WaitForScreen("MacroView");
            app.Do("type widgetEditName Evening");
            var macroEditor = app.Top;
            // The add icon beside "Add action".
            AndroidHost.Click(AndroidHost.Run(() => AndroidHost.Descendants(AndroidHost.TopView.FindViewById(Resource.Id.widgetEditSettings)).OfType<ImageView>().First()));
            app.WaitFor(() => app.Top != macroEditor, "the step editor");
            app.Do("type widgetEditName Arm all").Do("menu miSave");
            app.WaitFor(() => app.Top == macroEditor && AndroidHost.Descendants(AndroidHost.TopView).OfType<ListView>().First().Count == 1, "the step listed");
            app.Do("menu miSave");
            WaitForTop<MainActivity>();

            var macro = Database.Instance.GetMenuItems(NeoActivity.Con.Site.Id, 0, 0).Single(i => i.Name == "Evening");
            var step = Database.Instance.GetMenuItems(macro.Site, 2, macro.Id).Single();
            Assert.Equal((Constants.MenuItemUser, Constants.MenuItemArming, "Arm all"), (macro.Type, step.Type, step.Name));
        }
    }
}
