/*
 * Walks the site setup, log, thermostat and shop screens through AppDriver. Each test starts from
 * Launch or LogInToDemo, drives the views by name with launcher commands, and checks the result
 * both on screen and in Database or the controller's state. The message dialogs are read with
 * WaitForDialogMessage and dismissed by button text taken from the app's string resources.
 */
using System;
using System.Linq;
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
    /// The site, logs, failures, thermostat and shop screens, reached as a user reaches them,
    /// through the launcher against the controller stand-in (the tile editor: DashboardTests).
    /// </summary>
    public class ScreensTests : IDisposable
    {
        private readonly AppDriver app = new AppDriver();

        public void Dispose() => app.Dispose();

        [Fact]
        public void ASiteScannedFromAQrCodeIsSavedAndShownForLogin()
        {
            app.Launch();
            app.WaitForView("startQrScan");
            // The scan command queues semicolon-separated fields; the tuple assert below fixes the
            // order in which they map onto the saved site's properties.
            app.Do("scan ABCD1234;500600700;00000000000000AB;192.168.1.20;Cottage;True;10.0.0.1;7100;");
            app.Do("click startQrScan");
            app.WaitForView("siteName");
            app.Do("menu siteSave");
            app.WaitForView("loginSiteName");

            // Single fails if the scan saved no site or more than one.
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
            // Saving an empty form must stop at the name check before anything is stored.
            Assert.Equal(AppDriver.Text(Resource.String.message_site_name_required), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.button_ok));
            app.Do("type siteName Home").Do("type siteIp 10.0.0.1").Do("menu siteSave");
            // With a name and siteIp filled in, the save is still refused, with the address
            // message.
            Assert.Equal(AppDriver.Text(Resource.String.message_site_address_required), app.WaitForDialogMessage());
            // Neither refused save may leave a site in the database.
            Assert.Empty(Database.Instance.GetSites());
        }

        [Fact]
        public void TheLogShowsTheChosenTypeAndDeletesAnEntry()
        {
            // The error entry is one second newer than the info entry, and waiting for "broken"
            // below ensures the list has loaded.
            Database.Instance.SaveLogItem(new LogItem { Place = "Test.Error", Message = "broken", Type = LogItem.TYPE_ERROR, Time = DateTime.Now });
            Database.Instance.SaveLogItem(new LogItem { Place = "Test.Info", Message = "fine", Type = 1, Time = DateTime.Now.AddSeconds(-1) });
            app.Launch();
            app.WaitForView("startDemo");
            app.Do("click menu_site").Do("menu site_menu_logs");
            app.WaitForScreen("\"broken\"");

            // Option 4 of the type picker must leave exactly the one error row.
            app.Do("select logsType 4");
            app.WaitFor(() => ((ListView)AndroidHost.FindView("logsList")).Count == 1, "only the error");
            app.Do("item logsList 0");
            app.WaitForDialogMessage();
            app.Do("dialog " + AppDriver.Text(Resource.String.activity_deleteButton));
            app.WaitFor(() => ((ListView)AndroidHost.FindView("logsList")).Count == 0, "the error deleted");
            // Deleting the error entry must keep the info entry in the database.
            Assert.DoesNotContain(Database.Instance.GetLogItems(), l => l.Place == "Test.Error");
            Assert.Contains(Database.Instance.GetLogItems(), l => l.Place == "Test.Info");
        }

        [Fact]
        public void TheThermostatFollowsTheController()
        {
            app.LogInToDemo();
            app.TapTile<ThermostatWidget>();
            app.WaitForTop<ThermostatActivity>();
            // The thermostat string is formatted with the value to one decimal place, so 21.5 must
            // show exactly as the resource renders it.
            app.WaitForScreen("\"" + string.Format(AppDriver.Text(Resource.String.thermostat_inner), 21.5f.ToString("0.0")) + "\"");
            lock (app.Controller.State)
            {
                // A set point changed on the controller must reach the open screen without any
                // user action.
                app.Controller.State.Thermostats[0].SetPoint = 23.5f;
            }
            app.WaitForScreen("\"" + string.Format(AppDriver.Text(Resource.String.thermostat_set_point), 23.5f.ToString("0.0")) + "\"");

            var thermostat = app.Top;
            // Closing the connection with an error must finish the thermostat screen.
            NeoActivity.Con.Close(SiteConnection.CloseTypes.Error);
            app.WaitFor(() => thermostat.IsFinishing, "the thermostat screen to close");
        }

        [Fact]
        public void AMissingLicenceOpensTheShopWhereAPurchaseEndsUnpaid()
        {
            app.AddUnlicensedBridgeSite();
            app.Launch();
            Assert.Equal(AppDriver.Text(Resource.String.message_login_licence_missing), app.WaitForDialogMessage());
            // The store's products must be loaded before the dialog is dismissed, so the shop
            // opens with a product to buy.
            app.WaitFor(() => MainActivity.Instance.Products?.Count > 0, "the store's products");
            app.Do("dialog " + AppDriver.Text(Resource.String.button_ok));
            app.WaitForTop<ShopActivity>();
            app.WaitForView("btnBuyProduct");

            app.Do("click btnBuyProduct");
            app.WaitFor(() => app.Log.Contains("[toast] " + AppDriver.Text(Resource.String.shop_cancelled)), "the cancelled purchase told");
            // The cancelled purchase shows a toast and marks no product as purchased.
            Assert.DoesNotContain(Database.Instance.GetProducts(), p => p.Purchased);
        }
    }
}
