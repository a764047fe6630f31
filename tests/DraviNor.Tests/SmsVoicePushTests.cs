/*
 * Checks SMS control, stored SMS, voice control, spoken replies and push messages through
 * AppDriver. Results are read from the Database, from the Controller's State (always under its
 * lock) and from app.Log. The Android host writes lines there such as "[speech] ...", "[toast]
 * ...", "[notification n] ..." and the intents it hands on. Voice tests save voice.control before
 * Launch. They feed recognized text with "speech <text>" only after WaitForListening has seen the
 * recognizer start. WaitForSpeech waits for one exact spoken line.
 */
using System;
using System.Linq;
using Android.Host;
using Android.Speech;
using Android.Widget;
using DraviNor.Droid;
using DraviNor.Droid.Widgets;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Xunit;

namespace DraviNor.Tests
{
    /// <summary>
    /// SMS control, received SMS, voice control, spoken feedback and push messages, driven
    /// through the launcher against the controller stand-in; the SMS app, the speech recognizer,
    /// the speech engine and Firebase are the Android stand-in's.
    /// </summary>
    public class SmsVoicePushTests : IDisposable
    {
        /// <summary>
        /// The controller's phone on the test sites. SMS from it are stored, and SMS from other
        /// numbers are not.
        /// </summary>
        private const string Phone = "+48500600700";
        private readonly AppDriver app = new AppDriver();

        public void Dispose() => app.Dispose();

        private static string Text(int id) => AppDriver.Text(id);

        /// <summary>A site with the controller's phone whose code is not saved, so the app starts at the Login view.</summary>
        private Site AddSiteWithPhone(string code = null, bool saveCode = false)
        {
            // The phone is set and the site saved again so that Launch sees it.
            var site = app.AddSite(code, saveCode);
            site.DevicePhone = Phone;
            Database.Instance.SaveSite(site);
            return site;
        }

        /// <summary>Waits until the app has started the speech recognizer (as many times as given).</summary>
        private void WaitForListening(int times = 1) =>
            app.WaitFor(() => app.Log.Split(RecognizerIntent.ActionRecognizeSpeech).Length > times, "the speech recognizer started");

        /// <summary>
        /// The trailing newline keeps a longer spoken line that merely starts with the text from
        /// matching.
        /// </summary>
        private void WaitForSpeech(string text) => app.WaitFor(() => app.Log.Contains("[speech] " + text + "\n"), "\"" + text + "\" spoken");

        [Fact]
        public void TheSmsPanelMakesItsTilesAndHandsTheArmSmsWithAnyCodeToTheSmsApp()
        {
            var site = AddSiteWithPhone();
            app.Launch();
            app.WaitForView("bridgeButton");
            app.Do("click bridgeButton");
            app.WaitFor(() => app.Top is SmsControlActivity, "the SMS panel");
            // Opening the panel gives the site three tiles whose types, in column order, are 1, 2
            // and 3.
            Assert.Equal(new byte[] { 1, 2, 3 }, Database.Instance.GetMenuItems(site.Id, 1, 0).OrderBy(i => i.Column).Select(i => i.Type));

            app.TapTile<ArmWidget>();
            // "4321" is not the site's code, yet the panel still puts it in the SMS body.
            app.EnterCode("4321");
            // No device language: the Polish command, with every zone of the tile.
            app.WaitFor(() => app.Log.Contains("dat=smsto:" + Phone + " extras={ sms_body=4321 uzbroj 1,2 }"), "the arm SMS handed to the SMS app");

            // Define mode changes the title, and saving the menu restores the panel title.
            app.Do("menu edit").Do("menu menu_define_menu");
            Assert.Equal(Text(Resource.String.sms_control_define_title), app.Top.Title);
            app.Do("menu edit").Do("menu menu_save_menu");
            Assert.Equal(Text(Resource.String.sms_control_activity_title), app.Top.Title);
        }

        [Fact]
        public void WithoutTheDevicePhoneTheSmsPanelStaysShut()
        {
            app.AddSite();
            app.Launch();
            app.WaitForView("bridgeButton");
            app.Do("click bridgeButton");
            Assert.Equal(Text(Resource.String.message_no_device_phone), app.WaitForDialogMessage());
            // Without a phone the app shows the message and stays on MainActivity.
            Assert.IsType<MainActivity>(app.Top);
        }

        [Fact]
        public void AnSmsFromTheSitesPhoneIsStoredAndShownInMessages()
        {
            app.LogInToDemo();
            // Of the two SMS, only the one from the site's phone is stored, with channel 3 and
            // type 4.
            app.Do("sms " + Phone + " \"Zone 1 armed\"").Do("sms +48111222333 \"Not the panel\"");
            var message = Database.Instance.GetMessages(Database.Instance.GetSiteDemo().Id, -1).Single();
            Assert.Equal(("Zone 1 armed", (short)3, 4), (message.Text, message.Channel, (int)message.Type));

            app.Do("swipe left");
            app.WaitForScreen("\"Messages\"");
            app.Do("click Messages");
            app.WaitForScreen("messagesItem_textText \"Zone 1 armed\"");
        }

