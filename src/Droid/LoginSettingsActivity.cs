/*
 * Settings screen that stores the screen orientation choices, exports settings to a file, opens
 * the import screen, scans a license code and sends restart or activation SMS to the device.
 * Export and import are gated by the app password through CodeDialog when the stored password mode
 * asks for it. The orientation values read in OnCreate are compared with the ones saved from the
 * menu. A change sets needKill, asks for a restart, closes the task with FinishAffinity and then
 * ends the process in OnDestroy.
 */
using Android.App;
using Android.Content;
using DraviNor.Model;
using System;
using System.Globalization;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using ZXing;
using ZXing.Mobile;
using Android.Media;
using DraviNor.Droid.Views;
using File = System.IO.File;
using Newtonsoft.Json;
using DraviNor.Model.Beans;
using static Android.Telephony.CarrierConfigManager;
using Android.Views;

namespace DraviNor.Droid
{
    [Activity(Label = "@string/login_settings_activity_title", ScreenOrientation = ScreenOrientation.Behind, Theme = "@android:style/Theme.Material")]
    public class LoginSettingsActivity : NeoActivity
    {
        /// <summary>
        /// oh and or keep the orientation flags as stored when the screen opened; saving compares
        /// against them to detect a change.
        /// </summary>
        private bool oh;
        private bool or;

        /// <summary>
        /// Set only when saving changed an orientation flag; OnDestroy then ends the whole process.
        /// </summary>
        private bool needKill;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            SetContentView(Resource.Layout.login_settings);
            // Both checkboxes start from the stored parameters, false when none are stored.
            oh = Database.Instance.GetBoolParameter("orientation.horizontally", false);
            var orHorizontal = FindViewById<CheckBox>(Resource.Id.login_orientation_horizontal);
            orHorizontal.Checked = oh;
            or = Database.Instance.GetBoolParameter("orientation.reverse", false);
            var orReverse = FindViewById<CheckBox>(Resource.Id.login_orientation_reverse);
            orReverse.Checked = or;
            var exportSettings = FindViewById<Button>(Resource.Id.login_settings_export);
            exportSettings.Click += (a, c) => {
                // Password modes 1 and 2 require the app password first; any other value exports
                // directly. The values passed to OnSuccess are ignored, only success matters.
                var pm = Database.Instance.GetIntParameter("app.password.mode", 0);
                if (pm == 1 || pm == 2)
                {
                    var codeDialog = new CodeDialog(this);
                    codeDialog.AppPasswordMode = true;
                    codeDialog.OnSuccess = (byte codeNo, bool zone1, bool zone2, bool zone3, bool zone4, string code) => {
                        ExportSettings();
                    };
                    codeDialog.Show();
                }
                else
                {
                    ExportSettings();
                }
            };
            var importSettings = FindViewById<Button>(Resource.Id.login_settings_import);
            importSettings.Click += (a, c) => {
                // Same gate as export; the import itself is done in SelectImportFileActivity.
                var pm = Database.Instance.GetIntParameter("app.password.mode", 0);
                if (pm == 1 || pm == 2)
                {
                    var codeDialog = new CodeDialog(this);
                    codeDialog.AppPasswordMode = true;
                    codeDialog.OnSuccess = (byte codeNo, bool zone1, bool zone2, bool zone3, bool zone4, string code) => {
                        var browseFileIntent = new Intent(this, typeof(SelectImportFileActivity));
                        this.StartActivity(browseFileIntent);
                    };
                    codeDialog.Show();
                }
                else
                {
                    var browseFileIntent = new Intent(this, typeof(SelectImportFileActivity));
                    this.StartActivity(browseFileIntent);
                }
            };
            var scanLicense = FindViewById<Button>(Resource.Id.login_settings_scan_license);
            scanLicense.Click += (a, c) => { ScanLicense(); };

            var restartModule = FindViewById<Button>(Resource.Id.login_settings_restart_netmodule);
            restartModule.Click += (a, c) => { ModuleRestart(); };

