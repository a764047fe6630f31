/*
 * Drives the app with AppDriver's text commands ("click", "type", "menu", "dialog OK", "swipe
 * left") and checks two things: what is on screen, through AndroidHost.FindView and app.Screen,
 * and what app.Controller.State holds. The private helpers build the usual routes: OpenTile logs
 * in and reaches the dashboard's second page, OpenSettingsTile goes one level further into
 * Settings, LogInAgain switches code, and Expect confirms one dialog. Every read or write of
 * app.Controller.State happens under a lock on that object, including in Event. Each test builds
 * its state step by step, so the order of the commands within a test matters.
 */
using System;
using System.Linq;
using Android.Host;
using Android.Widget;
using DraviNor.Droid;
using DraviNor.Model;
using Xunit;

namespace DraviNor.Tests
{
    /// <summary>
    /// The user, code and controller administration jobs (user management, own code, users,
    /// restart, clock, system commands, service programming, network module SMS, USSD patterns,
    /// prepaid), driven through the launcher against the controller stand-in.
    /// </summary>
    public class UsersAdminTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for every test, so each test gets its own AppDriver and
        /// Dispose closes it afterwards; no app or controller state carries over between tests.
        /// </summary>
        private readonly AppDriver app = new AppDriver();

        public void Dispose() => app.Dispose();

        /// <summary>
        /// Resolves a resource string id to the text the app shows, so assertions compare against
        /// exactly what the user would see.
        /// </summary>
        private static string T(int id) => AppDriver.Text(id);

        /// <summary>Taps the view that shows this text.</summary>
        private AppDriver Tap(string text) => app.Do("click \"" + text + "\"");

        /// <summary>Waits for the top dialog's message, checks it and taps its OK button.</summary>
        private void Expect(int message)
        {
            // Uses exact equality, so it cannot check a message built with string.Format; the
            // restart test reads such a message with WaitForDialogMessage and formats the expected
            // text itself.
            Assert.Equal(T(message), app.WaitForDialogMessage());
            app.Do("dialog OK");
        }

        /// <summary>Logs in to the demo site, goes to the dashboard's second page and taps a tile.</summary>
        private void OpenTile(string tile)
        {
            app.LogInToDemo();
            // The tiles used here are on the second dashboard page, so the swipe must come before
            // the wait; the wait stops the tap from running before the tile is drawn.
            app.Do("swipe left");
            app.WaitForScreen("\"" + tile + "\"");
            Tap(tile);
        }

        /// <summary>The text of a view of the top window (null while another window is on top).</summary>
        private static string TextOf(string idName) => (AndroidHost.FindView(idName) as TextView)?.Text;

        /// <summary>
        /// The name is the resource id of an entry on the Settings screen; the wait makes sure that
        /// entry is laid out before it is tapped.
        /// </summary>
        private void OpenSettingsTile(int name)
        {
            OpenTile("Settings");
            app.WaitForScreen("\"" + T(name) + "\"");
            Tap(T(name));
        }

        /// <summary>Logs out of the current site and in again with that code.</summary>
        private void LogInAgain(string code)
        {
            // The caller must already be logged in, because the disconnect goes through the site
            // menu; gridLayout showing again means the dashboard accepted the new code.
            app.Do("click menu_site").Do("menu site_menu_disconnect");
            app.WaitForView("loginButton");
            app.Do("type loginSiteCode " + code).Do("click loginButton");
            app.WaitForView("gridLayout");
        }

        /// <summary>
        /// Matches the controller's event names exactly, so a name that differs in wording or case
        /// is not found.
        /// </summary>
        private bool Event(string name)
        {
            lock (app.Controller.State)
            {
                return app.Controller.State.Events.Any(e => e.Name == name);
            }
        }

        [Fact]
        public void Job52_TheUsersTileOpensUserManagementWithTheManagersButtons()
        {
            // EnterCode with no argument uses the manager's code, which gives the full set of
            // buttons and the plural change-codes label.
            OpenTile("Users");
            app.EnterCode();
            app.WaitForView("users_management_new_user_button");
            Assert.NotNull(AndroidHost.FindView("users_management_users_button"));
            Assert.Equal(T(Resource.String.users_management_change_codes_btn), ((Button)AndroidHost.FindView("users_management_change_code_button")).Text);
        }

