/*
 * Edits app-wide preferences kept in Database.Instance: navigation-bar coloring flags, voice
 * control, desktop widget mode, a per-site menu grid size, the app password and its mode, and an
 * extra margin value. OnCreate attaches change handlers that write most choices to the store at
 * once. OnStart loads the stored values into the controls each time the screen becomes visible.
 * The Save menu item writes the password, grid size and margin only after the password passes
 * validation, and OnStop then reconciles the password mode with the password actually stored,
 * using the mode captured in OnStart. A service-programming action is offered only to user number
 * 0 of the current connection.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.App.Job;
using Android.Text.Method;
using DraviNor.Model;

namespace DraviNor.Droid
{
    /// <summary>
    /// The screen takes the orientation of the activity below it in the stack (Behind); Material
    /// theme and a string-resource title come from the attribute.
    /// </summary>
    [Activity(Label = "@string/general_settings_activity_title", Theme = "@android:style/Theme.Material", ScreenOrientation = Android.Content.PM.ScreenOrientation.Behind)]
    public class GeneralSettingsActivity : NeoActivity
    {
        /// <summary>
        /// Holds the code dialog built inside the service-programming confirmation; a new one
        /// replaces it on every confirmation.
        /// </summary>
        private Views.CodeDialog codeDialog;
        /// <summary>
        /// Password mode as read in OnStart. The radio handlers save a new mode immediately, so
        /// OnStop writes this value back when the field holds a password that was never saved.
        /// </summary>
        private int loadedPasswordMode;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            SetContentView(Resource.Layout.general_settings_layout);
            // Each handler saves as soon as its control changes, without waiting for Save. Because
            // they are attached here, before OnStart fills the controls, loading a value in
            // OnStart fires a handler whenever that changes a control's state, and the loaded
            // value is written back.
            FindViewById<CheckBox>(Resource.Id.cbAlarms).CheckedChange += (o, e) =>
                {
                    Database.Instance.SaveBoolParameter("coloring.navbar.alarms", (o as CheckBox).Checked);
                };

            FindViewById<CheckBox>(Resource.Id.cbFailures).CheckedChange += (o, e) =>
            {
                Database.Instance.SaveBoolParameter("coloring.navbar.failures", (o as CheckBox).Checked);
            };

            // Voice control buttons map to 0, 1 and 2. A handler saves only when its own button
            // becomes checked, so an event for a button being unchecked writes nothing.
            FindViewById<RadioButton>(Resource.Id.rbg).CheckedChange += (o, e) =>
            {
                if ((o as RadioButton).Checked)
                    Database.Instance.SaveIntParameter("voice.control", 0);
            };

            FindViewById<RadioButton>(Resource.Id.rby).CheckedChange += (o, e) =>
            {
                if ((o as RadioButton).Checked)
                    Database.Instance.SaveIntParameter("voice.control", 1);
            };

            FindViewById<RadioButton>(Resource.Id.rbr).CheckedChange += (o, e) =>
            {
                if ((o as RadioButton).Checked)
                    Database.Instance.SaveIntParameter("voice.control", 2);
            };

            // Desktop widget mode 0 to 2; NeoWidgetProvider reads this key, and mode 0 makes every
            // widget tap open NeoWidgetActivity with itemId -1.
            FindViewById<RadioButton>(Resource.Id.rbWidgetM).CheckedChange += (o, e) =>
            {
                if ((o as RadioButton).Checked)
                    Database.Instance.SaveIntParameter("desktop.widget.mode", 0);
            };

            FindViewById<RadioButton>(Resource.Id.rbWidgetM2).CheckedChange += (o, e) =>
            {
                if ((o as RadioButton).Checked)
                    Database.Instance.SaveIntParameter("desktop.widget.mode", 1);
            };

            FindViewById<RadioButton>(Resource.Id.rbWidgetM3).CheckedChange += (o, e) =>
            {
                if ((o as RadioButton).Checked)
                    Database.Instance.SaveIntParameter("desktop.widget.mode", 2);
            };

            // No-password mode saves 0 at once, then empties and disables the password field; the
            // stored password is replaced only when Save writes the now-empty field.
            FindViewById<RadioButton>(Resource.Id.rbNoPasswordMode).CheckedChange += (o, e) =>
            {
                if ((o as RadioButton).Checked)
                {
                    Database.Instance.SaveIntParameter("app.password.mode", 0);
                    FindViewById<EditText>(Resource.Id.etPassword).Text = "";
                    FindViewById<EditText>(Resource.Id.etPassword).Enabled = false;
                }
            };

            // Basic and full modes (1 and 2) only re-enable the field; the 4-character rule is
            // enforced at Save, and OnStop reverts the mode if no matching password was saved.
            FindViewById<RadioButton>(Resource.Id.rbBasicPasswordMode).CheckedChange += (o, e) =>
            {
                if ((o as RadioButton).Checked)
                {
                    Database.Instance.SaveIntParameter("app.password.mode", 1);
                    FindViewById<EditText>(Resource.Id.etPassword).Enabled = true;
                }
            };

            FindViewById<RadioButton>(Resource.Id.rbFullPasswordMode).CheckedChange += (o, e) =>
            {
                if ((o as RadioButton).Checked)
                {
                    Database.Instance.SaveIntParameter("app.password.mode", 2);
                    FindViewById<EditText>(Resource.Id.etPassword).Enabled = true;
                }
            };


            var btnServiceProgramming = FindViewById<Button>(Resource.Id.btnServiceProgramming);

            // The button is visible only when a connection exists and its access user number is 0;
            // otherwise Gone removes it from the layout entirely.
            if (Con != null && Con.Access.UserNo == 0)
            {
                btnServiceProgramming.Visibility = ViewStates.Visible;
                // A tap first asks for confirmation; only the positive answer opens the code
                // dialog, and the negative answer does nothing.
                btnServiceProgramming.Click += (o, e) =>
                {
                    (new AlertDialog.Builder(this)).
                        SetPositiveButton(GetString(Resource.String.yes_conf), (sender, args) =>
                        {
                            // The dialog is limited to the current user, and its success callback
                            // acts only when the returned codeNo is 0; any other code number is
                            // ignored.
                            codeDialog = new Views.CodeDialog(this)
                            {
                                OnlyCurrentUser = true,
                                OnSuccess = (codeNo, zone1, zone2, zone3, zone4, code) =>
                                {
                                    if (codeNo == 0)
                                    {
                                        try
                                        {
                                            // Sends the service request, blocks for 500 ms, then
                                            // closes the connection with argument 1; an exception
                                            // on this path becomes an error log item instead of
                                            // leaving the callback.
                                            Con.ServiceConnectRequest();
                                            Task.Delay(500).Wait();
                                            Con.Close(1);
                                        }
                                        catch (Exception ex)
                                        {
                                            Database.Instance.SaveLogItem(new Model.Beans.LogItem { Place = "GeneralSettingsActivity.ServiceProgrammingButton.Click", Type = Model.Beans.LogItem.TYPE_ERROR, Time = DateTime.Now, Message = ex.Message });
                                        }
                                    }
                                }
                            };
                            codeDialog.Show();
                        }).
                        SetNegativeButton(GetString(Resource.String.no_conf), (sender, args) =>
                        {
                        }).
                        SetMessage(Resource.String.service_programming_warning).
                        SetTitle(Resource.String.warning).Show();
                };                
            }
            else
            {
                btnServiceProgramming.Visibility = ViewStates.Gone;
            }
        }

        /// <summary>
        /// Runs on every return to the screen, so all controls are refilled from the store, and
        /// unsaved grid-size and margin edits are lost.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            // Both coloring flags default to true when the key was never stored.
            FindViewById<CheckBox>(Resource.Id.cbAlarms).Checked = Database.Instance.GetBoolParameter("coloring.navbar.alarms", true);
            FindViewById<CheckBox>(Resource.Id.cbFailures).Checked = Database.Instance.GetBoolParameter("coloring.navbar.failures", true);

            // Defaults are 1 for voice control and 0 for widget mode; a stored value outside 0 to
            // 2 matches no case and leaves the buttons unchanged.
            var voiceControl = Database.Instance.GetIntParameter("voice.control", 1);
            switch(voiceControl)
            {
                case 0: FindViewById<RadioButton>(Resource.Id.rbg).Checked = true; break;
                case 1: FindViewById<RadioButton>(Resource.Id.rby).Checked = true; break;
                case 2: FindViewById<RadioButton>(Resource.Id.rbr).Checked = true; break;
            }

            var widgetMode = Database.Instance.GetIntParameter("desktop.widget.mode", 0);
            switch (widgetMode)
            {
                case 0: FindViewById<RadioButton>(Resource.Id.rbWidgetM).Checked = true; break;
                case 1: FindViewById<RadioButton>(Resource.Id.rbWidgetM2).Checked = true; break;
                case 2: FindViewById<RadioButton>(Resource.Id.rbWidgetM3).Checked = true; break;
            }
            
            // The key is per site, e.g. site Id 7 gives "site.7.menu.gridsize", default 0. These
            // buttons have no handlers and are read only on Save.
            var gridSize = Database.Instance.GetIntParameter("site." + SiteConnection.Instance.Site.Id.ToString() + ".menu.gridsize", 0);            
            switch (gridSize)
            {
                case 0: FindViewById<RadioButton>(Resource.Id.rbGridSize1).Checked = true; break;
                case 1: FindViewById<RadioButton>(Resource.Id.rbGridSize2).Checked = true; break;
                case 2: FindViewById<RadioButton>(Resource.Id.rbGridSize3).Checked = true; break;
            }


            var passwordMode = Database.Instance.GetIntParameter("app.password.mode", 0); // 0 - be slaptažodžio, 1 - pagrindinis režimas, 2 - sudėtingas režimas
            // Captured before the switch below, whose radio check may fire a handler that saves
            // the mode again.
            loadedPasswordMode = passwordMode;
            // Filled before the mode switch: in case 0, if checking rbNoPasswordMode changes its
            // state, its handler empties this field again.
            FindViewById<EditText>(Resource.Id.etPassword).Text = Database.Instance.GetStringParameter("app.password", "");
            switch (passwordMode)
            {
                case 0: 
                    FindViewById<RadioButton>(Resource.Id.rbNoPasswordMode).Checked = true;
                    FindViewById<EditText>(Resource.Id.etPassword).Enabled = false;
                    break;
                case 1: 
                    FindViewById<RadioButton>(Resource.Id.rbBasicPasswordMode).Checked = true;
                    FindViewById<EditText>(Resource.Id.etPassword).Enabled = true;
                    break;
                case 2: 
                    FindViewById<RadioButton>(Resource.Id.rbFullPasswordMode).Checked = true;
                    FindViewById<EditText>(Resource.Id.etPassword).Enabled = true;
                    break;
            }

            // The margin defaults to 50 and is shown as text so Save can parse it back.
            FindViewById<EditText>(Resource.Id.etExtraMargin).Text = Database.Instance.GetIntParameter("app.extra.margin", 50).ToString();
            
        }

        /// <summary>
        /// Adds the items of the save_button menu resource to the action bar.
        /// </summary>
        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.save_button, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// Home comes from the up button enabled in OnCreate and just closes the screen; Save
        /// validates before anything is written.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            var rbNoPasswordMode = FindViewById<RadioButton>(Resource.Id.rbNoPasswordMode);
            var etPassword = FindViewById<EditText>(Resource.Id.etPassword);

            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
                    
                case Resource.Id.miSave:
                    {                       
                        // Accepted only with a password of exactly 4 characters, or with
                        // no-password mode checked: "1234" in basic mode passes, while "12345" or
                        // an empty field in basic mode brings up the warning dialog and keeps the
                        // screen open.
                        if ((!string.IsNullOrEmpty(etPassword.Text) && etPassword.Text.Length == 4) || rbNoPasswordMode.Checked)
                        {
                            // Written even when empty, so saving in no-password mode replaces the
                            // stored password with an empty string.
                            Database.Instance.SaveStringParameter("app.password", etPassword.Text);
                            // Only the checked grid-size button is applied, through
                            // Common.ChangeGridSize with the connection's site and a tablet flag;
                            // a failure is logged and the rest of the save continues.
                            if (FindViewById<RadioButton>(Resource.Id.rbGridSize1).Checked)
                            {
                                try
                                {
                                    Common.ChangeGridSize(Con.Site, 0, Util.IsTablet(this));
                                }
                                catch (Exception ex)
                                {
                                    Common.LogError("GeneralSettingsActivity.OnSave", ex.Message);
                                }
                            }
                            else if (FindViewById<RadioButton>(Resource.Id.rbGridSize2).Checked)
                            {
                                try
                                {
                                    Common.ChangeGridSize(Con.Site, 1, Util.IsTablet(this));
                                }
                                catch (Exception ex)
                                {
                                    Common.LogError("GeneralSettingsActivity.OnSave", ex.Message);
                                }
                            }
                            else if (FindViewById<RadioButton>(Resource.Id.rbGridSize3).Checked)
                            {
                                try
                                {
                                    Common.ChangeGridSize(Con.Site, 2, Util.IsTablet(this));
                                }
                                catch (Exception ex)
                                {
                                    Common.LogError("GeneralSettingsActivity.OnSave", ex.Message);
                                }
                            }

                            // Convert.ToInt32 throws on text such as "" or "12a"; the exception is
                            // logged and the stored margin keeps its previous value.
                            try
                            {
                                string extraMargin = FindViewById<EditText>(Resource.Id.etExtraMargin).Text;
                                Database.Instance.SaveIntParameter("app.extra.margin", Convert.ToInt32(extraMargin));
                            }
                            catch(Exception ex)
                            {
                                Common.LogError("GeneralSettingsActivity.OnSave", ex.Message);
                            }
                            
                            // Other open screens that show menus are refreshed so the new grid
                            // size appears without reopening them.
                            if (MainActivity.Instance != null)
                                MainActivity.Instance.RefreshMenu();
                            if (SettingsActivity.Instance != null)
                                SettingsActivity.Instance.RefreshMenu();
                            // Finishing leads to OnStop, where the field now equals the stored
                            // password, so the chosen mode is kept.
                            Finish();
                        }
                        else
                        {
                            (new AlertDialog.Builder(this)).SetPositiveButton(GetString(Resource.String.yes_conf), (sender, args) =>
                            {
                            }).SetMessage(Resource.String.panel_incorrect_password_warning).SetTitle(Title).Show();
                        }
                    }
                    return true;
                default:
                    break;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Reconciles the mode saved by the radio handlers with the password actually stored. For
        /// example, with mode 0 loaded, choosing basic saves 1 at once; typing "1234" and leaving
        /// without Save finds "1234" differing from the stored "", so mode 0 is restored.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();

            // An empty field always means no-password mode, whatever button is checked.
            if (string.IsNullOrEmpty(FindViewById<EditText>(Resource.Id.etPassword).Text))
            {
                Database.Instance.SaveIntParameter("app.password.mode", 0);
            }
            // A password that was typed but not saved does not keep a newly chosen mode.
            else if (FindViewById<EditText>(Resource.Id.etPassword).Text != Database.Instance.GetStringParameter("app.password", ""))
            {
                Database.Instance.SaveIntParameter("app.password.mode", loadedPasswordMode);
            }
            
        }

        /// <summary>
        /// Closes this screen whenever the base class reports a closed site connection; site and
        /// reason are not examined here.
        /// </summary>
        protected override void OnClosed(Model.Site site, int reason)
        {
            base.OnClosed(site, reason);
            Finish();
        }
    }
}
