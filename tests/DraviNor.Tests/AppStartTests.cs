using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Host;
using Android.Views;
using Android.Widget;
using DraviNor.Droid;
using DraviNor.Model;
using Xunit;

namespace DraviNor.Tests
{
    /// <summary>
    /// The jobs that work from the start (launch, orientation, demo site, log in, dashboard,
    /// log out and leave), driven through the launcher against the controller stand-in.
    /// </summary>
    public class AppStartTests : System.IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each [Fact], so every test gets its own
        /// driver.
        /// </summary>
        private readonly AppDriver app = new AppDriver();

        /// <summary>
        /// xUnit calls this after each test to end that test's driver.
        /// </summary>
        public void Dispose() => app.Dispose();

        [Fact]
        public void LaunchShowsTheSplashThenTheStartViewWhenThereAreNoSites()
        {
            app.Launch();
            // Checked right after Launch: the first activity the host recorded must be the splash,
            // even though MainActivity ends up on top.
            Assert.IsType<SplashActivity>(AndroidHost.Activities.First());
            // No site has been added, so the start view with its demo button is expected rather
            // than the login view.
            app.WaitForView("startDemo");
            Assert.IsType<MainActivity>(app.Top);
        }

        [Fact]
        public void LaunchShowsTheLoginViewForTheStartSite()
        {
            // The site is stored before Launch so the app opens on its login view; the name
            // asserted below is the one AddSite stores.
            app.AddSite();
            app.Launch();
            app.WaitForView("loginButton");
            Assert.Equal("Test site", ((TextView)AndroidHost.FindView("loginSiteName")).Text);
        }

        [Fact]
        public void LaunchAsksForTheAppPasswordInPasswordMode2()
        {
            app.AddSite();
            // Mode 2 and the stored code are saved before Launch, so the password view comes
            // before the login view; typing the same 4321 lets the app through.
            Database.Instance.SaveIntParameter("app.password.mode", 2);
            Database.Instance.SaveStringParameter("app.password", "4321");
            app.Launch();
            app.WaitForView("passwordButton");
            app.Do("type passwordCode 4321").Do("click passwordButton");
            app.WaitForView("loginButton");
        }

        [Fact]
        public void TheOrientationCheckBoxesSaveAndApplyTheOrientation()
        {
            app.Launch();
            app.WaitForView("startOrientationHorzCheck");
            app.Do("check startOrientationHorzCheck on");
            // This polls because the top activity changes its requested orientation only after the
            // click has been handled.
            app.WaitFor(() => app.Top.RequestedOrientation == ScreenOrientation.Landscape, "landscape");
            app.WaitForView("startOrientationReverseCheck");
            // With horizontal already on, ticking reverse must give reverse landscape, which
            // leaves both stored flags true.
            app.Do("check startOrientationReverseCheck on");
            app.WaitFor(() => app.Top.RequestedOrientation == ScreenOrientation.ReverseLandscape, "reverse landscape");
            Assert.True(Database.Instance.GetBoolParameter("orientation.horizontally", false));
            Assert.True(Database.Instance.GetBoolParameter("orientation.reverse", false));

            // A new start applies the saved choice and shows it ticked.
            AndroidHost.Reset();
            // AndroidHost.Reset drops the running activities but the database keeps both flags, so
            // the new launch must apply reverse landscape at once and show the box ticked.
            app.Launch();
            app.WaitForView("startOrientationHorzCheck");
            Assert.Equal(ScreenOrientation.ReverseLandscape, app.Top.RequestedOrientation);
            Assert.True(((CheckBox)AndroidHost.FindView("startOrientationHorzCheck")).Checked);
        }