        [Fact]
        public void Job52_AnotherUserSeesChangeCodeOnlyAndACodeNumberAbove31IsRefused()
        {
            app.LogInToDemo();
            // Code 1111 belongs to another user, so this user gets the singular change-code label
            // and neither the new-user nor the users button.
            LogInAgain("1111");
            app.Do("swipe left");
            Tap("Users");
            app.EnterCode("1111");
            app.WaitForView("users_management_change_code_button");
            Assert.Equal(T(Resource.String.users_management_change_code_btn), ((Button)AndroidHost.FindView("users_management_change_code_button")).Text);
            Assert.DoesNotContain("users_management_new_user_button", app.Screen);
            Assert.DoesNotContain("users_management_users_button", app.Screen);
            app.Do("back");

            // The code number comes from the login; a controller may number a code above 31.
            SiteConnection.Instance.Access.UserNo = 32;
            // With UserNo forced to 32, the correct code 1111 still gets not_authorized and the
            // app stays on MainActivity, so code numbers above 31 are refused.
            Tap("Users");
            app.EnterCode("1111");
            Assert.Equal(T(Resource.String.not_authorized), app.WaitForDialogMessage());
            Assert.IsType<MainActivity>(app.Top);
        }

        [Fact]
        public void Job53_ChangingYourOwnCodeChangesItAtTheControllerAndTheNewCodeLogsIn()
        {
            // card_menu_settings_03 is the own-code entry; the old code 1234 is the one the demo
            // login used.
            OpenSettingsTile(Resource.String.card_menu_settings_03);
            app.WaitForView("oldCode");
            app.Do("type oldCode 1234").Do("type newCode 5678").Do("click rsc_button_set");
            app.WaitFor(() => TextOf("rsc_text") == "Code changed for Manager", "the controller's reply");
            lock (app.Controller.State)
            {
                // Slot 0 is the manager, the user named in the controller's reply.
                Assert.Equal("5678", app.Controller.State.Users[0].Code);
            }
            app.Do("click rsc_button_cancel").Do("back");
            // Seeing the Arm tile after logging in with 5678 shows the controller really accepts
            // the new code.
            LogInAgain("5678");
            app.WaitForScreen("\"Arm\"");
        }

        [Fact]
        public void Job53_InUserManagementANewCodeNeeds4CharactersAndThreeWrongOldCodesLockTheDialog()
        {
            OpenTile("Users");
            app.EnterCode();
            app.WaitForView("users_management_change_code_button");
            app.Do("click users_management_change_code_button");
            app.WaitForView("change_code_old");
            // Two wrong old codes before the change: the change starts the count again.
            app.Do("type change_code_old 1111");
            // Two wrong old codes only, leaving room before the limit; the successful change below
            // must reset the count, or the three wrong tries that follow would lock the dialog one
            // try early.
            for (int i = 0; i < 2; i++)
            {
                app.Do("click change_code_ok");
                Expect(Resource.String.ellelio_change_bad_code_signs);
            }
            // The correct old code with a 5-character new code is refused with the new-code
            // warning, not the old-code one.
            app.Do("type change_code_old 1234").Do("type change_code_new 12345").Do("click change_code_ok");
            Expect(Resource.String.ellelio_change_bad_new_code_signs);
            app.Do("type change_code_new 5678").Do("click change_code_ok");
            app.WaitFor(() => TextOf("change_code_message") == "Code changed for Manager", "the controller's reply");

            // The code is now 5678: the old one counts as wrong, also when its warning is closed
            // with Back.
            for (int i = 0; i < 3; i++)
            {
                // change_code_old still holds 1234, which is wrong now that the code is 5678;
                // closing the warning with Back must count the try just as OK does.
                app.Do("click change_code_ok");
                Assert.Equal(T(Resource.String.ellelio_change_bad_code_signs), app.WaitForDialogMessage());
                app.Do("back");
            }
            // After three wrong tries even the correct old code gets too_many, and the controller
            // keeps 5678.
            app.Do("type change_code_old 5678").Do("type change_code_new 4321").Do("click change_code_ok");
            Expect(Resource.String.ellelio_change_bad_too_many);
            lock (app.Controller.State)
            {
                Assert.Equal("5678", app.Controller.State.Users[0].Code);
            }
        }

