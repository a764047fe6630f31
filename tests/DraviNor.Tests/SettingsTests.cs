/*
 * Drives the settings flows from end to end. Each test seeds sites or parameters in
 * Database.Instance, launches the app through AppDriver and sends it scripted commands such as
 * click, type, check, menu, dialog and back. It then asserts on the screen dump, the log, dialog
 * messages, stored parameters and the backup file. LogIn, OpenSettingsHub, OpenLoginSettings and
 * TapTile are the shared navigation steps: OpenSettingsHub launches the app itself through LogIn,
 * while OpenLoginSettings expects the app to be launched already and showing the Login view. Every
 * test uses the same fixed backup path, so each one relies on the constructor deleting that file
 * rather than on any test order.
 */
using System;
using System.IO;
using System.Linq;
using Android.Host;
using Android.Widget;
using DraviNor.Droid;
using DraviNor.Droid.Widgets;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Xunit;

namespace DraviNor.Tests
{
    /// <summary>
    /// The settings jobs (settings hubs, general and sound settings, export and import of the
    /// settings, a settings file from another app, reset, help), driven through the launcher
    /// against the controller stand-in.
    /// </summary>
    public class SettingsTests : IDisposable
    {
        /// <summary>
        /// Key for export and import, 18 characters long, so it passes the 16-character minimum.
        /// Its first 15 characters, "0123456789abcde", trip the too-short checks, and appending "x"
        /// gives a repeat that does not match or a password that is wrong.
        /// </summary>
        private const string Password = "0123456789abcdefgh";

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// driver, and Dispose releases it afterwards.
        /// </summary>
        private readonly AppDriver app = new AppDriver();

        /// <summary>
        /// Export writes this path and the import list shows it. Tests compare it byte for byte and
        /// read it back through Common.GetSettingsFromStream.
        /// </summary>
        private static string Backup => Path.Combine(Common.GetBackupDirectory(), "dravinor_settings.neo");

        public SettingsTests()
        {
            // File.Delete does not throw when the file is absent, so a clean directory needs no
            // check before it.
            File.Delete(Backup);
            // The second settings file in the backup directory is removed too, so no earlier test
            // leaves it behind.
            File.Delete(Path.Combine(Common.GetBackupDirectory(), "dravinor_settings_load.neo"));
        }

        public void Dispose() => app.Dispose();

        /// <summary>Saves a site with its code remembered and starts the app, which logs in to it.</summary>
        private void LogIn()
        {
            // The second argument keeps the site's code, so Launch moves past the Login view
            // without anyone typing it.
            app.AddSite(SiteConnection.DemoCode, true);
            app.Launch();
            app.WaitForView("gridLayout");
            // Waiting for the "Arm" tile as well as the grid means the dashboard's tiles are
            // loaded, not just its empty layout.
            app.WaitForScreen("\"Arm\"");
        }

        /// <summary>Logs in and opens the settings hub from the site menu.</summary>
        private void OpenSettingsHub()
        {
            LogIn();
            // Do returns the driver, so commands chain, and the menu item is picked only after the
            // site menu is open.
            app.Do("click menu_site").Do("menu site_menu_settings");
            // TapTile searches for tiles under "content", so waiting for that view as well as the
            // activity keeps the first tap from finding nothing.
            app.WaitFor(() => app.Top is SettingsActivity && AndroidHost.FindView("content") != null, "the settings hub");
        }

        /// <summary>Opens the login settings from the Login view's site menu.</summary>
        private void OpenLoginSettings()
        {
            // Precondition: the app is already launched and on the Login view. That view's own
            // site menu leads to the login settings, which are recognised by their export button.
            app.WaitForView("loginButton");
            app.Do("click menu_site").Do("menu site_menu_settings");
            app.WaitForView("login_settings_export");
        }

        /// <summary>Taps the settings hub tile that shows that name.</summary>
        private void TapTile(int nameId)
        {
            // Takes the first ConfigurableWidget under "content" that has a TextView whose text
            // equals the localised name, and clicks its first child. If no tile matches, First
            // throws and the test fails.
            var button = AndroidHost.Run(() => AndroidHost.Descendants(AndroidHost.FindView("content")).OfType<ConfigurableWidget>()
                .First(w => AndroidHost.Descendants(w).OfType<TextView>().Any(t => t.Text == AppDriver.Text(nameId))).GetChildAt(0));
            AndroidHost.Click(button);
            // Crashes are checked after every tap, so a failure is reported at the tile that
            // caused it rather than later.
            Assert.Empty(AndroidHost.Crashes);
        }

