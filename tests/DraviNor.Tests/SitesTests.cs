/*
 * Drives the Android app through AppDriver's text commands (click, type, menu, item, dialog, scan,
 * start) and checks screens, dialogs, Database parameters and the Controller the app talks to.
 * SitesTests covers adding, editing and picking sites, the site QR code, licence checks at login,
 * licence import by scan, licence export and the shop. SitesLanTests builds its AppDriver with
 * onLan so the LAN search can find the controller's LAN address. Most tests seed the Database
 * before Launch, because the first view depends on what is saved. No site gives the start view, a
 * site without a saved code the login view, and a saved code the dashboard. ReadQr turns an image
 * view's bitmap back into text with ZXing.
 */
using System;
using System.Linq;
using Android.Host;
using Android.Widget;
using DraviNor.Device;
using DraviNor.Droid;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace DraviNor.Tests
{
    /// <summary>
    /// The site, QR code, licence and billing jobs (add, edit, pick and manage sites; site and
    /// licence QR codes; licence check; shop), driven through the launcher against the
    /// controller stand-in and its Bridge relay.
    /// </summary>
    public class SitesTests : IDisposable
    {
        /// <summary>
        /// Product id of the full version. It is registered with AndroidHost.AddPurchase and read
        /// back with Database.GetProduct.
        /// </summary>
        private const string FullVersion = "pl.com.ellelio.dravinor.bridge.product.nonconsumable";

        /// <summary>
        /// A fresh driver per test. Dispose releases it.
        /// </summary>
        private readonly AppDriver app = new AppDriver();

        public void Dispose() => app.Dispose();

        [Fact]
        public void ASiteAddedFromTheStartViewIsShownForLoginAndLogsIn()
        {
            app.Launch();
            app.WaitForView("startAddSite");
            app.Do("click startAddSite");
            app.WaitForView("siteName");
            // The site gets the controller's loopback address and port and the demo TCP code. No
            // login code is saved, so saving leads to the login view, where the code is typed.
            app.Do("type siteName Home").Do("type siteIp 127.0.0.1").Do("type sitePort " + app.Controller.Port).Do("type siteTcpCode " + SiteConnection.DemoTcpCode);
            app.Do("menu siteSave");
            app.WaitForView("loginButton");
            Assert.Equal("Home", ((TextView)AndroidHost.FindView("loginSiteName")).Text);
            app.Do("type loginSiteCode " + SiteConnection.DemoCode).Do("click loginButton");
            app.WaitForView("gridLayout");
        }

        [Fact]
        public void TheSiteQrButtonAsksTheAppPasswordThenShowsTheSitesFieldsAsAQrCode()
        {
            // The returned site is edited and saved again before Launch so that the launcher reads
            // the new fields.
            var site = app.AddSite();
            site.DevicePhone = "500600700";
            site.Ip2 = "127.0.0.9";
            Database.Instance.SaveSite(site);
            // With password mode 1 and password "4321", the QR button asks for that code first.
            // "1111" gives user_not_found and shows no QR view.
            Database.Instance.SaveIntParameter("app.password.mode", 1);
            Database.Instance.SaveStringParameter("app.password", "4321");
            app.Launch();
            app.WaitForView("loginButton");
            app.Do("click menu_site").Do("menu site_menu_bookmark_import");
            app.WaitForView("qraccess");

            app.Do("click qraccess");
            app.EnterCode("1111");
            Assert.Equal(AppDriver.Text(Resource.String.user_not_found), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.Ok));
            Assert.Null(AndroidHost.FindView("call_neo_map"));

            app.Do("click qraccess");
            app.EnterCode("4321");
            // The QR text is the site's fields in a fixed order. Each field ends with ';',
            // including the last, so the text ends with the controller's port and a semicolon.
            Assert.Equal("ABCD1234;500600700;0000000000000001;127.0.0.9;Test site;False;127.0.0.1;" + app.Controller.Port + ";", ReadQr(app, "call_neo_map"));
        }

        [Fact]
        public void TheLanSearchTellsWhenWiFiIsOffOrNothingAnswers()
        {
            // A null Wi-Fi address makes the scan report no Wi-Fi.
            AndroidHost.WifiAddress = null;
            app.Launch();
            app.WaitForView("startLanScan");
            app.Do("click startLanScan");
            Assert.Equal(AppDriver.Text(Resource.String.message_site_local_no_wifi), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.button_ok));

            // A network of its own where nothing listens on port 7000.
            AndroidHost.WifiAddress = AppDriver.LanNetwork() + "1";
            app.Do("click startLanScan");
            Assert.Equal(AppDriver.Text(Resource.String.message_site_local_detected), app.WaitForDialogMessage());
            // The search that finds nothing adds no site.
            Assert.Equal(0, Database.Instance.GetSitesCnt());
        }

        [Fact]
        public void TheSitePickerOfTheDashboardAndOfTheLoginViewChangesTheStartSite()
        {
            // The first site has its code saved, so Launch goes straight to the dashboard. The
            // second site is written to the Database directly.
            var first = app.AddSite(SiteConnection.DemoCode, true);
            int second = Database.Instance.SaveSite(new Site { Name = "Second site", Ip = "127.0.0.1", Port = app.Controller.Port, DeviceId = "0000000000000002" });
            app.Launch();
            app.WaitForView("gridLayout");
            app.Do("click menu_site").Do("menu site_menu_bookmark");
            app.WaitForView("sitesView");
            // Position 1 is the second site. Picking it makes it the start site and leaves
            // SiteConnection disconnected.
            app.Do("item sitesView 1");
            app.WaitFor(() => ((TextView)AndroidHost.FindView("loginSiteName"))?.Text == "Second site", "the second site on the login view");
            Assert.Equal(second, Database.Instance.GetIntParameter("start.site.id", 0));
            Assert.False(SiteConnection.Instance.Connected);

            // From the login view, tapping the site name opens the same picker.
            app.Do("click loginSiteName");
            app.WaitForView("sitesView");
            app.Do("item sitesView 0");
            app.WaitFor(() => ((TextView)AndroidHost.FindView("loginSiteName"))?.Text == "Test site", "the first site on the login view");
            Assert.Equal(first.Id, Database.Instance.GetIntParameter("start.site.id", 0));
        }

        [Fact]
        public void TheSiteListShowsTheLastLoginAndAddsEditsAndDeletesSites()
        {
            app.LogInToDemo();
            // Disconnecting after the demo login returns to the login view, and the list then
            // shows today's date as the last login.
            app.Do("click menu_site").Do("menu site_menu_disconnect");
            app.WaitForView("loginButton");
            app.Do("click menu_site").Do("menu site_menu_bookmark_import");
            app.WaitForView("sitesView");
            Assert.Matches(@"TextView lastlogin """ + DateTime.Now.ToString("yyyy-MM-dd"), app.Screen);

            app.Do("menu action_add");
            app.WaitForView("siteName");
            // The new site is saved with the bridge checked. The edit by long click renames it and
            // keeps ViaBridge true.
            app.Do("type siteName Cabin").Do("check siteViaBridge on").Do("menu siteSave");
            app.WaitForScreen("\"Cabin\"");

            app.Do("longclick Cabin");
            app.WaitForView("siteName");
            app.Do("type siteName Lake cabin").Do("menu siteSave");
            app.WaitForScreen("\"Lake cabin\"");
            Assert.True(Database.Instance.GetSiteByName("Lake cabin").ViaBridge);

            // Deleting the renamed site at position 1, after confirming the dialog, leaves one
            // row.
            app.Do("item sitesView 1");
            app.WaitForView("siteName");
            app.Do("menu siteDelete").Do("dialog " + AppDriver.Text(Resource.String.activity_deleteButton));
            app.WaitForScreen("rows=1");
            Assert.Equal(new[] { "Ellelio Demo" }, Database.Instance.GetSites().Select(s => s.Name));
        }

        [Fact]
        public void EveryLoginChecksTheLicenceDemoType2AndFreewareType20()
        {
            // The added site gets device id ...02, and a second site uses the demo device id.
            // Logging in to the first gives licence (20, "freeware"). Picking the second at
            // position 1 gives type 2 and the licence id asserted.
            var site = app.AddSite();
            site.DeviceId = "0000000000000002";
            Database.Instance.SaveSite(site);
            Database.Instance.SaveSite(new Site { Name = "Demo", Ip = "127.0.0.1", Port = app.Controller.Port, TcpCode = SiteConnection.DemoTcpCode, DeviceId = SiteConnection.DemoDeviceId });
            app.Launch();
            app.WaitForView("loginButton");
            app.Do("type loginSiteCode " + SiteConnection.DemoCode).Do("click loginButton");
            app.WaitForView("gridLayout");
            Assert.Equal((20, "freeware"), Licence());

            app.Do("click menu_site").Do("menu site_menu_disconnect");
            app.WaitForView("loginButton");
            app.Do("click loginSiteName");
            app.WaitForView("sitesView");
            app.Do("item sitesView 1");
            app.WaitForView("loginButton");
            app.Do("type loginSiteCode " + SiteConnection.DemoCode).Do("click loginButton");
            app.WaitForView("gridLayout");
            Assert.Equal((2, "9999999999999999"), Licence());
        }

        /// <summary>The licence the login's check gave the connection.</summary>
        private static (int, string) Licence() => (SiteConnection.Instance.LicenseType, SiteConnection.Instance.LicenseId);

        [Fact]
        public void AnUnlicensedDeviceIsRefusedTheBridgeUntilAnImportedLicenceLetsItThrough()
        {
            // A second Controller answers with AppleDeviceId. The site reaches it only through the
            // bridge, and without a licence the login shows bridge_unable_local.
            var apple = new Controller(deviceId: SiteConnection.AppleDeviceId) { UseLanPort = false };
            apple.Start(0);
            try
            {
                var site = app.AddSite();
                site.DeviceId = SiteConnection.AppleDeviceId;
                site.ViaBridge = true;
                Database.Instance.SaveSite(site);
                app.Launch();
                app.WaitForView("loginButton");
                app.Do("type loginSiteCode " + SiteConnection.DemoCode).Do("click loginButton");
                Assert.Equal(AppDriver.Text(Resource.String.message_bridge_unable_local), app.WaitForDialogMessage());
                app.Do("dialog " + AppDriver.Text(Resource.String.button_ok));

                // A licence of type 2 imported for this device (job 13) gives type 9.
                ScanLicence(SiteConnection.AppleDeviceId + "2" + "20250102030405" + "IMPORTED-LICENCE");
                // The import is awaited before going back, so the next login already sees it.
                app.WaitFor(() => Common.GetParamVals("imported.license.id", null) == "IMPORTED-LICENCE", "the imported licence");
                app.Do("back");
                app.WaitForView("loginButton");
                app.Do("type loginSiteCode " + SiteConnection.DemoCode).Do("click loginButton");
                app.WaitForView("gridLayout");
                // With the imported licence the login gets type 9 and the imported id.
                Assert.Equal((9, "IMPORTED-LICENCE"), Licence());
            }
            finally
            {
                apple.Stop();
            }
        }

        /// <summary>Login settings' licence scan, with the text the camera sees.</summary>
        private void ScanLicence(string text)
        {
            // The settings view is opened only when its scan button isn't already showing, so
            // repeated scans stay on that view.
            if (AndroidHost.FindView("login_settings_scan_license") == null)
            {
                app.Do("click menu_site").Do("menu site_menu_settings");
                app.WaitForView("login_settings_scan_license");
            }
            // The scan command supplies the text the camera reads.
            app.Do("click login_settings_scan_license").Do("scan " + text);
        }

        [Fact]
        public void AScannedLicenceIsStoredAndOneForAnUnknownDeviceIsReported()
        {
            app.AddSite();
            app.Launch();
            app.WaitForView("loginButton");
            // The text is the 16-character device id, a one-digit type, a 14-digit yyyyMMddHHmmss
            // time and the licence id. Each part is stored as an imported.license.* parameter. A
            // tone is logged and no dialog opens.
            ScanLicence(SiteConnection.DemoDeviceId + "1" + "20250102030405" + "LICENCE-ID-1");
            app.WaitFor(() => Common.GetParamVals("imported.license.id", null) == "LICENCE-ID-1", "the imported licence");
            Assert.Equal(SiteConnection.DemoDeviceId, Common.GetParamVals("imported.license.deviceid", null));
            Assert.Equal(1, Common.GetParamVali("imported.license.type", 0));
            Assert.Equal(new DateTime(2025, 1, 2, 3, 4, 5), Common.GetParamVald("imported.license.time", DateTime.MinValue));
            Assert.Contains("[tone]", app.Log);
            Assert.Empty(AndroidHost.Dialogs);

            // A licence for an id that no site has brings a dialog naming that id, yet the licence
            // id is still stored.
            ScanLicence("9999999999999999" + "2" + "20250102030405" + "LICENCE-ID-2");
            Assert.Equal(string.Format(AppDriver.Text(Resource.String.scanned_license_for_unknown_device), "9999999999999999"), app.WaitForDialogMessage());
            Assert.Equal("LICENCE-ID-2", Common.GetParamVals("imported.license.id", null));
        }

        [Fact]
        public void AShortLicenceCodeIsIgnoredAndAMalformedOneOnlyLogged()
        {
            app.AddSite();
            app.Launch();
            app.WaitForView("loginButton");
            // These 25 characters end inside the time field. The text is ignored without a log
            // entry.
            ScanLicence("0000000000000001220250102");
            // A type that isn't a digit logs exactly one error at MainActivity.ScanCode and stores
            // nothing. Neither scan opens a dialog.
            ScanLicence(SiteConnection.DemoDeviceId + "X" + "20250102030405" + "LICENCE-ID-3");
            app.WaitFor(() => Database.Instance.GetLogItems().Any(l => l.Place == "MainActivity.ScanCode"), "the logged error");
            Assert.Single(Database.Instance.GetLogItems(), l => l.Place == "MainActivity.ScanCode");
            Assert.Null(Common.GetParamVals("imported.license.id", null));
            Assert.Empty(AndroidHost.Dialogs);
        }

        [Fact]
        public void TheLicenceExportWarnsOnceThenShowsTheLicenceQrThroughTheBridge()
        {
            var site = app.AddSite();
            site.ViaBridge = true;
            // With no Ip and port 0, only the bridge can reach this site.
            site.Ip = null;
            site.Port = 0;
            Database.Instance.SaveSite(site);
            app.Launch();
            app.WaitForView("loginButton");
            app.Do("type loginSiteCode " + SiteConnection.DemoCode).Do("click loginButton");
            app.WaitForView("gridLayout");
            var tile = AppDriver.Text(Resource.String.card_menu_settings_11);
            app.Do("click menu_site").Do("menu site_menu_settings");
            app.WaitForScreen(tile);
            // The tile is tapped only after the controller's status has arrived.
            app.WaitFor(() => SiteConnection.Instance.LastStatus != null, "the controller's status");
            app.Do("click " + tile);
            // The first export shows the export_03 warning. After OK, the QR is the device id,
            // type 2, a 14-digit time and the licence id, and the device id is saved as
            // exported.license.deviceid.
            Assert.Equal(AppDriver.Text(Resource.String.dialog_info_license_export_03), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.btn_ok));
            Assert.Matches("^" + SiteConnection.DemoDeviceId + "2" + @"\d{14}" + "9999999999999999$", ReadQr(app, "qr_code"));
            Assert.Equal(SiteConnection.DemoDeviceId, Common.GetParamVals("exported.license.deviceid", null));

            // Once confirmed for this device, the QR comes without the warning.
            app.Do("back").Do("click " + tile);
            Assert.StartsWith(SiteConnection.DemoDeviceId + "2", ReadQr(app, "qr_code"));
            // The single dialog is still the first warning. The second export added none.
            Assert.Single(AndroidHost.Dialogs);
        }

        [Fact]
        public void TheLicenceExportIsRefusedOffTheBridge()
        {
            // The demo login does not go through the bridge, so the export is refused with
            // export_04.
            app.LogInToDemo();
            var tile = AppDriver.Text(Resource.String.card_menu_settings_11);
            app.Do("click menu_site").Do("menu site_menu_settings");
            app.WaitForScreen(tile);
            app.WaitFor(() => SiteConnection.Instance.LastStatus != null, "the controller's status");
            app.Do("click " + tile);
            Assert.Equal(AppDriver.Text(Resource.String.dialog_info_license_export_04), app.WaitForDialogMessage());
        }

        [Fact]
        public void APurchaseReadAtStartGrantsType2AndTheShopRefusesTheSubscription()
        {
            // The purchase is registered before Launch. The test then waits up to 10000 ms for
            // MainActivity to read it at start.
            AndroidHost.AddPurchase(FullVersion, Plugin.InAppBilling.ItemType.InAppPurchase);
            var site = app.AddSite();
            site.DeviceId = "0000000000000002";
            Database.Instance.SaveSite(site);
            app.Launch();
            app.WaitFor(() => MainActivity.Instance?.FindProduct(FullVersion)?.Purchased == true, "the purchase read", 10000);
            Assert.True(Database.Instance.GetProduct(FullVersion).Purchased);
            app.Do("type loginSiteCode " + SiteConnection.DemoCode).Do("click loginButton");
            app.WaitForView("gridLayout");
            // The login licence is type 2, and its id is the purchase's transaction id.
            Assert.Equal((2, Database.Instance.GetProduct(FullVersion).TransactionId), Licence());

            app.Do("start DraviNor.Droid.ShopActivity");
            app.WaitForScreen("\"" + AppDriver.Text(Resource.String.purchased2) + "\"");
            app.Do("click btnBuyProduct");
            // The shop shows the product as purchased, and tapping buy gives a refusal message
            // instead of a purchase.
            Assert.Equal(AppDriver.Text(Resource.String.shop_msg_pelna_nie_trzeba_warstwa), app.WaitForDialogMessage());
        }

        /// <summary>Reads back the QR code that an image view of the top window shows.</summary>
        internal static string ReadQr(AppDriver app, string imageId)
        {
            // Only pixels equal to -1, opaque white as an ARGB int, become 255. Every other colour
            // becomes 0, giving a row-major 8-bit gray buffer indexed y * width + x.
            var bitmap = ((ImageView)app.WaitForView(imageId)).ImageBitmap;
            var gray = new byte[bitmap.Width * bitmap.Height];
            for (int y = 0; y < bitmap.Height; y++)
            {
                for (int x = 0; x < bitmap.Width; x++)
                {
                    gray[y * bitmap.Width + x] = (byte)(bitmap.GetPixel(x, y) == -1 ? 255 : 0);
                }
            }
            var source = new RGBLuminanceSource(gray, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.Gray8);
            return new QRCodeReader().decode(new BinaryBitmap(new HybridBinarizer(source))).Text;
        }
    }

    /// <summary>
    /// The LAN search (job 8) with the phone's Wi-Fi and the controller's LAN port on a network of
    /// their own.
    /// </summary>
    public class SitesLanTests : IDisposable
    {
        /// <summary>
        /// The controller is reachable at app.Controller.LanAddress for the LAN search.
        /// </summary>
        private readonly AppDriver app = new AppDriver(onLan: true);

        public void Dispose() => app.Dispose();

        [Fact]
        public void TheLanSearchFromTheStartViewOffersTheFoundControllerAsANewSiteThatLogsInLocally()
        {
            string address = app.Controller.LanAddress.ToString();
            app.Launch();
            app.WaitForView("startLanScan");
            app.Do("click startLanScan");
            // The start view's search finds the controller and offers its address. OK opens the
            // site form filled with that address as Ip2, the demo device id and the bridge
            // checked.
            Assert.Equal(string.Format(AppDriver.Text(Resource.String.message_site_local_detected_new_address), address), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.button_ok));
            app.WaitForView("siteIp2");
            Assert.Equal(address, ((EditText)AndroidHost.FindView("siteIp2")).Text);
            Assert.Equal(SiteConnection.DemoDeviceId, ((EditText)AndroidHost.FindView("siteDeviceId")).Text);
            Assert.True(((CheckBox)AndroidHost.FindView("siteViaBridge")).Checked);

            app.Do("type siteTcpCode " + SiteConnection.DemoTcpCode).Do("menu siteSave");
            app.WaitForView("loginButton");
            app.Do("type loginSiteCode " + SiteConnection.DemoCode).Do("click loginButton");
            app.WaitForView("gridLayout");
            // After the TCP code is added and the site saved, the login goes over the Tcp channel.
            Assert.Equal(SiteConnection.Channels.Tcp, SiteConnection.Instance.Channel);
        }

        [Fact]
        public void AfterAFailedDemoLoginTheStartViewsLanSearchGivesTheDemoSiteItsLocalAddress()
        {
            string address = app.Controller.LanAddress.ToString();
            // The tests read and write State only under its lock. Changing user 0's code makes the
            // demo login fail.
            lock (app.Controller.State)
            {
                app.Controller.State.Users[0].Code = "9999";
            }
            app.Launch();
            app.WaitForView("startDemo");
            app.Do("click startDemo");
            Assert.Equal(AppDriver.Text(Resource.String.message_site_login_invalid), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.button_ok));
            // After the failed demo login, the scan gives the demo site the LAN address as Ip2 and
            // makes it the start site.
            app.Do("click startLanScan");
            app.WaitForView("loginButton");
            Assert.Equal("Ellelio Demo", ((TextView)AndroidHost.FindView("loginSiteName")).Text);
            var demo = Database.Instance.GetSiteDemo();
            Assert.Equal(address, demo.Ip2);
            Assert.Equal(demo.Id, Database.Instance.GetIntParameter("start.site.id", 0));
        }

        [Fact]
        public void TheLoginViewsLanSearchUpdatesTheSitesLocalAddressOrNamesAnotherDevice()
        {
            string address = app.Controller.LanAddress.ToString();
            var site = app.AddSite();
            // A different Ip2 makes the found address count as new. OK then saves it to the site.
            site.Ip2 = "127.0.0.9";
            Database.Instance.SaveSite(site);
            app.Launch();
            app.WaitForView("openListButton");
            app.Do("click openListButton");
            Assert.Equal(string.Format(AppDriver.Text(Resource.String.message_site_local_detected_new_address), address), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.button_ok));
            app.WaitFor(() => Database.Instance.GetSite(site.Id).Ip2 == address, "the new local address saved");

            // Another device answers for a site of another id.
            site = Database.Instance.GetSite(site.Id);
            // The site now expects another device id, so the same controller answering is reported
            // with detected_device2.
            site.DeviceId = "0000000000000002";
            Database.Instance.SaveSite(site);
            AndroidHost.Reset();
            // Keeps the controller's address up to and including its last dot and appends 1, so
            // the phone sits on the same network as the controller.
            AndroidHost.WifiAddress = address.Substring(0, address.LastIndexOf('.') + 1) + "1";
            app.Launch();
            app.WaitForView("openListButton");
            app.Do("click openListButton");
            Assert.Equal(string.Format(AppDriver.Text(Resource.String.message_site_local_detected_device2), address), app.WaitForDialogMessage());
        }
    }
}
