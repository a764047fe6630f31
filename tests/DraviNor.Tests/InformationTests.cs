/*
 * Exercises the information screens of a logged-in demo site against app.Controller. The tests set
 * the controller's State before or during a test, so the app shows events, troubles, low batteries
 * or push tokens. They move through the app with AppDriver commands, then read the rendered screen
 * text, the row counts of lists, or the database. Where many events are needed, commands go
 * straight over NeoActivity.Con while the controller's Latency is held at 0. Every read or write
 * of State is done under its lock, because the app's connection reaches the same object.
 */
using System.Linq;
using Android.Host;
using Android.Widget;
using DraviNor.Device;
using DraviNor.Droid;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Xunit;

namespace DraviNor.Tests
{
    /// <summary>
    /// The event log, messages and incidents, failures, the app's logs, site information and
    /// phone information, driven through the launcher against the controller stand-in.
    /// </summary>
    public class InformationTests : System.IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test starts with a fresh driver that
        /// Dispose releases.
        /// </summary>
        private readonly AppDriver app = new AppDriver();

        public void Dispose() => app.Dispose();

        private int EventCount()
        {
            lock (app.Controller.State)
            {
                return app.Controller.State.Events.Count;
            }
        }

        /// <summary>Disarms zone 1 that many times through the app's connection: each leaves an event that the list shows.</summary>
        private void Disarm(int times)
        {
            // The target is fixed before sending, so the wait ends once the controller has logged
            // at least this many more events.
            int until = EventCount() + times;
            for (int i = 0; i < times; i++)
            {
                // Con must already hold the app's connection; the tests call this only after
                // LogInToDemo.
                NeoActivity.Con.DisarmZone(1);
            }
            app.WaitFor(() => EventCount() >= until, "the controller's events");
        }

        /// <summary>The rows of the top activity's list, also under a dialog.</summary>
        private int Rows(int list) => AndroidHost.Run(() => ((ListView)app.Top.FindViewById(list)).Adapter.Count);

        [Fact]
        public void TheEventLogLoadsPagesOf50WithoutBeepsUntilAShortPage()
        {
            app.LogInToDemo();
            // Newest first: 20 output commands (beeps), then 60 disarmings, then the start's events;
            // sent without the link's delay, which returns before the screen opens.
            int latency = app.Controller.Latency;
            app.Controller.Latency = 0;
            Disarm(60);
            int until = EventCount() + 20;
            for (int i = 0; i < 20; i++)
            {
                NeoActivity.Con.SetOutputs((i % 2 == 0 ? "1" : "0") + new string('x', 47));
            }
            app.WaitFor(() => EventCount() >= until, "the output events");
            // The old latency is restored before the screen is opened, so page loads run with the
            // normal delay.
            app.Controller.Latency = latency;
            int shown;
            lock (app.Controller.State)
            {
                // The expected full count leaves out beeps, because the list never shows them.
                shown = app.Controller.State.Events.Count(e => e.Type != DeviceState.EvBeep);
            }

            app.Do("click Events");
            // The first page takes 50 events; the 20 newest are beeps and are dropped, which
            // leaves 30 rows.
            app.WaitFor(() => Rows(Resource.Id.events_list) == 30, "the first page without its 20 beeps");
            // "Power on" is among the oldest events, so it cannot be on the first page.
            Assert.DoesNotContain("Power on", app.Screen);
            // "More" is clicked only after the first load's progress dialog is gone.
            app.WaitFor(() => AndroidHost.Dialogs.Count == 0, "the progress dialog gone");
            app.Do("click events_more");
            app.WaitForScreen("\"Power on\"");
            // The second page reaches the start of the log, so the list now holds every event that
            // is not a beep.
            Assert.Equal(shown, Rows(Resource.Id.events_list));
            Assert.DoesNotContain("Remote login", app.Screen);

            // The second page was short: "more" asks no further, though the log has grown since.
            app.Controller.Latency = 0;
            Disarm(60);
            app.WaitFor(() => AndroidHost.Dialogs.Count == 0, "the progress dialog gone");
            // This click must ask for no further page, because the previous page came back with
            // fewer than 50 events.
            app.Do("click events_more");
            // The alarm's status follows any answer to that click on the same link.
            NeoActivity.Con.Panic();
            app.WaitForScreen("bar=#FFFF0000");
            // The row count is unchanged after the red bar shows, so the click loaded nothing,
            // even though 60 more disarmings are in the log.
            Assert.Equal(shown, Rows(Resource.Id.events_list));
        }