        [Fact]
        public void TheSettingsHubTilesOpenWhatTheyName()
        {
            OpenSettingsHub();
            // Three local predicate factories: a view with that id exists, the last dialog's
            // message equals the string, or the top activity is of type T.
            Func<bool> Shows(string idName) => () => AndroidHost.FindView(idName) != null;
            Func<bool> Says(int messageId) => () => (AndroidHost.Dialogs.LastOrDefault()?.FindViewById(Android.Resource.Id.Message) as TextView)?.Text == AppDriver.Text(messageId);
            Func<bool> Opens<T>() => () => app.Top is T;
            // Each tile is paired with the sign that it opened: a view inside the hub, a dialog
            // message, a new activity, or a logged VIEW intent for the manual.
            var tiles = new (int Name, Func<bool> Opened)[]
            {
                (Resource.String.dialog_item_light_scenes_01, Shows("prepaidCode")),
                (Resource.String.card_menu_settings_03, Shows("newCode")),
                (Resource.String.card_menu_settings_06, Opens<LogsActivity>()),
                (Resource.String.card_menu_settings_13, Says(Resource.String.dialog_info_settings_11)),
                (Resource.String.card_menu_settings_03_04, Says(Resource.String.dialog_info_change_menu_3)),
                (Resource.String.card_menu_settings_04, Shows("sd_button_set")),
                (Resource.String.card_menu_settings_07, Opens<DeviceInformationActivity>()),
                (Resource.String.card_menu_settings_08, Opens<SystemCommandsActivity>()),
                (Resource.String.card_menu_settings_05, Opens<SoundSettingsActivity>()),
                (Resource.String.card_menu_settings_10, Opens<GeneralSettingsActivity>()),
                (Resource.String.card_menu_settings_09, () => app.Log.Contains("[intent] Intent { act=android.intent.action.VIEW dat=https://docs.vendor.example/files/app-manual")),
                // The licence QR is only for Bridge connections; this one is direct.
                (Resource.String.card_menu_settings_11, Says(Resource.String.dialog_info_license_export_04)),
            };
            foreach (var tile in tiles)
            {
                TapTile(tile.Name);
                app.WaitFor(tile.Opened, "the tile " + AppDriver.Text(tile.Name) + " to open");
                // Dialogs and other activities are closed with back. Tiles that only log an
                // intent, or show a view while the hub stays on top with no dialog, need no back.
                if (AndroidHost.Dialogs.Count > 0 || !(app.Top is SettingsActivity))
                {
                    app.Do("back");
                }
                // The next tap waits for the hub with no dialog left, so TapTile never searches a
                // screen that is covered or still changing.
                app.WaitFor(() => app.Top is SettingsActivity && AndroidHost.Dialogs.Count == 0, "the hub again");
            }

            // The second page holds the roller-shutter presets.
            app.Do("swipe left");
            TapTile(Resource.String.card_menu_settings_05_02);
            app.WaitFor(() => app.Top is RollerShuttersPresetsActivity, "the presets");
        }

        [Fact]
        public void TheLoginSettingsButtonsOpenWhatTheyName()
        {
            // The site gets the demo device phone, so the restart and connect buttons have a
            // number to text. The SMS intent asserted below contains that number.
            var site = app.AddSite();
            site.DevicePhone = SiteConnection.DemoDevicePhone;
            Database.Instance.SaveSite(site);
            app.Launch();
            OpenLoginSettings();

            app.Do("click login_settings_export");
            app.WaitForView("export_backup");
            app.Do("back");
            app.Do("click login_settings_import");
            app.WaitFor(() => app.Top is SelectImportFileActivity, "the import file list");
            app.Do("back");
            // Back from the import list must return to the login settings before the scan button
            // is pressed.
            app.WaitForView("login_settings_scan_license");
            app.Do("click login_settings_scan_license");
            // The scanner is confirmed only through the camera line in the log.
            app.WaitFor(() => app.Log.Contains("[scanner] camera open"), "the scanner");
            app.Do("scan nothing");
            app.Do("click login_settings_restart_netmodule");
            // Restart sends an SMS to the site's device phone with the body "restart". The connect
            // button is checked only by the end of its body, "deviceup".
            Assert.Contains("[intent] Intent { act=android.intent.action.SENDTO dat=smsto:" + SiteConnection.DemoDevicePhone + " extras={ sms_body= restart } }", app.Log);
            app.Do("click login_settings_connect_netmodule");
            Assert.Contains("sms_body= deviceup }", app.Log);

            // Save with no change of orientation goes back to the Login view.
            app.Do("menu login_settings_save_button");
            app.WaitForView("loginButton");
        }