            var activateModule = FindViewById<Button>(Resource.Id.login_settings_connect_netmodule);
            activateModule.Click += (a, c) => { ModuleActivation(); };

        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            if (needKill)
            {
                // Runs once the activity is destroyed after FinishAffinity, so the process ends
                // and the app must be started anew.
                Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Adds the save action handled in OnOptionsItemSelected.
            MenuInflater.Inflate(Resource.Menu.login_settings_save, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
                // Both flags are saved every time, even when unchanged; only a change leads to the
                // restart path.
                case Resource.Id.login_settings_save_button:
                    var ch = FindViewById<CheckBox>(Resource.Id.login_orientation_horizontal);
                    var hzntl = ch.Checked;
                    Database.Instance.SaveBoolParameter("orientation.horizontally", hzntl);

                    var cr = FindViewById<CheckBox>(Resource.Id.login_orientation_reverse);
                    var reverse = cr.Checked;
                    Database.Instance.SaveBoolParameter("orientation.reverse", reverse);

                    // Example: oh was false and the box is now checked, so hzntl true differs from
                    // oh, needKill is set and the user must confirm the restart; with no change
                    // the screen just closes.
                    if (hzntl != oh || reverse != or)
                    {
                        needKill = true;
                        // The dialog has only OK, which closes every activity of the task; this
                        // activity's OnDestroy then ends the process because needKill is already
                        // set.
                        new AlertDialog.Builder(this)
                            .SetPositiveButton(GetString(Resource.String.ok), (sender, args) =>
                            {
                                // Close all
                                FinishAffinity();
                            })
                            .SetMessage(String.Format(GetString(Resource.String.app_need_restart), new Java.Lang.Object[] { }))
                            .SetTitle(GetString(Resource.String.app_title))
                            .Show();
                    } else Finish();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Builds and shows the export dialog; its buttons do the work, so the method returns right
        /// after Show.
        /// </summary>
        private void ExportSettings()
        {
            var exportSettingsDialog = new Dialog(this);
            exportSettingsDialog.SetTitle(GetString(Resource.String.export_settings_title));
            exportSettingsDialog.SetContentView(Resource.Layout.login_settings_export);
            var exportPassword = exportSettingsDialog.FindViewById<EditText>(Resource.Id.export_enc_key);
            // Key fields stay disabled until encryption is ticked; unticking clears them, so
            // ticking again starts with empty fields.
            exportPassword.Enabled = false;
            var exportRePassword = exportSettingsDialog.FindViewById<EditText>(Resource.Id.export_enc_key_repeat);
            exportRePassword.Enabled = false;
            var exportEmail = exportSettingsDialog.FindViewById<CheckBox>(Resource.Id.export_email);
            var exportEncrypt = exportSettingsDialog.FindViewById<CheckBox>(Resource.Id.export_encrypt);
            exportEncrypt.Click += (s, e) => {
                if (exportEncrypt.Checked)
                {
                    exportPassword.Enabled = true;
                    exportRePassword.Enabled = true;
                }
                else
                {
                    exportPassword.Text = "";
                    exportPassword.Enabled = false;
                    exportRePassword.Text = "";
                    exportRePassword.Enabled = false;
                }
            };
            var exportSettingsBackup = exportSettingsDialog.FindViewById<Button>(Resource.Id.export_backup);
            exportSettingsBackup.Click += (s, e) => {
                // With encryption the key must be at least 16 characters and typed the same twice;
                // each failed check shows a message, focuses the field to correct and leaves the
                // export dialog open.
                if(exportEncrypt.Checked)
                {
                    if (String.IsNullOrEmpty(exportPassword.Text) || exportPassword.Text.Length < 16)
                    {
                        new AlertDialog.Builder(this)
                        .SetPositiveButton(GetString(Resource.String.ok), (sender, args) =>
                        {
                            exportPassword.RequestFocus();
                        })
                        .SetMessage(GetString(Resource.String.min_length_16))
                        .SetTitle(GetString(Resource.String.export_settings_title))
                        .Show();
                        return;
                    }
                    else if (String.IsNullOrEmpty(exportRePassword.Text))
                    {
                        new AlertDialog.Builder(this)
                        .SetPositiveButton(GetString(Resource.String.ok), (sender, args) =>
                        {
                            exportRePassword.RequestFocus();
                        })
                        .SetMessage(GetString(Resource.String.enc_password_retype_detail))
                        .SetTitle(GetString(Resource.String.export_settings_title))
                        .Show();
                        return;
                    }
                    else if (String.IsNullOrEmpty(exportRePassword.Text) || exportRePassword.Text != exportPassword.Text)
                    {
                        new AlertDialog.Builder(this)
                        .SetPositiveButton(GetString(Resource.String.ok), (sender, args) =>
                        {
                            exportRePassword.RequestFocus();
                        })
                        .SetMessage(GetString(Resource.String.enc_password_not_match_detail))
                        .SetTitle(GetString(Resource.String.export_settings_title))
                        .Show();
                        return;
                    }
                }
                // The file name is fixed, and FileMode.Create replaces an earlier export in the
                // backup directory.
                var fileName = "dravinor_settings.neo";
                var settingsFile = System.IO.Path.Combine(Common.GetBackupDirectory(), fileName);
                // A null key asks for unencrypted settings; a null result counts as failure and
                // shows the error message instead of writing a file.
                var settings = Common.GetSettingsFromDatabase(exportEncrypt.Checked ? exportPassword.Text : null);
                if (settings != null)
                {
                    Common.SaveSettingsToStream(settings, new System.IO.FileStream(settingsFile, System.IO.FileMode.Create));
                    if (exportSettingsDialog != null && exportSettingsDialog.IsShowing)
                        exportSettingsDialog.Dismiss();
                    new AlertDialog.Builder(this)
                    .SetPositiveButton(GetString(Resource.String.ok), (sender, args) =>
                    {
                        // Email is offered only after the user confirms the success message, and
                        // only if the file exists; the subject carries the current time in
                        // yyyy-MM-dd HH:mm form.
                        if (exportEmail.Checked && System.IO.File.Exists(settingsFile))
                        {
                            string date = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm");
                            Util.SendEmailWithAttachment(this, String.Format(GetString(Resource.String.export_email_subject), date), GetString(Resource.String.export_email_text), null, settingsFile);
                        }
                    })
                    .SetMessage(GetString(Resource.String.export_settings_success))
                    .SetTitle(GetString(Resource.String.export_settings_title))
                    .Show();
                }
                else
                {
                    if (exportSettingsDialog != null && exportSettingsDialog.IsShowing)
                        exportSettingsDialog.Dismiss();
                    new AlertDialog.Builder(this)
                        .SetPositiveButton(GetString(Resource.String.ok), (sender, args) =>
                        {
                            if (exportSettingsDialog != null && exportSettingsDialog.IsShowing)
                                exportSettingsDialog.Dismiss();
                        })
                        .SetMessage(GetString(Resource.String.import_file_error))
                        .SetTitle(GetString(Resource.String.export_settings_title))
                        .Show();
                }
            };
            exportSettingsDialog.Show();
        }

        /// <summary>
        /// Asks the device to activate its network module by SMS to the site's device phone. It
        /// needs a connection with a site, a stored device phone, and a phone that can send SMS
        /// with a ready SIM; each unmet condition shows its own message and sends nothing.
        /// </summary>
        private void ModuleActivation()
        {
            if (Con != null && Con.Site != null)
            {
                if (!String.IsNullOrEmpty(Con.Site.DevicePhone))
                {
                    if (Util.CanSendSms(this) && Util.IsSimReady(this))
                    {
                        // The text is the site code, a space and the command word; for a site code
                        // ABC it reads "ABC deviceup".
                        Util.SendSms(this, Con.Site.DevicePhone, $"{Con.Site.Code} deviceup");
                    }
                    else
                    {
                        RunOnUiThread(() => {
                            new AlertDialog.Builder(this)
                                .SetPositiveButton(GetString(Resource.String.ok), (s, a) =>
                                {
                                    return;
                                })
                                .SetMessage(GetString(Resource.String.sms_not_possible))
                                .SetTitle(GetString(Resource.String.device_activation))
                                .Show();
                        });
                    }
                }
                else
                {
                    RunOnUiThread(() => {
                        new AlertDialog.Builder(this)
                            .SetPositiveButton(GetString(Resource.String.ok), (sender, args) =>
                            {
                                return;
                            })
                            .SetMessage(GetString(Resource.String.device_not_connected))
                            .SetTitle(GetString(Resource.String.device_activation))
                            .Show();
                    });
                }
            }
            else
            {
                RunOnUiThread(() => {
                    new AlertDialog.Builder(this)
                        .SetPositiveButton(GetString(Resource.String.ok), (sender, args) =>
                        {
                            return;
                        })
                        .SetMessage(GetString(Resource.String.not_logged))
                        .SetTitle(GetString(Resource.String.device_activation))
                        .Show();
                });
            }
        }
        /// <summary>
        /// Same checks and messages as ModuleActivation, but the SMS asks the device to restart.
        /// </summary>
        private void ModuleRestart()
        {
            if (Con != null && Con.Site != null)
            {
                if (!String.IsNullOrEmpty(Con.Site.DevicePhone))
                {
                    if (Util.CanSendSms(this) && Util.IsSimReady(this))
                    {
                        // For a site code ABC the text reads "ABC restart".
                        Util.SendSms(this, Con.Site.DevicePhone, $"{Con.Site.Code} restart");
                    }
                    else
                    {
                        RunOnUiThread(() => {
                            new AlertDialog.Builder(this)
                                .SetPositiveButton(GetString(Resource.String.ok), (s, a) =>
                                {
                                    return;
                                })
                                .SetMessage(GetString(Resource.String.sms_not_possible))
                                .SetTitle(GetString(Resource.String.device_restart))
                                .Show();
                        });
                    }
                }
                else
                {
                    RunOnUiThread(() => {
                        new AlertDialog.Builder(this)
                            .SetPositiveButton(GetString(Resource.String.ok), (sender, args) =>
                            {
                                return;
                            })
                            .SetMessage(GetString(Resource.String.device_not_connected))
                            .SetTitle(GetString(Resource.String.device_restart))
                            .Show();
                    });
                }
            }
            else
            {
                RunOnUiThread(() => {
                    new AlertDialog.Builder(this)
                        .SetPositiveButton(GetString(Resource.String.ok), (sender, args) =>
                        {
                            return;
                        })
                        .SetMessage(GetString(Resource.String.not_logged))
                        .SetTitle(GetString(Resource.String.device_restart))
                        .Show();
                });
            }
        }

        /// <summary>
        /// Scans a code with ZXing and stores its parts as imported.license.* parameters. It is
        /// async void, so the button click returns at once; every exception is caught here and
        /// logged.
        /// </summary>
        private async void ScanLicense()
        {
            try
            {
                MobileBarcodeScanner.Initialize(Application);
                var scanner = new MobileBarcodeScanner();
                // The scan is cancelled after 10 seconds if nothing was read; a scan that returns
                // first stops the timer.
                var scanTimer = new System.Timers.Timer(10000);
                scanTimer.Elapsed += (o, e) =>
                {
                    scanTimer.Stop();
                    scanner.Cancel();
                };
                scanTimer.Start();
                ZXing.Result result = await scanner.Scan();
                scanTimer.Stop();
                // A null result or a text shorter than 32 characters stores nothing.
                if (result != null)
                {
                    var text = result.Text;
                    if (!string.IsNullOrEmpty(text) && text.Length >= 32)
                    {
                        // Fixed layout: characters 0–15 are the device id, character 16 a
                        // one-digit type, 17–30 a yyyyMMddHHmmss time, and the rest the license
                        // id. Example: a 40-character text leaves a 9-character license id.
                        var curLicenseDeviceId = text.Substring(0, 16);
                        @Common.SetParamVals("imported.license.deviceid", curLicenseDeviceId);
                        // Each part is stored as soon as it is parsed, so a non-digit type or an
                        // unparsable time throws into the catch after the earlier parts were
                        // already saved.
                        var curLicenseType = Convert.ToByte(text.Substring(16, 1));
                        @Common.SetParamVali("imported.license.type", curLicenseType);
                        var curLicenseTime = DateTime.ParseExact(text.Substring(17, 14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                        @Common.SetParamVald("imported.license.time", curLicenseTime);
                        var curLicenseId = text.Substring(31);
                        @Common.SetParamVals("imported.license.id", curLicenseId);
                        // A short tone confirms that a license was read and stored.
                        new ToneGenerator(Android.Media.Stream.Alarm, 100).StartTone(Tone.CdmaAlertCallGuard, 200);
                        // If no stored site has this device id the user is told so; the license
                        // values stay stored either way.
                        if (Database.Instance.GetSiteByDeviceId(curLicenseDeviceId) == null)
                        {
                            new AlertDialog.Builder(this)
                                .SetPositiveButton(GetString(Resource.String.ok), (sender, args) =>
                                {
                                    return;
                                })
                                .SetMessage(string.Format(GetString(Resource.String.scanned_license_for_unknown_device), curLicenseDeviceId))
                                .SetTitle(GetString(Resource.String.scanned_license_title))
                                .Show();
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the user gets no message.
                Database.Instance.SaveLogItem(new LogItem { Message = ex.Message, Place = "MainActivity.ScanCode", Type = (int)LogItem.TYPE_ERROR, Time = DateTime.Now });
            }
        }
    }
}