        [Fact]
        public void MessagesFromSmsPushAndTheLinkShowNewestFirstAndDeleteAllClearsThem()
        {
            app.LogInToDemo();
            // An SMS from the demo device's phone and a push for its device id both become
            // messages of the site.
            app.Do("sms " + SiteConnection.DemoDevicePhone + " \"Armed by SMS\"");
            app.Do("push " + SiteConnection.DemoDeviceId + " 1 Title \"Pushed trouble\"");
            app.Do("swipe left").Do("click Panic");

            // The alarm icon shows the incidents alone.
            app.WaitFor(() => AndroidHost.OptionsMenu.FindItem(Resource.Id.menu_messages) is Android.Views.MenuItemImpl i && i.IsVisible, "the alarm icon");
            app.Do("click menu_messages");
            app.WaitForScreen("\"Panic alarm\"");
            Assert.Equal(AppDriver.Text(Resource.String.incidents_activity_title), app.Top.Title);
            // Only the panic incident is listed here; the SMS and push messages are not.
            Assert.Equal(1, Rows(Resource.Id.messagesActvity_messagesList));

            app.Do("back").Do("click Messages");
            var screen = app.WaitForScreen("\"Armed by SMS\"");
            // Takes the quoted text of each row's text and channel views in screen order, which
            // gives text and channel pairs.
            var texts = screen.Split('\n').Where(l => l.Contains("messagesItem_textText") || l.Contains("messagesItem_channelText")).Select(l => l.Substring(l.IndexOf('"'))).ToArray();
            // Newest first: the panic on channel Apk, then the push, then the SMS, which is the
            // reverse of the order they arrived in.
            Assert.Equal(new[] { "\"Panic alarm\"", "\"Apk\"", "\"Pushed trouble\"", "\"Push\"", "\"Armed by SMS\"", "\"SMS\"" }, texts);

            app.Do("menu eventsActivityMenu_DeleteAllItem");
            Assert.Equal(AppDriver.Text(Resource.String.activity_deleteMessagesPrompt), app.WaitForDialogMessage());
            app.Do("dialog \"" + AppDriver.Text(Resource.String.activity_deleteButton) + "\"");
            Assert.Equal(0, Rows(Resource.Id.messagesActvity_messagesList));
            // The database must also hold no messages for the site, not only the list.
            Assert.Empty(Database.Instance.GetMessages(NeoActivity.Con.Site.Id, -1));
        }

        [Fact]
        public void FailuresListTheControllersTroublesFromTheFailureIconAndTheTile()
        {
            lock (app.Controller.State)
            {
                // Tamper bits are set before login, so the first status already shows a trouble;
                // bit value 0x2 appears as "Device tampers: 2".
                app.Controller.State.Tampers = 0x2;
            }
            app.LogInToDemo();
            // The icon shows any trouble but opens the list only for a fault of the module itself.
            app.WaitFor(() => AndroidHost.OptionsMenu.FindItem(Resource.Id.menu_failures) is Android.Views.MenuItemImpl i && i.IsVisible, "the failure icon");
            app.Do("click menu_failures");
            // With only a tamper, the click leaves MainActivity on top.
            Assert.IsType<MainActivity>(app.Top);

            lock (app.Controller.State)
            {
                app.Controller.State.ModuleFailures = 0x5;
            }
            // The click waits until the module's fault has reached LastStatus, because the icon's
            // action depends on it.
            app.WaitFor(() => NeoActivity.Con.LastStatus.ModFailCodeBinary != 0, "the module's fault reported");
            app.Do("click menu_failures");
            // Module failure bits 0x5, which are bits 0 and 2, are listed as modules 1 and 3.
            app.WaitForScreen("\"Module failures: 1, 3\"");
            Assert.Contains("\"Device tampers: 2\"", app.Screen);
            // There is one row for each kind of trouble: modules and tampers.
            Assert.Equal(2, Rows(Resource.Id.failuresList));

            app.Do("back");
            lock (app.Controller.State)
            {
                app.Controller.State.ModuleFailures = 0;
                app.Controller.State.Tampers = 0;
            }
            app.Do("swipe left").Do("click Failures");
            // With every trouble cleared, the list opened from the tile shows the failures_none
            // text.
            app.WaitForScreen("\"" + AppDriver.Text(Resource.String.failures_none) + "\"");
            var failures = app.Top;
            // Closing the connection with an error must finish the failures screen as well.
            NeoActivity.Con.Close(SiteConnection.CloseTypes.Error);
            app.WaitFor(() => failures.IsFinishing, "the failures screen to close with the connection");
        }

        [Fact]
        public void TheLogsListWhatTheAppLoggedFromTheSettingsHubTheLoginMenuAndTheWidget()
        {
            app.LogInToDemo();
            // The app logs what the store holds once its answer comes.
            app.WaitFor(() => Database.Instance.GetLogItems().Any(l => l.Place == "MainActivity.LoadPurchasedItems"), "the purchases logged");
            app.Do("swipe left").Do("click Settings");
            // This settings entry opens the logs screen.
            app.Do("click \"" + AppDriver.Text(Resource.String.card_menu_settings_06) + "\"");
            app.WaitForScreen("\"MainActivity.LoadPurchasedItems\"");

            // After disconnecting, the login screen's site menu still offers the logs.
            app.Do("back").Do("back").Do("click menu_site").Do("menu site_menu_disconnect");
            app.WaitForView("loginButton");
            app.Do("click menu_site").Do("menu site_menu_logs");
            app.WaitForScreen("\"MainActivity.LoadPurchasedItems\"");

            // A home-screen widget set to the logs (type 94) opens them with its item.
            AndroidHost.Reset();
            Database.Instance.SaveIntParameter("desktop.widget.mode", 1);
            // The widget is placed straight through the host rather than with "widget add", and
            // its id is then given to the tap.
            int widgetId = AndroidHost.PlaceWidget(typeof(NeoWidgetProvider));
            Database.Instance.SaveMenuItem(new MenuItem { Site = Database.Instance.GetSiteDemo().Id, Place = (int)PlaceType.DesktopWidget, PageNo = widgetId, Type = 94, Name = "Logs" });
            app.Do("widget tap " + widgetId);
            app.WaitFor(() => app.Top is LogsActivity, "the logs");
            // Placing the widget ran its OnUpdate, which left a log entry that the list now shows.
            app.WaitForScreen("\"NeoDesktopWidget.OnUpdate\"");
        }