        [Fact]
        public void AnArmPhraseArmsTheZoneNamedAtNightADisarmPhraseDisarmsAndTheResultsAreSpoken()
        {
            AddSiteWithPhone(SiteConnection.DemoCode, true);
            // Voice mode 2 listens at the start.
            Database.Instance.SaveIntParameter("voice.control", 2);
            app.Launch();
            WaitForListening();
            // "alarm" holds no arm phrase.
            app.Do("speech is the alarm on");
            WaitForSpeech(Text(Resource.String.message_voice_not_found));
            // Night, the arm phrase and the all phrase, lowercased. Only zone 2 (index 1) ends up
            // armed for the night.
            app.Do("click speechButton").Do("speech night " + Text(Resource.String.message_voice_arm_1).ToLower() + " in " + Text(Resource.String.message_voice_all_1).ToLower());
            WaitForSpeech(Text(Resource.String.message_voice_all_arm) + " " + Text(Resource.String.info_night));
            app.WaitFor(() =>
            {
                lock (app.Controller.State)
                    return app.Controller.State.Zones[1].Armed && app.Controller.State.Zones[1].Night && !app.Controller.State.Zones[0].Armed;
            }, "zone 2 night armed");
            WaitForSpeech(Text(Resource.String.message_voice_zone_arm_done) + " " + Text(Resource.String.info_night));
            // After the command is done the app closes itself.
            app.WaitFor(() => AndroidHost.Activities.Count == 0, "the app to close");

            app.Do("start DraviNor.Droid.SplashActivity");
            // The launch and the button already started the recognizer twice, so a third start
            // means the restarted app is listening.
            WaitForListening(3);
            app.Do("speech " + Text(Resource.String.message_voice_disarm_2).ToLower());
            WaitForSpeech(Text(Resource.String.message_voice_zone_disarm_done));
            lock (app.Controller.State)
                Assert.False(app.Controller.State.Zones[1].Armed);
        }

        [Fact]
        public void AVoiceCommandOnABridgeSiteWithoutALicenceReportsTheFailureOnce()
        {
            app.AddUnlicensedBridgeSite();
            Database.Instance.SaveIntParameter("voice.control", 2);
            app.Launch();
            WaitForListening();
            app.Do("speech " + Text(Resource.String.message_voice_arm_1).ToLower());
            Assert.Equal(Text(Resource.String.message_login_licence_missing), app.WaitForDialogMessage());
            // Two pieces mean execute_error was spoken exactly once, next to the missing-licence
            // dialog.
            Assert.Equal(2, app.Log.Split("[speech] " + Text(Resource.String.message_voice_execute_error) + "\n").Length);
        }

        [Fact]
        public void AStatusPhraseSpeaksTheStateOfTheZones()
        {
            AddSiteWithPhone(SiteConnection.DemoCode, true);
            Database.Instance.SaveIntParameter("voice.control", 2);
            lock (app.Controller.State)
                app.Controller.State.Zones[1].Armed = true;
            app.Launch();
            WaitForListening();
            app.Do("speech " + Text(Resource.String.message_voice_on_1).ToLower());
            WaitForSpeech(Text(Resource.String.message_voice_zone1_disarmed) + Text(Resource.String.message_voice_zone2_armed)
                + Text(Resource.String.message_voice_zone3_disarmed) + Text(Resource.String.message_voice_zone4_disarmed));
            app.WaitFor(() => AndroidHost.Activities.Count == 0, "the app to close");
        }

        [Fact]
        public void AMacroRunsWhenItsVoiceCommandIsSaid()
        {
            Database.Instance.SaveIntParameter("voice.control", 1);
            app.LogInToDemo();
            // A macro that opens the wicket, with its voice command as the tile editor stores it.
            int site = Database.Instance.GetSiteDemo().Id;
            var wicket = new MenuItem { Site = site, Place = 2, Type = Constants.MenuItemWicket, RowSpan = 1, ColumnSpan = 1, InputNo = -1, OutputNo = -1 };
            // The macro is a type-98 tile on page 9, with the voice sequence "good night" and the
            // wicket as its only action.
            Common.AddMenuItem(new MenuItem { Site = site, PageNo = 9, Type = 98, Name = "Evening", VoiceSequence = "good night", RowSpan = 1, ColumnSpan = 1, InputNo = -1, OutputNo = -1, Actions = new System.Collections.Generic.List<MenuItem> { wicket } });
            app.Do("click menu_site").Do("menu site_menu_disconnect");
            app.WaitForView("speechButton");
            app.Do("click speechButton").Do("speech good night");
            WaitForSpeech(string.Format(Text(Resource.String.message_voice_execute), "Evening"));
            // The macro logs in, opens the wicket and closes its connection. The controller then
            // holds a "Wicket opened" event.
            app.WaitFor(() => !NeoActivity.Con.Logged, "the macro's connection closed");
            app.WaitFor(() =>
            {
                lock (app.Controller.State)
                    return app.Controller.State.Events.Any(e => e.Name.StartsWith("Wicket opened"));
            }, "the wicket opened");
        }

