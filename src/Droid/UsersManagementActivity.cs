/*
 * Lets a site user change the site access code and lets the manager reach user creation and the
 * user list. The manager is the connection whose access user number is 0; other users get the
 * single-code button text and no user buttons. A code change first checks the current code against
 * the stored site code, with a lockout after failed tries. It then sends the new code through
 * SmsVirtual and waits. A Virtual message in OnMessage or a 15-second watcher thread ends the
 * wait, and the shared actionNo counter lets the watcher tell whether a reply came first.
 */
namespace DraviNor.Droid
{
    using Android.Content;
    using Android.App;
    using Android.OS;
    using Android.Views;
    using Android.Views.InputMethods;
    using Android.Widget;
    using Android.Preferences;
    using SQLite;
    using DraviNor.Model;
    using DraviNor.Model.Beans;
    using System;
    using Xamarin.Essentials;

    [Activity(Label = "@string/users_management_activity_title", Theme = "@android:style/Theme.Material", ScreenOrientation = Android.Content.PM.ScreenOrientation.Landscape)]
    public class UsersManagementActivity : NeoActivity
    {
        /// <summary>
        /// Site id from the "siteId" intent extra, 0 when the extra is absent.
        /// </summary>
        int siteId;
        Dialog changeCodeDialog;
        /// <summary>
        /// Bumped each time a wait ends, by a reply or by the timeout; the watcher compares it with
        /// the value it saw before waiting.
        /// </summary>
        int actionNo;
        /// <summary>
        /// New code kept from the last send, written to the site only when a Virtual reply arrives.
        /// </summary>
        string newCodeStr;
        ProgressDialog progressDialog;
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            siteId = Intent.GetIntExtra("siteId", 0);
            SetContentView(Resource.Layout.users_management);
            // User number 0 marks the manager; this flag chooses the visible buttons and the
            // change button's text.
            bool manager = SiteConnection.Instance.Access.UserNo == 0;

            Button btnNewUser = FindViewById<Button>(Resource.Id.users_management_new_user_button);
            if(manager)
            {
                btnNewUser.Visibility = ViewStates.Visible;
                btnNewUser.Click += delegate (object sender, EventArgs e)
                {
                    Intent serviceIntent = new Intent(this, typeof(UserActivity));
                    StartActivity(serviceIntent);
                };
            }
            else
            {
                // Invisible keeps the button's space in the layout while hiding it.
                btnNewUser.Visibility = ViewStates.Invisible;
            }

            Button btnChangeCodes = FindViewById<Button>(Resource.Id.users_management_change_code_button);
            if (manager)
                btnChangeCodes.Text = GetString(Resource.String.users_management_change_codes_btn);
            else
                btnChangeCodes.Text = GetString(Resource.String.users_management_change_code_btn);