        [Fact]
        public void GeneralSettingsAreKeptBySaveAndTakeEffect()
        {
            OpenSettingsHub();
            TapTile(Resource.String.card_menu_settings_10);
            app.WaitForView("etPassword");
            // The odd-named options are set here and checked after Save through the parameters
            // below and the screen dump.
            app.Do("check cbAlarms off").Do("click rbg").Do("click rbWidgetM3").Do("click rbFullPasswordMode");

            // The password must have exactly 4 characters.
            app.Do("type etPassword 123").Do("menu miSave");
            // "123" has 3 characters, so Save stops with this warning. Answering yes leaves the
            // form open for the corrected password typed next.
            Assert.Equal(AppDriver.Text(Resource.String.panel_incorrect_password_warning), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.yes_conf));
            app.Do("type etPassword 4321").Do("click rbGridSize2").Do("type etExtraMargin 20").Do("menu miSave");
            // Only a valid Save returns to the hub, so reaching it shows that the second attempt
            // passed.
            app.WaitFor(() => app.Top is SettingsActivity, "the hub after Save");
            // Each lookup passes a default that differs from the expected value, so a missing key
            // fails. For example, voice.control defaults to 1 but must read 0.
            Assert.Equal(0, Database.Instance.GetIntParameter("voice.control", 1));
            Assert.Equal(2, Database.Instance.GetIntParameter("desktop.widget.mode", 0));
            Assert.Equal(20, Database.Instance.GetIntParameter("app.extra.margin", 50));

            // Shown again as saved.
            TapTile(Resource.String.card_menu_settings_10);
            app.WaitForView("etPassword");
            // In the screen dump "[ ]" marks an unchecked box and "[x]" a checked one.
            var screen = app.Screen;
            Assert.Contains("CheckBox cbAlarms \"" + AppDriver.Text(Resource.String.label_color_alarms) + "\" [ ]", screen);
            Assert.Contains("RadioButton rbFullPasswordMode \"" + AppDriver.Text(Resource.String.label_password_full) + "\" [x]", screen);
            Assert.Contains("EditText etPassword \"4321\"", screen);
            Assert.Contains("RadioButton rbGridSize2 \"" + AppDriver.Text(Resource.String.label_grid_medium) + "\" [x]", screen);
            // The first back leaves General settings for the hub and the second leaves the hub for
            // the dashboard.
            app.Do("back").Do("back");

            // The larger grid puts the whole dashboard on the first page.
            app.WaitForScreen("\"Exit\"");
            // Exit and Arm appearing on the same screen is the sign of the larger grid.
            Assert.Contains("\"Arm\"", app.Screen);

            // An alarm no longer colours the bar.
            lock (app.Controller.State)
            {
                app.Controller.State.Zones[0].Alarm = true;
            }
            // The messages icon appearing proves the alarm reached the app before the bar colour
            // is checked.
            app.WaitFor(() => AndroidHost.OptionsMenu.FindItem(Resource.Id.menu_messages)?.IsVisible == true, "the alarm icon");
            // The first line of the screen dump carries the bar colour. It stays #FF212121 rather
            // than the #FFFF0000 an alarm gives in the sound test.
            Assert.Contains("bar=#FF212121", app.Screen.Split('\n')[0]);

            // The full password mode asks for the password at the next start.
            AndroidHost.Reset();
            // Resetting the host and launching again acts as a fresh start. The password button
            // appearing proves that the full mode was stored.
            app.Launch();
            app.WaitForView("passwordButton");
        }

