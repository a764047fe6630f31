/*
 * Imports application settings from a file handed to the app through a view intent. The incoming
 * content is copied into a load file in the backup directory, read back and parsed as AppSettings
 * JSON, then compared with the settings file already there. When that file exists and parses, the
 * user is asked whether to replace it, with both files' creation times and site counts shown.
 * Otherwise the load file is copied into place at once. Each dialog's OK or No button finishes the
 * activity.
 */
namespace DraviNor.Droid
{
    using Android.App;
    using Android.Content;
    using Android.OS;
    using Android.Util;
    using Android.Views;
    using Android.Widget;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using DraviNor.Model;
    using DraviNor.Model.Beans;
    using Newtonsoft.Json;

    /// <summary>
    /// The filter matches view intents for content and file URIs typed as generic binary data, so
    /// the activity is offered as a handler for such files.
    /// </summary>
    [IntentFilter(new[] { Intent.ActionView }, Categories = new[] { Intent.CategoryDefault }, DataSchemes = new[] { "content", "file" }, DataMimeType = "application/octet-stream")]
    [Activity(Name = "pl.com.ellelio.dravinor.LoadSettingsActivity", Label = "@string/load_settings_activity_title", Icon = "@drawable/info", MainLauncher = false)]
    public class LoadSettingsActivity : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Intents with another action or scheme fall through with no dialog, and the activity
            // is not finished.
            if(Intent != null)
            {
                if(Intent.Action == "android.intent.action.VIEW")
                {
                    if(Intent.Scheme == "content" || Intent.Scheme == "file")
                    {
                        try
                        {
                            // The incoming data goes first to a separate load file, so the current
                            // settings file stays untouched until the user agrees or no current
                            // settings are found.
                            string loadFile = Path.Combine(Common.GetBackupDirectory(), "dravinor_settings_load.neo");
                            string origFile = Path.Combine(Common.GetBackupDirectory(), "dravinor_settings.neo");
                            Stream stream = ContentResolver.OpenInputStream(Intent.Data);
                            // FileMode.Create truncates any load file left by an earlier import.
                            using (var streamWriter = new FileStream(loadFile, FileMode.Create, FileAccess.Write))
                            {
                                stream.CopyTo(streamWriter);
                            }
                            StringBuilder sb = new StringBuilder();
                            string buffer;
                            using (var file = new StreamReader(loadFile))
                            {
                                // ReadLine strips line breaks, so the lines are joined with
                                // nothing between them; JSON needs no whitespace between tokens to
                                // parse.
                                while((buffer = file.ReadLine()) != null)
                                {
                                    sb.Append(buffer);
                                }
                            }

                            var settingsLoad = JsonConvert.DeserializeObject<AppSettings>(sb.ToString());
                            AppSettings settingsOrig = null;
                            // With no current settings file, settingsOrig stays null and the
                            // import goes straight to the copy branch.
                            if(File.Exists(origFile))
                            {
                                sb.Clear();
                                using (var file = new StreamReader(origFile))
                                {
                                    while ((buffer = file.ReadLine()) != null)
                                    {
                                        sb.Append(buffer);
                                    }
                                }
                                settingsOrig = JsonConvert.DeserializeObject<AppSettings>(sb.ToString());
                            }

                            if(settingsOrig != null)
                            {
                                // Yes deletes the current file before copying because File.Copy
                                // without the overwrite flag throws when the target exists.
                                new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.btn_yes), delegate (object sender, DialogClickEventArgs args) {
                                    File.Delete(origFile);
                                    File.Copy(loadFile, origFile);
                                    new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.btn_ok), delegate (object sender, DialogClickEventArgs args) {
                                        Finish();
                                    }).SetMessage(GetString(Resource.String.settings_impuse_success)).SetTitle(GetString(Resource.String.settings_impuse_title)).Show();
                                }).SetNegativeButton(GetString(Resource.String.btn_no), delegate (object sender, DialogClickEventArgs args) {
                                    Finish();
                                }).SetMessage(string.Format(GetString(Resource.String.settings_impuse_replace_backup_question), settingsOrig.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"), settingsOrig.Sites.Count, settingsLoad.CreateTime.ToString("yyyy-MM-dd HH:mm:ss"), settingsLoad.Sites.Count)).SetTitle(GetString(Resource.String.settings_impuse_title)).Show();
                            }
                            else
                            {
                                // When settingsOrig is null the load file is copied into place
                                // without asking.
                                File.Copy(loadFile, origFile);
                                new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.btn_ok), delegate (object sender, DialogClickEventArgs args) {
                                    Finish();
                                }).SetMessage(GetString(Resource.String.settings_impuse_success)).SetTitle(GetString(Resource.String.settings_impuse_title)).Show();
                            }
                        }
                        catch(Exception ex)
                        {
                            // Any failure in copying, reading or parsing is logged with its
                            // message and reported with the fail dialog.
                            Common.LogError("LoadSettingsActivity.OnCreate", ex.Message);
                            new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.btn_ok), delegate (object sender, DialogClickEventArgs args) {
                                Finish();
                            }).SetMessage(GetString(Resource.String.settings_impuse_fail)).SetTitle(GetString(Resource.String.settings_impuse_title)).Show();
                        }
                    }
                }
            }
        }
    }
}