        [Fact]
        public void Job54_AnExistingCodeFillsTheFormAndSavingChangesItAtTheController()
        {
            OpenTile("Users");
            app.EnterCode();
            app.WaitForView("users_management_users_button");
            app.Do("click users_management_users_button");
            app.WaitForScreen("\"Piotr\"");
            // Row 1 of the list is Piotr, whose stored code 2222 and zone 1 must fill the form
            // before it is edited.
            app.Do("item users_list 1");
            app.WaitFor(() => TextOf("user_code") == "2222", "Piotr's code in the form");
            Assert.True(((CheckBox)AndroidHost.FindView("user_zone1")).Checked);
            Assert.False(((CheckBox)AndroidHost.FindView("user_zone2")).Checked);
            // The name field is hidden when an existing code is edited, so only the code and its
            // zones can change.
            Assert.DoesNotContain("user_name", app.Screen);
            app.Do("type user_code 2345").Do("check user_zone2 on").Do("menu user_save");
            Assert.Equal(T(Resource.String.UserActivity_ChangeCodeOK), app.WaitForDialogMessage());
            lock (app.Controller.State)
            {
                Assert.Equal("2345", app.Controller.State.Users[2].Code);
                // Zones is a bit mask: zone 1 (1) plus the newly checked zone 2 (2) gives 3.
                // Piotr, row 1 in the list, sits in controller slot 2.
                Assert.Equal(3, app.Controller.State.Users[2].Zones);
            }
            app.Do("dialog OK");
            // Closing the success dialog returns to the user list.
            app.WaitFor(() => app.Top is UsersActivity, "the user list");
        }

        [Fact]
        public void Job54_ANewUserNeedsANameAndACodeAndIsAddedAtTheController()
        {
            OpenTile("Users");
            app.EnterCode();
            app.WaitForView("users_management_new_user_button");
            app.Do("click users_management_new_user_button");
            app.WaitForView("user_name");
            // A 3-letter name is refused as too short; the longer name passes, and the empty code
            // then fails the code-length check.
            app.Do("type user_name Ewa").Do("menu user_save");
            Expect(Resource.String.activity_tag_longer);
            app.Do("type user_name Ewelina").Do("menu user_save");
            Expect(Resource.String.activity_code_longer);

            // The stand-in refuses a code another user has.
            app.Do("type user_code 1111").Do("menu user_save");
            // After a duplicate code is refused, the form closes and the app returns to user
            // management, so the new-user form has to be opened again.
            Assert.Equal(T(Resource.String.UserActivity_NewUserCodeErr), app.WaitForDialogMessage());
            app.Do("dialog OK");
            app.WaitFor(() => app.Top is UsersManagementActivity, "user management");

            app.Do("click users_management_new_user_button");
            app.WaitForView("user_name");
            // The Neo64 has four zones: all four boxes show.
            app.Do("type user_name Ewelina").Do("type user_code 4444").Do("check user_zone1 on").Do("check user_zone4 on").Do("check user_remote on").Do("menu user_save");
            // The zone mask works as before: zone 1 (1) plus zone 4 (8) gives 9, as asserted below
            // with the remote flag.
            Assert.Equal(T(Resource.String.UserActivity_NewUserCodeOK), app.WaitForDialogMessage());
            lock (app.Controller.State)
            {
                var user = app.Controller.State.Users[4];
                Assert.Equal(("Ewelina", "4444", (byte)9, true), (user.Name, user.Code, user.Zones, user.Remote));
            }
        }