        [Fact]
        public void SiteInformationShowsTheControllersStatusFromTheTileAndTheSiteMenu()
        {
            lock (app.Controller.State)
            {
                // A low-battery bit makes the trouble field show the "on" text.
                app.Controller.State.LowBatteries = 0x1;
            }
            app.LogInToDemo();
            app.Do("swipe left").Do("click Information");
            // Waiting for the battery voltage row means the status has been drawn before the rest
            // of the screen is read once.
            app.WaitForScreen("textViewZone \"12.3 V\"");
            var screen = app.Screen;
            Assert.Contains("textNameValue \"" + Database.Instance.GetSiteDemo().Name + "\"", screen);
            // The demo login uses a local connection.
            Assert.Contains("textCommunicationValue \"" + AppDriver.Text(Resource.String.local_connection) + "\"", screen);
            Assert.Contains("TextMainboardFw \"v2.1\"", screen);
            Assert.Contains("textModuleSupplyValue \"13.8 V\"", screen);
            Assert.Contains("textMiscNrModulValue \"4\"", screen);
            Assert.Contains("textTroubleValue \"" + AppDriver.Text(Resource.String.on) + "\"", screen);
            Assert.Contains("textViewZoneDescription \"Battery voltage\"", screen);

            // The site menu's about entry opens the same InformationActivity.
            app.Do("back").Do("click menu_site").Do("menu site_menu_about");
            app.WaitFor(() => app.Top is InformationActivity, "the information screen");
            app.WaitForScreen("textViewZone \"12.3 V\"");
        }

        [Fact]
        public void SiteInformationOfASmallerPanelShowsItsSensorsAndTheFirmwareOfItsStatus()
        {
            // This is a second driver for the Neo panel type, which shows the sensor layout; it is
            // disposed at the end of the block.
            using (var neo = new AppDriver(DeviceType.Neo))
            {
                neo.LogInToDemo();
                neo.Do("swipe left").Do("click Information");
                var screen = neo.WaitForScreen("textTemp0Value \"21.5 °C\"");
                Assert.Contains("textView3 \"Living room\"", screen);
                Assert.Contains("textView7 \"Bedroom\"", screen);
                Assert.Contains("textTemp1Value \"19.5 °C\"", screen);
                // The first wireless sensor shows its humidity as a percentage.
                Assert.Contains("wireless_sensor_status0_textview \"45 %\"", screen);
                // The firmware comes from the status, not from the configuration's version.
                Assert.Contains("TextMainboardFw \"2.1\"", screen);
            }
        }

        [Fact]
        public void ALongPressOnThePushTokenSendsItToTheControllerAtTheNextLogin()
        {
            app.LogInToDemo();
            // A login clears NotificationCfgChanged, so the flag starts false.
            Assert.False(Database.Instance.GetSiteDemo().NotificationCfgChanged);
            lock (app.Controller.State)
            {
                // Emptying the controller's tokens means the later check can pass only if the next
                // login sends the token.
                app.Controller.State.PushTokens.Clear();
            }
            app.Do("swipe left").Do("click Settings");
            app.Do("click \"" + AppDriver.Text(Resource.String.card_menu_settings_07) + "\"");
            app.WaitForView("device_message_service");
            // The token shown is the one the Firebase instance reports.
            string token = Firebase.Iid.FirebaseInstanceId.Instance.Token;
            Assert.Contains("device_message_service \"" + token + "\"", app.Screen);
            Assert.Contains("device_api \"" + Android.OS.Build.VERSION.Sdk + "\"", app.Screen);

            // A long press marks the site's notification setup as changed and turns the text red.
            app.Do("longclick device_message_service");
            Assert.Equal(Android.Graphics.Color.Red, ((TextView)AndroidHost.FindView("device_message_service")).TextColor);
            Assert.True(Database.Instance.GetSiteDemo().NotificationCfgChanged);

            app.Do("back").Do("back").Do("click menu_site").Do("menu site_menu_disconnect");
            app.WaitForView("loginButton");
            app.Do("click loginButton");
            app.WaitForView("gridLayout");
            lock (app.Controller.State)
            {
                // The login after the disconnect sent the token, and it also clears the flag
                // again.
                Assert.Contains(token, app.Controller.State.PushTokens);
            }
            Assert.False(Database.Instance.GetSiteDemo().NotificationCfgChanged);
        }
    }
}