        [Fact]
        public void SoundSettingsAreKeptAndChangeWhatTheAppBeepsAndSpeaks()
        {
            OpenSettingsHub();
            TapTile(Resource.String.card_menu_settings_05);
            app.WaitForView("settings_alarm_beep");
            // Speaking notifications starts out checked before any change.
            Assert.Contains("CheckBox settings_speak_notifications \"" + AppDriver.Text(Resource.String.label_speak_notifications) + "\" [x]", app.Screen);
            app.Do("check settings_alarm_beep off").Do("check settings_speak_notifications off").Do("check settings_failure_beep on");
            // Unlike General settings, these checkboxes are stored at once with no Save. Each
            // default passed is the opposite of the expected value.
            Assert.False(Database.Instance.GetBoolParameter("alarm.beep", true));
            Assert.False(Database.Instance.GetBoolParameter("notification.speek", true));
            Assert.True(Database.Instance.GetBoolParameter("failure.beep", false));
            app.Do("back").Do("back");

            // Silent: the panic alarm gives no tone and its message is not spoken.
            app.WaitForView("gridLayout");
            // The Panic tile sits on the second dashboard page.
            app.Do("swipe left");
            app.WaitForScreen("\"Panic\"");
            // The log length is marked, so the checks below look only at lines written after this
            // click.
            int mark = app.Log.Length;
            app.Do("click Panic");
            // Waiting for both the toast and the red bar shows the alarm was fully handled before
            // the absence of tone and speech is asserted.
            app.WaitFor(() => app.Log.Substring(mark).Contains("[toast] Panic alarm") && app.Screen.Contains("bar=#FFFF0000"), "the alarm");
            Assert.DoesNotContain("[tone]", app.Log.Substring(mark));
            Assert.DoesNotContain("[speech]", app.Log.Substring(mark));
            lock (app.Controller.State)
            {
                // All alarms are cleared, so the second Panic click starts from a quiet state.
                app.Controller.State.Zones.ForEach(z => z.Alarm = false);
            }

            // Turned on again: the alarm beeps and its message is spoken.
            app.Do("click menu_site").Do("menu site_menu_settings");
            app.WaitFor(() => app.Top is SettingsActivity, "the settings hub");
            TapTile(Resource.String.card_menu_settings_05);
            app.WaitForView("settings_alarm_beep");
            app.Do("check settings_alarm_beep on").Do("check settings_speak_notifications on");
            app.Do("back").Do("back");
            app.WaitForScreen("\"Panic\"");
            // A new mark, so the earlier silent alarm cannot satisfy the checks below.
            mark = app.Log.Length;
            app.Do("click Panic");
            app.WaitFor(() => app.Log.Substring(mark).Contains("[tone]"), "the alarm tone");
            app.WaitFor(() => app.Log.Substring(mark).Contains("[speech] Panic alarm"), "the spoken message");
        }