        [Fact]
        public void Job55_TheUserListShowsTheControllersCodesAndDeletesTheSelectedOnes()
        {
            OpenTile("Users");
            app.EnterCode();
            app.WaitForView("users_management_users_button");
            app.Do("click users_management_users_button");
            var screen = app.WaitForScreen("\"Cleaner\"");
            // The list holds three codes; Cleaner and Anna are checked by name, Piotr was waited
            // on earlier in Job54.
            Assert.Contains("rows=3", screen);
            Assert.Contains("\"Anna\"", screen);
            // Deleting with nothing checked only warns and sends nothing.
            app.Do("menu delete_code");
            Expect(Resource.String.no_codes_were_selected);

            // The second checkbox in the list is Piotr's row; only that row is checked before
            // deleting.
            var piotr = AndroidHost.Run(() => AndroidHost.Descendants(AndroidHost.FindView("users_list")).OfType<CheckBox>().ElementAt(1));
            AndroidHost.Click(piotr);
            app.Do("menu delete_code");
            Assert.Equal(T(Resource.String.ask_if_delete_codes), app.WaitForDialogMessage());
            app.Do("dialog OK");
            Assert.Equal(T(Resource.String.codes_deleted), app.WaitForDialogMessage());
            // Only Piotr's slot 2 is freed, and slot 1 keeps its code.
            lock (app.Controller.State)
            {
                Assert.True(app.Controller.State.Users[2].IsFree);
                Assert.False(app.Controller.State.Users[1].IsFree);
            }
        }

        [Fact]
        public void Job56_TheManagersCodeRestartsTheControllerAndTheConnectionCloses()
        {
            // A code change opened and cancelled first: the controller's reply to the restart
            // leaves the site's code as it is.
            OpenSettingsTile(Resource.String.card_menu_settings_03);
            app.WaitForView("oldCode");
            // The code-change dialog is cancelled without sending anything, so the later site-code
            // check shows that the restart reply alone leaves the code alone.
            app.Do("click rsc_button_cancel");
            // card_menu_settings_13 is the restart entry; it warns first and asks for a code after
            // OK.
            Tap(T(Resource.String.card_menu_settings_13));
            Assert.Equal(T(Resource.String.dialog_info_settings_11), app.WaitForDialogMessage());
            app.Do("dialog OK");
            app.EnterCode();
            // The controller's RESTART answer shows up in the access-failed message, formatted
            // with that word.
            Assert.Equal(string.Format(T(Resource.String.alarms_auto_access_failed_with_error), "RESTART"), app.WaitForDialogMessage());
            app.WaitFor(() => Event("Restart by Manager"), "the restart at the controller");
            // After the restart the connection drops and the dashboard grid goes away, while
            // MainActivity stays on top.
            app.WaitFor(() => !SiteConnection.Instance.Connected && app.Top is MainActivity && AndroidHost.FindView("gridLayout") == null, "the dashboard closed");
            // The stored site code is still the demo code after the restart.
            Assert.Equal(SiteConnection.DemoCode, SiteConnection.Instance.Site.Code);
        }

        [Fact]
        public void Job56_AnotherUsersCodeDoesNotRestart()
        {
            // The first dialog is the restart warning; its text was checked in the manager test.
            OpenSettingsTile(Resource.String.card_menu_settings_13);
            app.WaitForDialogMessage();
            app.Do("dialog OK");
            app.EnterCode("1111");
            // Another user's code gets dialog_info_settings_13, the connection stays open and no
            // restart event is logged.
            Expect(Resource.String.dialog_info_settings_13);
            Assert.True(SiteConnection.Instance.Connected);
            Assert.False(Event("Restart by Manager"));
        }