        [Fact]
        public void OtherPhrasesSelectTheSiteTellWhatIsMissingOrUnknownAndExit()
        {
            Database.Instance.SaveIntParameter("voice.control", 1);
            AddSiteWithPhone();
            app.Launch();
            app.WaitForView("speechButton");

            app.Do("click speechButton").Do("speech what time is it");
            WaitForSpeech(Text(Resource.String.message_voice_not_found));
            // The display phrase followed by the site name selects that site.
            app.Do("click speechButton").Do("speech " + (Text(Resource.String.message_voice_display_1) + " test site").ToLower());
            WaitForSpeech(string.Format(Text(Resource.String.message_voice_selected), "Test site"));
            // Logging in by voice needs a saved code.
            app.Do("click speechButton").Do("speech " + Text(Resource.String.message_voice_connect_1).ToLower());
            // Logging in by voice without a saved code names the site that lacks it.
            WaitForSpeech(string.Format(Text(Resource.String.message_voice_missing_site), "Test site"));
            app.Do("click speechButton").Do("speech " + Text(Resource.String.message_voice_exit_1).ToLower());
            WaitForSpeech(Text(Resource.String.message_voice_exit));
            app.WaitFor(() => AndroidHost.Activities.Count == 0, "the app to close");
        }

        [Fact]
        public void WithoutASpeechRecognizerTheButtonSaysSo()
        {
            Database.Instance.SaveIntParameter("voice.control", 1);
            app.AddSite();
            // ExternalActions is static, so the recognizer action is put back in finally.
            AndroidHost.ExternalActions.Remove(RecognizerIntent.ActionRecognizeSpeech);
            try
            {
                app.Launch();
                app.WaitForView("speechButton");
                app.Do("click speechButton");
                Assert.StartsWith("Funkcja nie dostępna", app.WaitForDialogMessage());
            }
            finally
            {
                AndroidHost.ExternalActions.Add(RecognizerIntent.ActionRecognizeSpeech);
            }
        }

        [Fact]
        public void IncomingMessagesAreSpokenWithoutTheirMarkersWhenSpeechIsOn()
        {
            Database.Instance.SaveBoolParameter("notification.speek", true);
            app.LogInToDemo();
            // The toast keeps the text as sent. The spoken text drops the "(3)" and "(12)"
            // markers.
            app.Do("push " + SiteConnection.DemoDeviceId + " 5 Alarm \"Alarm in (3)the garage(12)\"");
            app.WaitFor(() => app.Log.Contains("[toast] Alarm in (3)the garage(12)"), "the toast");
            WaitForSpeech("Alarm in the garage");
        }

        [Fact]
        public void APushMessageIsNotifiedStoredForItsSiteAndShownInMessages()
        {
            app.LogInToDemo();
            // Both pushes are notified, but only the one for the demo device id is stored, with
            // channel SERVER and type 5.
            app.Do("push " + SiteConnection.DemoDeviceId + " 5 Alarm \"Fire in zone 1\"").Do("push 00000000000000FF 5 Other \"Not ours\"");
            Assert.Contains("[notification 1] Alarm: Fire in zone 1", app.Log);
            Assert.Contains("[notification 1] Other: Not ours", app.Log);
            var message = Database.Instance.GetMessages(Database.Instance.GetSiteDemo().Id, -1).Single();
            Assert.Equal(("Fire in zone 1", (short)MessageChannel.SERVER, 5), (message.Text, message.Channel, (int)message.Type));

            app.Do("swipe left");
            app.WaitForScreen("\"Messages\"");
            app.Do("click Messages");
            app.WaitForScreen("messagesItem_textText \"Fire in zone 1\"");
        }

        [Fact]
        public void ThePushTokenIsStoredAndSentAtTheNextLogin()
        {
            var site = app.AddSite();
            app.Launch();
            app.WaitForView("loginButton");
            var token = Database.Instance.GetStringParameter("token", null);
            // At launch the Firebase token is stored and the site is flagged
            // NotificationCfgChanged.
            Assert.Equal(Firebase.Iid.FirebaseInstanceId.Instance.Token, token);
            Assert.True(Database.Instance.GetSite(site.Id).NotificationCfgChanged);

            app.Do("type loginSiteCode " + SiteConnection.DemoCode).Do("click loginButton");
            app.WaitForView("gridLayout");
            lock (app.Controller.State)
                Assert.Contains(token, app.Controller.State.PushTokens);
            // The login sends the token to the controller and clears the flag.
            Assert.False(Database.Instance.GetSite(site.Id).NotificationCfgChanged);
        }
    }
}
