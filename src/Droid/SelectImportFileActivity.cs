/*
 * Lists settings files that can be imported and imports the chosen one into the local database.
 * OnStart collects the backup directory's settings file plus any .neo file in the downloads
 * directory, asking for storage permission first when needed and adding the downloads files once
 * it is granted. Tapping a row opens a dialog with the file's creation time and site count; a file
 * carrying a key also needs a password that matches it. A successful import clears the current
 * site, makes the first stored site the start site and closes the screen.
 */
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DraviNor.Model.Beans;
using DraviNor.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace DraviNor.Droid
{
    [Activity(Label = "@string/select_import_file_activity_title", Theme = "@android:style/Theme.Material", ScreenOrientation = ScreenOrientation.Portrait)]
    public class SelectImportFileActivity : NeoActivity
    {
        /// <summary>
        /// Full paths of importable files; rebuilt on each start and appended to after a permission
        /// grant.
        /// </summary>
        private List<string> files;
        private ListView filesList;


        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            SetContentView(Resource.Layout.select_import_file);

            filesList = FindViewById<ListView>(Resource.Id.selectimportFilesList);
            filesList.ItemClick += (sender, e) =>
            {
                // The row's string value is taken as the file path to import.
                var i = filesList.GetItemAtPosition(e.Position).ToString();
                ImportSettings(i);
            };
        }

        protected override void OnStart()
        {
            base.OnStart();

            // A new list on each start, so returning to the screen does not repeat entries.
            files = new List<string>();

            // The backup copy is listed first whenever it exists, whatever the storage permission.
            var neoSettingsFile = Path.Combine(Common.GetBackupDirectory(), "dravinor_settings.neo");
            if (File.Exists(neoSettingsFile))
                files.Add(neoSettingsFile);

            // Any failure while checking permission or listing downloads is swallowed, leaving
            // only the backup file, if present, in the list.
            try
            {
                // Without the storage permission, read and write access are requested with code
                // 77, and the downloads folder is listed only in OnRequestPermissionsResult.
                if (PackageManager.CheckPermission(Android.Manifest.Permission.WriteExternalStorage, PackageName) != Permission.Granted 
                    && PackageManager.CheckPermission(Android.Manifest.Permission.WriteExternalStorage, PackageName) != Permission.Granted)
                {
                    String[] permissions = { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage };
                    RequestPermissions(permissions, 77);
                }
                else
                {
                    var downloadsDir = Common.GetDownloadsDirectory();
                    var dirfiles = Directory.GetFiles(downloadsDir);
                    foreach (var dfile in dirfiles)
                    {
                        // Only names ending in .neo are offered; the match is case-sensitive, so
                        // names ending in .NEO are left out.
                        if (dfile.EndsWith(".neo"))
                            files.Add(dfile);
                    }
                }
            }
            catch (Exception)
            {

            }

            // The adapter is set even when the list is empty, so a later permission grant can
            // refresh it.
            filesList.Adapter = new SelectImportFileAdapter(this, files);
        }
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode == 77)
            {
                // Only the first grant result is checked, which belongs to the read permission
                // requested first.
                if (grantResults.Length > 0 && grantResults[0] == Permission.Granted)
                {
                    // Appends to the same files list that OnStart gave the adapter, then refreshes
                    // it; a denial leaves just the backup file listed.
                    var dirfiles = Directory.GetFiles(Common.GetDownloadsDirectory());
                    foreach (var dfile in dirfiles)
                    {
                        if (dfile.EndsWith(".neo"))
                            files.Add(dfile);
                    }

                    (filesList.Adapter as SelectImportFileAdapter).NotifyDataSetChanged();
                }
            }
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnClosed(Site site, int reason)
        {
            // After the base handling, this screen closes whenever the site is reported closed.
            base.OnClosed(site, reason);
            Finish();
        }

        /// <summary>
        /// Reads the file, shows its details in a dialog and wires the Import button; a missing
        /// file or unreadable settings end in an error alert instead of the dialog.
        /// </summary>
        private void ImportSettings(string settingsFile)
        {
            var dialog = new Dialog(this);
            dialog.SetTitle(GetString(Resource.String.import_settings_info_dialog_title));
            dialog.SetContentView(Resource.Layout.import_settings_info);

            if(File.Exists(settingsFile))
            {
                var stream = new FileStream(settingsFile, FileMode.Open);
                // A null result means the content could not be read as settings, reported with the
                // database-import error message.
                var settings = Common.GetSettingsFromStream(stream);
                if(settings != null)
                {
                    dialog.FindViewById<TextView>(Resource.Id.importsettingsinfocreatetime).Text = GetString(Resource.String.import_settings_info_create_time) + ": " + settings.CreateTime.ToString("yyyy-MM-dd HH:mm");
                    dialog.FindViewById<TextView>(Resource.Id.importsettingsinfositescount).Text = String.Format(GetString(Resource.String.import_settings_info_sites_count), settings.Sites.Count);

                    var pass = dialog.FindViewById<EditText>(Resource.Id.importsettingsinfopassword);
                    // A non-empty Key marks an encrypted file: the password box is enabled and the
                    // disabled checkbox shows encryption is on.
                    pass.Enabled = !String.IsNullOrEmpty(settings.Key);
                    var chkEncrypt = dialog.FindViewById<CheckBox>(Resource.Id.importsettingsinfoencrypt);
                    chkEncrypt.Enabled = false;
                    chkEncrypt.Checked = !String.IsNullOrEmpty(settings.Key);

                    var import = dialog.FindViewById<Button>(Resource.Id.importsettingsinfoimport);
                    import.Click += (s, e) =>
                    {
                        if (chkEncrypt.Checked)
                        {
                            // Encrypted files need a password of at least 16 characters that
                            // BCrypt verifies against the stored Key hash; either failure shows an
                            // alert, refocuses the password box and leaves the dialog open.
                            if (String.IsNullOrEmpty(pass.Text) || pass.Text.Length < 16)
                            {
                                new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.common_dialog_ok), (sender, args) =>
                                {
                                    pass.RequestFocus();
                                }).SetMessage(GetString(Resource.String.import_settings_error_pass_short)).SetTitle(GetString(Resource.String.import_settings_error_dialog_title)).Show();
                                return;
                            }
                            else if (!BCrypt.Net.BCrypt.Verify(pass.Text, settings.Key))
                            {
                                new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.common_dialog_ok), (sender, args) =>
                                {
                                    pass.RequestFocus();
                                }).SetMessage(GetString(Resource.String.import_settings_error_pass_wrong)).SetTitle(GetString(Resource.String.import_settings_error_dialog_title)).Show();
                                return;
                            }
                        }

                        // Ids of every home-screen widget of NeoWidgetProvider are passed to the
                        // save step along with the settings.
                        var widgetIds = AppWidgetManager.GetInstance(this).GetAppWidgetIds(new ComponentName(this, Java.Lang.Class.FromType(typeof(NeoWidgetProvider)).Name));

                        // The password is passed only for encrypted files and null otherwise; a
                        // result of 0 is treated as success.
                        var result = Common.SaveSettingsToDatabase(settings, chkEncrypt.Checked ? pass.Text : null, widgetIds);

                        if (result == 0)
                        {
                            // The current site is cleared here and again on confirmation; the
                            // first stored site then becomes the saved start site and the screen
                            // closes, while with no sites the start id is set to 0 and the screen
                            // stays open.
                            Con.Site = null;

                            if (dialog != null && dialog.IsShowing)
                                dialog.Dismiss();

                            new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.common_dialog_ok), (sender, args) =>
                            {
                                Con.Site = null;

                                var site = Database.Instance.GetSites().FirstOrDefault();
                                if (site != null)
                                {
                                    Database.Instance.SaveIntParameter("start.site.id", site.Id);
                                    Con.Site = site;
                                    Finish();
                                }
                                else
                                {
                                    Database.Instance.SaveIntParameter("start.site.id", 0);
                                }

                            }).SetMessage(GetString(Resource.String.import_settings_error_import_success)).SetTitle(GetString(Resource.String.import_settings_error_dialog_title)).Show();
                        }
                        else
                        {
                            // On failure the import dialog is closed before the error alert is
                            // shown.
                            if (dialog != null && dialog.IsShowing)
                                dialog.Dismiss();

                            new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.common_dialog_ok), (sender, args) =>
                            {
                                if (dialog != null && dialog.IsShowing)
                                    dialog.Dismiss();
                            }).SetMessage(GetString(Resource.String.import_settings_error_import_database)).SetTitle(GetString(Resource.String.import_settings_error_dialog_title)).Show();
                        }
                    };

                    dialog.Show();
                }
                else
                {
                    new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.common_dialog_ok), (sender, args) =>
                    {
                        if (dialog != null && dialog.IsShowing)
                            dialog.Dismiss();
                    }).SetMessage(GetString(Resource.String.import_settings_error_import_database)).SetTitle(GetString(Resource.String.import_settings_error_dialog_title)).Show();
                }
            }
            else
            {
                // A file missing at tap time only shows an alert; no import dialog opens.
                new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.common_dialog_ok), (sender, args) =>
                {

                }).SetMessage(GetString(Resource.String.import_settings_error_file_not_exist)).SetTitle(GetString(Resource.String.import_settings_error_dialog_title)).Show();
            }
        }
    }
}