        [Fact]
        public void Job57_TheClockIsSetFromThePhoneAndTheControllersReplyShown()
        {
            lock (app.Controller.State)
            {
                // The controller clock is set three days behind before the screen opens, so a
                // successful set must move it by a large amount.
                app.Controller.State.ClockOffset = TimeSpan.FromDays(-3);
            }
            OpenSettingsTile(Resource.String.card_menu_settings_04);
            app.WaitForView("sd_button_set");
            app.Do("click sd_button_set");
            app.WaitFor(() => TextOf("sd_name_label")?.StartsWith("Time set: ") == true, "the controller's reply");
            lock (app.Controller.State)
            {
                // Setting the time from the phone brings the offset under two minutes, which
                // leaves room for the time the test takes.
                Assert.True(Math.Abs(app.Controller.State.ClockOffset.TotalMinutes) < 2);
                // The label shows the controller's time as yyyy-MM-dd HH:mm after "Time set: ".
                Assert.Equal("Time set: " + app.Controller.State.Now.ToString("yyyy-MM-dd HH:mm"), TextOf("sd_name_label"));
            }
        }

        [Fact]
        public void Job58_ASystemCommandFromTheListOrTypedReachesTheControllerAndItsReplyIsShown()
        {
            OpenSettingsTile(Resource.String.card_menu_settings_08);
            app.WaitForView("commandRequestSpinner");
            // An empty request is refused before anything is sent.
            app.Do("type commandRequest \"\"").Do("click submit");
            Assert.Equal(T(Resource.String.must_fill_in_field), app.WaitForDialogMessage());
            app.Do("dialog OK");

            // Spinner item 2 fills the request field with the status command; Trim allows for
            // whitespace around it.
            app.Do("select commandRequestSpinner 2");
            Assert.Equal("status", TextOf("commandRequest").Trim());
            app.Do("click submit");
            string status;
            lock (app.Controller.State)
            {
                // The expected reply is computed under the lock before waiting, and the response
                // field must then match it exactly.
                status = app.Controller.State.StatusText();
            }
            app.WaitFor(() => TextOf("commandResponse") == status, "the status reply");

            // In the typed command, output 1 is Outputs[0] at the controller, and its reply names
            // that output.
            app.Do("type commandRequest \"output 1 on\"").Do("click submit");
            app.WaitFor(() => TextOf("commandResponse") == "Hall light on", "the output reply");
            lock (app.Controller.State)
            {
                Assert.True(app.Controller.State.Outputs[0].On);
            }
        }

        [Fact]
        public void Job59_ServiceProgrammingReachesTheControllerAndClosesTheConnection()
        {
            OpenSettingsTile(Resource.String.card_menu_settings_10);
            app.WaitForView("btnServiceProgramming");
            app.Do("click btnServiceProgramming");
            Assert.Equal(T(Resource.String.service_programming_warning), app.WaitForDialogMessage());
            // The warning's confirm button is found by its text, yes_conf, not by OK.
            app.Do("dialog \"" + T(Resource.String.yes_conf) + "\"");
            app.EnterCode();
            app.WaitFor(() => Event("Service connection requested by Manager"), "the request at the controller");
            // After the request reaches the controller, the app's connection closes.
            app.WaitFor(() => !SiteConnection.Instance.Connected, "the connection closed");
        }

        [Fact]
        public void Job60_TheNetworkModuleSmsGoesToTheSmsApp()
        {
            app.LogInToDemo();
            // The network-module buttons are in the login settings, which are only reachable after
            // disconnecting.
            app.Do("click menu_site").Do("menu site_menu_disconnect");
            app.WaitForView("loginButton");
            app.Do("click menu_site").Do("menu site_menu_settings");
            app.WaitForView("login_settings_connect_netmodule");
            app.Do("click login_settings_connect_netmodule").Do("click login_settings_restart_netmodule");
            // Each button hands an smsto intent for the demo device phone to the SMS app, with the
            // site code 1234 before the command word, and the intent is written to app.Log.
            Assert.Contains("dat=smsto:" + SiteConnection.DemoDevicePhone + " extras={ sms_body=1234 deviceup }", app.Log);
            Assert.Contains("dat=smsto:" + SiteConnection.DemoDevicePhone + " extras={ sms_body=1234 restart }", app.Log);
        }