            btnChangeCodes.Click += delegate (object sender, EventArgs e)
            {
                // Without a paired connection there is no site code to check against, so only a
                // warning is shown and no dialog opens.
                if (NeoActivity.Con == null)
                {
                    RunOnUiThread(() => {
                        new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.btn_ok), delegate (object sender, DialogClickEventArgs args)
                        {
                        }).SetMessage(GetString(Resource.String.ellelio_site_not_paired)).SetTitle(GetString(Resource.String.global_warning_title)).Show();
                    });
                }
                else
                {
                    // A new dialog is built on each tap and replaces the field, which OnMessage
                    // later reads to reach the message box.
                    changeCodeDialog = new Dialog(this);
                    changeCodeDialog.RequestWindowFeature((int)WindowFeatures.NoTitle);
                    changeCodeDialog.SetContentView(Resource.Layout.change_code);
                    EditText curCode = changeCodeDialog.FindViewById<EditText>(Resource.Id.change_code_old);
                    EditText newCode = changeCodeDialog.FindViewById<EditText>(Resource.Id.change_code_new);
                    EditText changeMessage = changeCodeDialog.FindViewById<EditText>(Resource.Id.change_code_message);

                    Button ok = changeCodeDialog.FindViewById<Button>(Resource.Id.change_code_ok);
                    ok.Click += (s, e) =>
                    {
                        try
                        {
                            // The bad-try count and the time of the last bad try are stored as
                            // parameters, so the lockout holds across dialogs and activity
                            // restarts.
                            int badTryCnt = Database.Instance.GetIntParameter("change.code.badtrycnt", 0);
                            DateTime lastBadTryDate = Database.Instance.GetDateParameter("change.code.badtrydate", DateTime.MinValue);
                            // Three or more bad tries block input while the last one is under five
                            // minutes old; for example, count 3 with a bad try two minutes ago
                            // shows the too-many warning and returns.
                            if (badTryCnt >= 3 && lastBadTryDate > DateTime.Now.AddMinutes(-5))
                            {
                                new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.btn_ok), delegate(object sender, DialogClickEventArgs args) {
                                    newCode.RequestFocus();
                                }).SetMessage(GetString(Resource.String.ellelio_change_bad_too_many)).SetTitle(GetString(Resource.String.global_warning_title)).Show();
                                return;
                            }
                            // Once the last bad try is more than five minutes old, the count
                            // resets, so count 3 with a bad try six minutes ago proceeds as if no
                            // try had failed.
                            if (badTryCnt >= 3 && lastBadTryDate < DateTime.Now.AddMinutes(-5))
                            {
                                Database.Instance.SaveIntParameter("change.code.badtrycnt", 0);
                                badTryCnt = 0;
                            }

                            // A current code under four characters is rejected before comparison
                            // and does not count as a bad try.
                            if(curCode.Text.Length < 4)
                            {
                                new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.btn_ok), delegate(object sender, DialogClickEventArgs args) {
                                    curCode.RequestFocus();
                                }).SetMessage(GetString(Resource.String.ellelio_change_bad_current_too_short)).SetTitle(GetString(Resource.String.global_warning_title)).Show();
                                return;
                            }
                            // Only a mismatch with the stored site code counts toward the lockout.
                            // The count and time are saved before the warning is shown.
                            if (!NeoActivity.Con.Site.Code.Equals(curCode.Text))
                            {
                                // Saves count plus one and the current time; the third mismatch in
                                // a row reaches 3 and starts the five-minute block.
                                Database.Instance.SaveIntParameter("change.code.badtrycnt", (badTryCnt + 1));
                                Database.Instance.SaveDateParameter("change.code.badtrydate", DateTime.Now);
                                new AlertDialog.Builder(this).SetPositiveButton("OK", delegate (object sender, DialogClickEventArgs args) {
                                    curCode.RequestFocus();
                                }).SetMessage(GetString(Resource.String.ellelio_change_bad_code_signs)).SetTitle(GetString(Resource.String.global_warning_title)).Show();
                                return;
                            }
                            if(string.IsNullOrEmpty(newCode.Text))
                            {
                                new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.btn_ok), delegate (object sender, DialogClickEventArgs args) {
                                    newCode.RequestFocus();
                                }).SetMessage(GetString(Resource.String.ellelio_change_bad_new_is_empty)).SetTitle(GetString(Resource.String.global_warning_title)).Show();
                                return;
                            }
                            // The new code must be exactly four characters, so "123" or "12345"
                            // are refused.
                            if (newCode.Text.Length != 4)
                            {
                                new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.btn_ok), delegate (object sender, DialogClickEventArgs args) {
                                    newCode.RequestFocus();
                                }).SetMessage(GetString(Resource.String.ellelio_change_bad_new_code_signs)).SetTitle(GetString(Resource.String.global_warning_title)).Show();
                                return;
                            }

                            // All checks passed, so the failure count is cleared.
                            badTryCnt = 0;
                            Database.Instance.SaveIntParameter("change.code.badtrycnt", 0);
                            // Hides the soft keyboard of whichever dialog field has focus so the
                            // status text is visible.
                            InputMethodManager inputMgr = (InputMethodManager)GetSystemService(Context.InputMethodService);
                            View view = changeCodeDialog.CurrentFocus;
                            if (view != null)
                            {
                                inputMgr.HideSoftInputFromWindow(view.WindowToken, 0);
                            }

                            progressDialog = ProgressDialog.Show(this, GetString(Resource.String.global_warning_title), GetString(Resource.String.global_msg_wait), true);

                            // Timeout watcher. If no Virtual reply has bumped actionNo
                            // within 15 seconds, it drops the wait dialog and shows the SMS
                            // message, as long as the activity is still created and in front.
                            new System.Threading.Thread(async () => {
                                // Snapshot of actionNo taken before the wait; if a reply bumps it
                                // meanwhile, the timeout does nothing.
                                int currentAction = actionNo;
                                await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(15));
                                // The Created and InFront flags are checked so the timeout only
                                // touches the dialog and text while both hold.
                                if (actionNo == currentAction && Created && InFront)
                                {
                                    RunOnUiThread(() => {
                                        if (progressDialog != null && progressDialog.IsShowing)
                                        {
                                            try
                                            {
                                                progressDialog.Dismiss();
                                            }
                                            catch { }
                                        }
                                        // On timeout the status line tells the user to send an SMS
                                        // instead.
                                        changeMessage.Text = GetString(Resource.String.ellelio_send_sms);
                                    });
                                    // Marks this wait as ended, in step with the reply path.
                                    actionNo++;
                                }
                            }).Start();

                            // Sends the "code" request with the device language from the last
                            // status, the current stored code and the new code.
                            NeoActivity.Con.SmsVirtual("code", NeoActivity.Con.LastStatus.DeviceLang, NeoActivity.Con.Site.Code, newCode.Text);
                            // Stored only after the send call returns; if it throws, the catch
                            // handler runs and the code is not kept.
                            newCodeStr = newCode.Text;
                            RunOnUiThread(() => {
                                changeMessage.Text = GetString(Resource.String.ellelio_send_change_sms);
                            });
                        }
                        catch (Exception ex)
                        {
                            // Errors from any step are passed to the handler built by
                            // MenuItemWidget.CreatetDefaultErrorHandler for this activity.
                            MenuItemWidget.CreatetDefaultErrorHandler(this)(ex);
                        }
                    };
                    Button cancel = changeCodeDialog.FindViewById<Button>(Resource.Id.change_code_cancel);
                    cancel.Click += (s, e) =>
                    {
                        if (changeCodeDialog != null && changeCodeDialog.IsShowing)
                        {
                            changeCodeDialog.Dismiss();
                        }
                    };
                    changeCodeDialog.Show();
                }
            };
            Button btnUsers = FindViewById<Button>(Resource.Id.users_management_users_button);
            if (manager)
            {
                btnUsers.Visibility = ViewStates.Visible;
                btnUsers.Click += delegate (object sender, EventArgs e)
                {
                    Intent serviceIntent = new Intent(this, typeof(UsersActivity));
                    StartActivity(serviceIntent);
                };
            }
            else
            {
                btnUsers.Visibility = ViewStates.Invisible;
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // This item id closes the activity and reports the item handled; other items go to the
            // base class.
            if (item.ItemId == 16908332)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// A Virtual (type 90) message is the panel's reply to the code change. It ends the wait
        /// and adopts the new code.
        /// </summary>
        protected override void OnMessage(Model.Site site, Model.Beans.Message message)
        {
            base.OnMessage(site, message);
            // Only Virtual messages are treated as the reply to the code change; others get only
            // the base handling.
            if(message.Type == Model.Beans.Message.Types.Virtual)
            {
                RunOnUiThread(() =>
                {
                    if (progressDialog != null && progressDialog.IsShowing)
                    {
                        try
                        {
                            progressDialog.Dismiss();
                        }
                        catch { }
                    }
                    // Bumping actionNo makes a still-waiting watcher skip its timeout branch.
                    actionNo++;

                    // Reads the status box from the most recently built code dialog.
                    EditText changeMessage = changeCodeDialog.FindViewById<EditText>(Resource.Id.change_code_message);
                    changeMessage.Text = message.Text;
                    // From here on the new code is the one that later current-code checks compare
                    // with.
                    NeoActivity.Con.Site.Code = newCodeStr;
                });
            }
        }

        protected override void OnClosed(Model.Site site, int reason)
        {
            base.OnClosed(site, reason);
            // A closed site connection ends the activity.
            Finish();
        }
    }
}