        [Fact]
        public void ExportAsksTheAppPasswordChecksTheKeyWritesTheFileAndHandsItToEmail()
        {
            app.AddSite();
            // Password mode 1 with the code 4321 makes export ask for the app password, which
            // EnterCode supplies.
            Database.Instance.SaveIntParameter("app.password.mode", 1);
            Database.Instance.SaveStringParameter("app.password", "4321");
            app.Launch();
            OpenLoginSettings();
            app.Do("click login_settings_export");
            app.EnterCode("4321");
            app.WaitForView("export_backup");

            // "0123456789abcde" has 15 characters, one below the minimum, so no file is written.
            app.Do("check export_encrypt on").Do("type export_enc_key 0123456789abcde").Do("click export_backup");
            Assert.Equal(AppDriver.Text(Resource.String.min_length_16), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.ok));
            // The repeat differs from the key only by the trailing "x".
            app.Do("type export_enc_key " + Password).Do("type export_enc_key_repeat " + Password + "x").Do("click export_backup");
            Assert.Equal(AppDriver.Text(Resource.String.enc_password_not_match_detail), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.ok));
            // Neither failed attempt left a file behind.
            Assert.False(File.Exists(Backup));

            // With email checked, a successful export also sends a SEND intent whose stream is a
            // file-provider URI ending in the backup path.
            app.Do("type export_enc_key_repeat " + Password).Do("check export_email on").Do("click export_backup");
            Assert.Equal(AppDriver.Text(Resource.String.export_settings_success), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.ok));
            Assert.Contains("[intent] Intent { act=android.intent.action.SEND", app.Log);
            Assert.Contains("android.intent.extra.STREAM=content://pl.com.ellelio.dravinor.fileprovider/root" + Backup + " }", app.Log);

            // The file holds the site encrypted with the password, without its code.
            var settings = Common.GetSettingsFromStream(File.OpenRead(Backup));
            // The file stores a BCrypt hash of the key, so it is checked with Verify rather than
            // compared directly.
            Assert.True(BCrypt.Net.BCrypt.Verify(Password, settings.Key));
            var site = Assert.Single(settings.Sites);
            // The stored name differs from the plain name, which shows the site data is encrypted.
            Assert.NotEqual("Test site", site.Name);
            Assert.Null(site.Code);
        }

        [Fact]
        public void ImportChecksThePasswordAndRestoresTheExportedSitesAndTiles()
        {
            LogIn();
            // After LogIn exactly one site exists; Single would throw otherwise.
            var exported = Database.Instance.GetSites().Single();
            exported.Name = "Home";
            Database.Instance.SaveSite(exported);
            // Builds a sorted list of "type:name" entries across all pages, so the comparison
            // after import ignores page and tile order.
            string Tiles(int siteId) => string.Join(",", Database.Instance.GetSitePageItems(siteId)
                .SelectMany(p => Database.Instance.GetMenuItems(siteId, p.Place, p.No)).Select(i => i.Type + ":" + i.Name).OrderBy(t => t));
            var tiles = Tiles(exported.Id);
            // The CO2 and VOC tiles list sensor 0: the file carries their sets.
            MenuItem Item(int siteId, byte type) => Database.Instance.GetSitePageItems(siteId)
                .SelectMany(p => Database.Instance.GetMenuItems(siteId, p.Place, p.No)).Single(i => i.Type == type);
            // Types 48 and 50 are the two tiles that get sensor sets below.
            var co2 = Item(exported.Id, 48);
            var voc = Item(exported.Id, 50);
            // Each set has Sensor0 on and is linked to its item, so the import must carry both the
            // sets and the links.
            co2.Co2SensorSetId = Database.Instance.SaveSensorSet(new SensorSet { Site = exported.Id, Sensor0 = true });
            voc.HvocSensorSetId = Database.Instance.SaveSensorSet(new SensorSet { Site = exported.Id, Sensor0 = true });
            Database.Instance.SaveMenuItem(co2);
            Database.Instance.SaveMenuItem(voc);
            // Disconnecting returns to the Login view, where OpenLoginSettings expects to start.
            app.Do("click menu_site").Do("menu site_menu_disconnect");
            OpenLoginSettings();
            app.Do("click login_settings_export");
            app.WaitForView("export_backup");
            app.Do("check export_encrypt on").Do("type export_enc_key " + Password).Do("type export_enc_key_repeat " + Password).Do("click export_backup");
            Assert.Equal(AppDriver.Text(Resource.String.export_settings_success), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.ok));

            // The app is reset; a new site (the same controller) leads to the Login view.
            AndroidHost.Reset();
            Common.ResetDatabase();
            app.AddSite();
            app.Launch();
            OpenLoginSettings();
            app.Do("click login_settings_import");
            app.WaitForScreen("TextView name \"" + Backup + "\"");
            app.Do("item selectimportFilesList 0");
            app.WaitForView("importsettingsinfoimport");
            // The info screen reports the file's site count, which is 1 here.
            Assert.Contains(string.Format(AppDriver.Text(Resource.String.import_settings_info_sites_count), 1), app.Screen);

            // A 15-character password is rejected as too short before any attempt to decrypt.
            app.Do("type importsettingsinfopassword 0123456789abcde").Do("click importsettingsinfoimport");
            Assert.Equal(AppDriver.Text(Resource.String.import_settings_error_pass_short), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.common_dialog_ok));
            app.Do("type importsettingsinfopassword " + Password + "x").Do("click importsettingsinfoimport");
            Assert.Equal(AppDriver.Text(Resource.String.import_settings_error_pass_wrong), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.common_dialog_ok));
            // A wrong password leaves the database untouched, so the fresh site keeps its name.
            Assert.Equal("Test site", Database.Instance.GetSites().Single().Name);

            app.Do("type importsettingsinfopassword " + Password).Do("click importsettingsinfoimport");
            Assert.Equal(AppDriver.Text(Resource.String.import_settings_error_import_success), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.common_dialog_ok));
            app.WaitFor(() => app.Top is LoginSettingsActivity, "the import screen to close");
            var site = Database.Instance.GetSites().Single();
            Assert.Equal(exported.Name, site.Name);
            Assert.Equal(exported.Port, site.Port);
            // The same sorted tile list proves every tile came back, whatever ids the import
            // assigned.
            Assert.Equal(tiles, Tiles(site.Id));
            Assert.True(Database.Instance.GetSensorSet(Item(site.Id, 48).Co2SensorSetId).Sensor0);
            Assert.True(Database.Instance.GetSensorSet(Item(site.Id, 50).HvocSensorSetId).Sensor0);
            app.Do("back");
            // Back from the login settings shows the imported name on the Login view.
            app.WaitForScreen("TextView loginSiteName \"" + exported.Name + "\"");
        }

        [Fact]
        public void ASettingsFileOpenedInAnotherAppBecomesTheBackupToImport()
        {
            app.AddSite();
            var shared = Path.Combine(TestHome.Home, "shared.neo");
            // Writes the current database settings to a file outside the backup directory, as if
            // another app had received it.
            Common.SaveSettingsToStream(Common.GetSettingsFromDatabase(null), File.Create(shared));
            var view = "start -a android.intent.action.VIEW -d file://" + shared;
            app.Launch();
            app.WaitForView("loginButton");

            // Without a type no filter of the app takes it: it goes to other apps.
            app.Do(view);
            Assert.Contains("[intent] Intent { act=android.intent.action.VIEW dat=file://" + shared + " }", app.Log);
            // The app stays on MainActivity.
            Assert.IsType<MainActivity>(app.Top);

            // With the octet-stream type the app's own screen takes the file.
            app.Do(view + " -t application/octet-stream");
            Assert.IsType<LoadSettingsActivity>(app.Top);
            Assert.Equal(AppDriver.Text(Resource.String.settings_impuse_success), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.btn_ok));
            app.WaitFor(() => app.Top is MainActivity, "the file's screen to close");
            // The backup is an exact byte copy of the shared file.
            Assert.Equal(File.ReadAllBytes(shared), File.ReadAllBytes(Backup));

            // A second file asks before it replaces the backup, with the dates and site counts of both.
            var created = Common.GetSettingsFromStream(File.OpenRead(shared)).CreateTime.ToString("yyyy-MM-dd HH:mm:ss");
            app.Do(view + " -t application/octet-stream");
            Assert.Equal(string.Format(AppDriver.Text(Resource.String.settings_impuse_replace_backup_question), created, 1, created, 1), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.btn_yes));
            Assert.Equal(AppDriver.Text(Resource.String.settings_impuse_success), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.btn_ok));

            // A file that is no settings file fails and leaves the backup.
            File.WriteAllText(shared, "not settings");
            app.Do(view + " -t application/octet-stream");
            Assert.Equal(AppDriver.Text(Resource.String.settings_impuse_fail), app.WaitForDialogMessage());
            // The failed file did not overwrite the backup. Trim ignores any surrounding
            // whitespace.
            Assert.NotEqual("not settings", File.ReadAllText(Backup).Trim());
        }

        [Fact]
        public void TheReceivedBackupIsImportedWithoutAPassword()
        {
            var site = app.AddSite();
            // The file is written before the rename, so it holds "Test site" while the database
            // holds "Renamed".
            Common.SaveSettingsToStream(Common.GetSettingsFromDatabase(null), File.Create(Path.Combine(TestHome.Home, "shared.neo")));
            site.Name = "Renamed";
            Database.Instance.SaveSite(site);
            app.Launch();
            app.WaitForView("loginButton");
            app.Do("start -a android.intent.action.VIEW -d file://" + Path.Combine(TestHome.Home, "shared.neo") + " -t application/octet-stream");
            // This dismisses the success message of receiving the file.
            app.Do("dialog " + AppDriver.Text(Resource.String.btn_ok));
            OpenLoginSettings();
            app.Do("click login_settings_import").Do("item selectimportFilesList 0");
            app.WaitForView("importsettingsinfoimport");
            // The password field is disabled for this file, and import goes ahead with no
            // password.
            Assert.False(AndroidHost.FindView("importsettingsinfopassword").Enabled);
            app.Do("click importsettingsinfoimport");
            Assert.Equal(AppDriver.Text(Resource.String.import_settings_error_import_success), app.WaitForDialogMessage());
            // The name is back to "Test site", which shows the import replaced the renamed site.
            Assert.Equal("Test site", Database.Instance.GetSites().Single().Name);
        }

        [Fact]
        public void ImportRefusesAnUnreadableOrVanishedFile()
        {
            // A backup that cannot be read as settings is listed but fails when opened.
            File.WriteAllText(Backup, "not settings");
            app.AddSite();
            app.Launch();
            OpenLoginSettings();
            app.Do("click login_settings_import").Do("item selectimportFilesList 0");
            Assert.Equal(AppDriver.Text(Resource.String.import_settings_error_import_database), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.common_dialog_ok));
            // The file is deleted while the list still shows it, so tapping it again reports that
            // the file is missing.
            File.Delete(Backup);
            app.Do("item selectimportFilesList 0");
            Assert.Equal(AppDriver.Text(Resource.String.import_settings_error_file_not_exist), app.WaitForDialogMessage());
        }

        [Fact]
        public void LeavingGeneralSettingsWithoutAPasswordTurnsThePasswordModeOff()
        {
            OpenSettingsHub();
            TapTile(Resource.String.card_menu_settings_10);
            app.WaitForView("etPassword");
            // Choosing the mode stores it at once, before any Save.
            app.Do("click rbBasicPasswordMode");
            Assert.Equal(1, Database.Instance.GetIntParameter("app.password.mode", 0));
            app.Do("back");
            app.WaitFor(() => app.Top is SettingsActivity, "the hub");
            // Leaving without a saved password sets the mode back to 0. The default of 1 keeps a
            // missing key from passing.
            Assert.Equal(0, Database.Instance.GetIntParameter("app.password.mode", 1));

            // Nor with a password typed but not saved.
            TapTile(Resource.String.card_menu_settings_10);
            app.WaitForView("etPassword");
            // Two characters are typed but never saved, so back still turns the mode off.
            app.Do("click rbBasicPasswordMode").Do("type etPassword 12").Do("back");
            app.WaitFor(() => app.Top is SettingsActivity, "the hub");
            Assert.Equal(0, Database.Instance.GetIntParameter("app.password.mode", 1));
        }

        [Fact]
        public void ResetFromThePasswordViewClearsEverythingAndTurnsThePasswordOff()
        {
            app.AddSite();
            // Mode 2 makes the app ask for the password at start, which opens the password view.
            Database.Instance.SaveIntParameter("app.password.mode", 2);
            Database.Instance.SaveStringParameter("app.password", "4321");
            app.Launch();
            app.WaitForView("passwordButton");
            app.Do("click menu_site").Do("menu site_menu_reset_database");
            Assert.Equal(AppDriver.Text(Resource.String.message_reset), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.button_ok));
            Assert.Equal(AppDriver.Text(Resource.String.message_reset_restart), app.WaitForDialogMessage());
            // These checks run before the restart dialog is confirmed, so the reset has already
            // happened when the message appears.
            Assert.Empty(Database.Instance.GetSites());
            Assert.Equal(0, Database.Instance.GetIntParameter("app.password.mode", 2));
            Assert.Equal("", Database.Instance.GetStringParameter("app.password", "x"));
            app.Do("dialog " + AppDriver.Text(Resource.String.button_ok));
            // The app counts as closed once no MainActivity remains.
            app.WaitFor(() => !AndroidHost.Activities.OfType<MainActivity>().Any(), "the app to close");
        }

        [Fact]
        public void HelpHandsTheManualToAViewerOrSaysThereIsNone()
        {
            // With no site saved, the app starts on the view with the demo button.
            app.Launch();
            app.WaitForView("startDemo");
            app.Do("click menu_site").Do("menu site_menu_help");
            // The pattern accepts either the plain manual file name or the one with "_en".
            Assert.Matches(@"\[intent\] Intent \{ act=android.intent.action.VIEW dat=https://manuals.example/files/app(_en)?.pdf \}", app.Log);

            // Without a handler for VIEW the help action has nowhere to go and must show its
            // error. The finally block restores the handler, because ExternalActions is shared by
            // every test.
            AndroidHost.ExternalActions.Remove(Android.Content.Intent.ActionView);
            try
            {
                app.Do("click menu_site").Do("menu site_menu_help");
                Assert.Equal(AppDriver.Text(Resource.String.message_about_help_error), app.WaitForDialogMessage());
            }
            finally
            {
                AndroidHost.ExternalActions.Add(Android.Content.Intent.ActionView);
            }
        }
    }
}