        [Fact]
        public void Job60_NoDevicePhoneGivesDeviceNotConnected()
        {
            lock (app.Controller.State)
            {
                // The controller's phone is cleared before the site is added and logged in, so the
                // site has no device phone when the network-module button is pressed.
                app.Controller.State.Phone = null;
            }
            app.AddSite();
            app.Launch();
            app.WaitForView("loginButton");
            app.Do("type loginSiteCode 1234").Do("click loginButton");
            app.WaitForView("gridLayout");
            app.Do("click menu_site").Do("menu site_menu_disconnect");
            app.WaitForView("loginButton");
            app.Do("click menu_site").Do("menu site_menu_settings");
            app.WaitForView("login_settings_connect_netmodule");
            app.Do("click login_settings_connect_netmodule");
            Expect(Resource.String.device_not_connected);
            // No SMS intent is started when the phone is missing.
            Assert.DoesNotContain("smsto:", app.Log);
        }

        [Fact]
        public void Job61_TheOperatorFillsThePatternsAndSaveKeepsThemOnTheSite()
        {
            // dialog_item_light_scenes_01 is the entry that opens the USSD pattern form.
            OpenSettingsTile(Resource.String.dialog_item_light_scenes_01);
            app.WaitForView("operator");
            // Choosing operator 4 fills in both patterns; the prepaid one is checked here and the
            // check pattern after saving.
            app.Do("select operator 4");
            Assert.Equal("*100*X#", TextOf("prepaidCode"));
            app.Do("click prepgp_button_set");
            app.WaitFor(() => AndroidHost.FindView("operator") == null, "the dialog closed");
            var site = Database.Instance.GetSiteDemo();
            // Saving stores the operator and both patterns on the demo site and closes the dialog.
            Assert.Equal((4, "*101#", "*100*X#"), ((int)site.MobileOperator, site.CheckPattern, site.PrepaidPattern));
        }

        [Fact]
        public void Job61_ATopUpPatternNeedsExactlyOneX()
        {
            OpenSettingsTile(Resource.String.dialog_item_light_scenes_01);
            app.WaitForView("operator");
            // A top-up pattern with no X is refused with prepgp_1_01.
            app.Do("type checkCode *101#").Do("type prepaidCode *111*#").Do("click prepgp_button_set");
            Expect(Resource.String.dialog_info_prepgp_1_01);
            // An upper- and a lower-case x together count as two X, which is refused with
            // prepgp_3_01; nothing is saved while the pattern is refused.
            app.Do("type prepaidCode *111*xX#").Do("click prepgp_button_set");
            Expect(Resource.String.dialog_info_prepgp_3_01);
            Assert.Null(Database.Instance.GetSiteDemo().PrepaidPattern);
            // A single lower-case x counts as the one X, and the pattern is saved as typed.
            app.Do("type prepaidCode *111*x#").Do("click prepgp_button_set");
            app.WaitFor(() => Database.Instance.GetSiteDemo().PrepaidPattern == "*111*x#", "the custom pattern saved");
        }

        [Fact]
        public void Job62_ATopUpGoesByUssdWithTheCodeAndTheOperatorsAnswerIsShown()
        {
            var site = app.AddSite();
            // The prepaid pattern is saved on the site before launch, so the Prepaid tile has a
            // pattern to send the code in.
            site.PrepaidPattern = "*100*X#";
            Database.Instance.SaveSite(site);
            app.Launch();
            app.WaitForView("loginButton");
            app.Do("type loginSiteCode 1234").Do("click loginButton");
            app.WaitForView("gridLayout");
            app.Do("swipe left");
            app.WaitForScreen("\"Prepaid\"");
            Tap("Prepaid");
            app.WaitForView("sendprepaidpattern");
            app.Do("click sendprepaidpattern");
            // Sending with an empty charge code only warns.
            Expect(Resource.String.charge_code_empty);
            app.Do("type prepaidCode 12345678").Do("click sendprepaidpattern");
            // The operator's USSD answer is shown as received, and the controller's balance is
            // updated to match.
            app.WaitFor(() => TextOf("prepaidMessage") == "Top-up accepted. Balance: 37.34 PLN", "the operator's answer");
            lock (app.Controller.State)
            {
                Assert.Equal(37.34m, app.Controller.State.Balance);
            }
        }
    }
}