        [Fact]
        public void TheDemoButtonCreatesTheDemoSiteAndShowsTheDashboardFromTheControllersConfig()
        {
            app.LogInToDemo();
            var site = Database.Instance.GetSiteDemo();
            Assert.True(site.IsDemo);
            Assert.Equal(app.Controller.Port, site.Port);
            Assert.True(site.CanEditMenu);
            // Ordering page 0 of place 0 by row and then column gives the tiles in reading order;
            // the first four captions come from the controller's config.
            var captions = Database.Instance.GetMenuItems(site.Id, 0, 0).OrderBy(i => i.Row).ThenBy(i => i.Column).Select(i => i.Name).Take(4);
            Assert.Equal(new[] { "Arm", "Night arm", "Disarm", "Lights" }, captions);
            // The screen text must also list an ArmWidget, so the tiles were drawn and not only
            // stored.
            Assert.Contains("ArmWidget", app.Screen);
        }

        [Fact]
        public void ARightCodeLogsInAndShowsTheDashboard()
        {
            app.AddSite();
            app.Launch();
            app.WaitForView("loginButton");
            app.Do("type loginSiteCode " + SiteConnection.DemoCode).Do("click loginButton");
            app.WaitForView("gridLayout");
            // The quotes match a caption exactly as the screen text lists it, not any text that
            // merely contains Arm.
            app.WaitForScreen("\"Arm\"");
        }

        [Fact]
        public void AShortCodeAndAWrongCodeAreRefusedWithTheirMessages()
        {
            app.AddSite();
            app.Launch();
            app.WaitForView("loginButton");
            // Two digits bring the no-code message; the dialog has to be dismissed with OK before
            // the next attempt.
            app.Do("type loginSiteCode 12").Do("click loginButton");
            Assert.Equal(AppDriver.Text(Resource.String.message_no_code), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.button_ok));

            // The stand-in answers 2 for a code it does not know.
            app.Do("type loginSiteCode 9999").Do("click loginButton");
            Assert.Equal(AppDriver.Text(Resource.String.message_site_login_invalid), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.button_ok));
            // After both refusals the login view is still shown.
            app.WaitForView("loginButton");
        }

        [Fact]
        public void TheDashboardPagesAndFollowsTheControllersStatus()
        {
            app.LogInToDemo();
            // Swiping left shows the second page with Exit and none of the first page's captions;
            // swiping right brings Arm back.
            app.Do("swipe left");
            app.WaitForScreen("\"Exit\"");
            Assert.DoesNotContain("\"Arm\"", app.Screen);
            app.Do("swipe right");
            app.WaitForScreen("\"Arm\"");

            lock (app.Controller.State)
            {
                foreach (var zone in app.Controller.State.Zones)
                {
                    zone.Armed = true;
                }
            }
            // After the next status, the about item must show the zone 1 armed icon; the pattern
            // both casts the item and checks that it is visible.
            app.WaitFor(() => AndroidHost.OptionsMenu.FindItem(Resource.Id.menu_about) is MenuItemImpl zone1 && zone1.IsVisible && zone1.IconId == Resource.Drawable.header_stat_arm1, "the zone 1 armed icon");
            // The arming tile is dimmed once every zone it arms is armed.
            app.WaitFor(() => ArmTileButton().Background.ColorFilter != null, "the arming tile dimmed");
        }

        /// <summary>
        /// The first ArmWidget in the grid; its first child is the button whose background gets the
        /// dimming filter.
        /// </summary>
        private static Android.Views.View ArmTileButton() =>
            AndroidHost.Descendants(AndroidHost.FindView("gridLayout")).OfType<Droid.Widgets.ArmWidget>().First().GetChildAt(0);

        [Fact]
        public void DisconnectReturnsToTheLoginViewAndTheExitTileLeaves()
        {
            app.LogInToDemo();
            // No code is typed before the second click on loginButton, yet the dashboard opens
            // again.
            app.Do("click menu_site").Do("menu site_menu_disconnect");
            app.WaitForView("loginButton");

            // Logged in again, the Exit tile ends the app.
            app.Do("click loginButton");
            app.WaitForView("gridLayout");
            app.Do("swipe left");
            app.WaitForScreen("\"Exit\"");
            app.Do("click Exit");
            // An empty activity list means the app has ended.
            app.WaitFor(() => AndroidHost.Activities.Count == 0, "the app to end");
        }
    }
}
