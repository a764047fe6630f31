/*
 * Shows a four-digit code entry dialog and reports the outcome through OnSuccess or OnFailure.
 * OnCreate wires a key handler on the code field that builds the code digit by digit. On Enter,
 * the handler checks the code in one of four ways chosen by the public flags: accept it unchecked,
 * compare it with the stored app password, compare it with the current site code, or send it to
 * SiteConnection.CheckAccess. The remote path does not close the dialog itself; OnStatus later
 * takes a status model and either dismisses and reports the user or shows an access-denied alert.
 * Dismiss and OnStart hide and show the soft keyboard around the dialog's lifetime.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DraviNor.Model;
using System;

namespace DraviNor.Droid.Views
{
    public class CodeDialog : Dialog
    {
        /// <summary>
        /// Mode flags are read on each Enter press in the order NotCheck, AppPasswordMode,
        /// OnlyCurrentUser, so when several are true the first one wins. With none set, the code
        /// goes to the remote check.
        /// </summary>
        public bool OnlyCurrentUser = false, AppPasswordMode = false, NotCheck = false;
        /// <summary>
        /// The arguments are the user number, four zone flags and the entered code. OnStatus passes
        /// null for the code, and the local modes pass fixed values as noted in each branch.
        /// </summary>
        public Action<byte, bool, bool, bool, bool, string> OnSuccess { get; set; }
        /// <summary>
        /// Raised only when the user taps OK on an access-denied alert, not when the alert appears.
        /// </summary>
        public Action OnFailure { get; set; }
        /// <summary>
        /// Kept as an Activity so that OnStatus can call RunOnUiThread.
        /// </summary>
        private Activity context;

        /// <summary>
        /// Time of the last accepted digit, used to drop digit events that arrive within 50 ms of
        /// the previous one. Because it starts at construction time, a digit within 50 ms of
        /// creating the dialog is also dropped.
        /// </summary>
        private DateTime lastClick = DateTime.Now;

        public CodeDialog(Context context) : base(context)
        {
            this.context = context as Activity;
        }

        /// <summary>
        /// Only a status with Reason 30 is acted on; all others are ignored. The dialog is
        /// dismissed first. A UserNo of 255 produces the user-not-found alert, while any other user
        /// number goes to OnSuccess with the model's four zone flags and a null code.
        /// </summary>
        public void OnStatus(NeoModel model)
        {
            if (model.Reason == 30)
            {
                Dismiss();
                if (model.Access.UserNo != 255)
                {
                    OnSuccess?.Invoke(model.Access.UserNo, model.Access.IsZone1, model.Access.IsZone2, model.Access.IsZone3, model.Access.IsZone4, null);
                }
                else
                {
                    // The alert is posted through the owning Activity, so it is built on the UI
                    // thread whatever thread calls OnStatus.
                    context.RunOnUiThread(() =>
                    {
                        new Android.App.AlertDialog.Builder(Context)
                         .SetPositiveButton(Context.GetString(Resource.String.Ok), (s, a) =>
                         {
                             OnFailure?.Invoke();
                         })
                        .SetMessage(Context.GetString(Resource.String.user_not_found))
                        .SetTitle(Context.GetString(Resource.String.access_denied)).Show();
                    });

                }
            }
        }

        /// <summary>
        /// Sets up the untitled layout and the key handler that performs all code entry; nothing is
        /// checked until Enter is pressed.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RequestWindowFeature((int)WindowFeatures.NoTitle);
            this.SetContentView(Resource.Layout.dialog_code);
            EditText codeField = FindViewById<EditText>(Resource.Id.codeField);

            // This handler appends the digits itself rather than letting them be typed freely,
            // which is how the four-character cap and the 50 ms debounce are kept.
            codeField.KeyPress += (o, e) =>
            {
                // Enter acts only on the key-down event, so one press is not handled on both down
                // and up. It also acts only when exactly four characters are present; shorter
                // codes are ignored without any message.
                if (e.KeyCode == Keycode.Enter && e.Event.Action == KeyEventActions.Down)
                {
                    if (codeField.Text.Length == 4)
                    {
                        // Unchecked mode: any four digits succeed as user 0 with all four zones
                        // allowed.
                        if (NotCheck)
                        {
                            Dismiss();
                            OnSuccess?.Invoke(0, true, true, true, true, codeField.Text);
                        }
                        else if (AppPasswordMode)
                        {
                            // The password is read from the database on every attempt. When none
                            // is stored, the null result makes every code fail.
                            var applicationPassword = Database.Instance.GetStringParameter("app.password");
                            if (applicationPassword != null && codeField.Text == applicationPassword)
                            {
                                Dismiss();
                                // Success in this mode reports user 0xFF with no zones, plus the
                                // entered code.
                                OnSuccess?.Invoke(0xFF, false, false, false, false, codeField.Text);
                            }
                            else
                            {
                                // The dialog is closed before the alert is shown, so a wrong code
                                // ends this dialog; OnFailure runs only once OK is tapped.
                                Dismiss();
                                new Android.App.AlertDialog.Builder(Context)
                                 .SetPositiveButton(Context.GetString(Resource.String.Ok), (s, a) =>
                                 {
                                     OnFailure?.Invoke();
                                 })
                                .SetMessage(Context.GetString(Resource.String.user_not_found))
                                .SetTitle(Context.GetString(Resource.String.access_denied)).Show();
                            }
                        }
                        else if (OnlyCurrentUser)
                        {
                            var connection = SiteConnection.Instance;
                            // Compares the code with that of the currently connected site and
                            // reports that connection's own access rights, not a looked-up user.
                            if (codeField.Text == connection.Site.Code)
                            {
                                Dismiss();
                                OnSuccess?.Invoke(connection.Access.UserNo, connection.Access.IsZone1, connection.Access.IsZone2, connection.Access.IsZone3, connection.Access.IsZone4, codeField.Text);
                            }
                            else
                            {
                                Dismiss();
                                new Android.App.AlertDialog.Builder(Context)
                                 .SetPositiveButton(Context.GetString(Resource.String.Ok), (s, a) =>
                                 {
                                     OnFailure?.Invoke();
                                 })
                                .SetMessage(Context.GetString(Resource.String.user_not_found))
                                .SetTitle(Context.GetString(Resource.String.access_denied)).Show();
                            }
                        }
                        else
                        {
                            try
                            {
                                // The dialog stays open during the remote check; closing it and
                                // reporting the user are left to OnStatus.
                                SiteConnection.Instance.CheckAccess(codeField.Text);
                            }
                            catch (Exception ex)
                            {
                                // Only an exception thrown by CheckAccess shows this alert, with
                                // the exception message formatted into the failure text. Unlike
                                // the local modes, the dialog is not dismissed here.
                                new Android.App.AlertDialog.Builder(Context)
                                 .SetPositiveButton(Context.GetString(Resource.String.Ok), (s, a) =>
                                 {
                                     OnFailure?.Invoke();
                                 })
                                .SetMessage(string.Format(Context.GetString(Resource.String.failure_description), ex.Message))
                                .SetTitle(Context.GetString(Resource.String.access_denied)).Show();
                            }
                        }
                    }
                }
                else if (e.KeyCode == Keycode.Del)
                {
                    // Delete clears the whole code rather than only the last digit.
                    codeField.Text = "";
                }
                else if (e.KeyCode == Keycode.Num0 || e.KeyCode == Keycode.Num1 || e.KeyCode == Keycode.Num2 || e.KeyCode == Keycode.Num3 ||
                    e.KeyCode == Keycode.Num4 || e.KeyCode == Keycode.Num5 || e.KeyCode == Keycode.Num6 || e.KeyCode == Keycode.Num7 ||
                    e.KeyCode == Keycode.Num8 || e.KeyCode == Keycode.Num9)
                {
                    // Digits beyond the fourth are ignored.
                    if (codeField.Text.Length < 4)
                    {
                        // Debounce example: with the last digit accepted at 0 ms, a digit at 30 ms
                        // fails this test and is dropped. A digit at 80 ms passes and resets
                        // lastClick.
                        if (lastClick < DateTime.Now.AddMilliseconds(-50))
                        {
                            lastClick = DateTime.Now;
                            // Each case appends its digit, then moves the cursor to the end after
                            // the Text assignment.
                            switch (e.KeyCode)
                            {
                                case Keycode.Num0:
                                    codeField.Text += "0";
                                    codeField.SetSelection(codeField.Text.Length);
                                    break;
                                case Keycode.Num1:
                                    codeField.Text += "1";
                                    codeField.SetSelection(codeField.Text.Length);
                                    break;
                                case Keycode.Num2:
                                    codeField.Text += "2";
                                    codeField.SetSelection(codeField.Text.Length);
                                    break;
                                case Keycode.Num3:
                                    codeField.Text += "3";
                                    codeField.SetSelection(codeField.Text.Length);
                                    break;
                                case Keycode.Num4:
                                    codeField.Text += "4";
                                    codeField.SetSelection(codeField.Text.Length);
                                    break;
                                case Keycode.Num5:
                                    codeField.Text += "5";
                                    codeField.SetSelection(codeField.Text.Length);
                                    break;
                                case Keycode.Num6:
                                    codeField.Text += "6";
                                    codeField.SetSelection(codeField.Text.Length);
                                    break;
                                case Keycode.Num7:
                                    codeField.Text += "7";
                                    codeField.SetSelection(codeField.Text.Length);
                                    break;
                                case Keycode.Num8:
                                    codeField.Text += "8";
                                    codeField.SetSelection(codeField.Text.Length);
                                    break;
                                case Keycode.Num9:
                                    codeField.Text += "9";
                                    codeField.SetSelection(codeField.Text.Length);
                                    break;
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Hides the soft keyboard before closing, using the focused view's window token. With no
        /// focused view, the keyboard is left as it is.
        /// </summary>
        public override void Dismiss()
        {
            InputMethodManager imm = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
            View v = CurrentFocus;
            if (v != null)
            {
                imm.HideSoftInputFromWindow(v.WindowToken, 0);
            }
            base.Dismiss();
        }

        /// <summary>
        /// Focuses the code field and forces the soft keyboard open each time the dialog starts, so
        /// digits can be entered at once. Both keyboard calls are skipped when no view holds focus
        /// after RequestFocus.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            EditText editTextField = FindViewById<EditText>(Resource.Id.codeField);
            editTextField.RequestFocus();
            InputMethodManager imm = (InputMethodManager)Context.GetSystemService(Context.InputMethodService);
            if (CurrentFocus != null)
            {
                imm.ShowSoftInput(editTextField, ShowFlags.Forced);
                imm.ToggleSoftInput(ShowFlags.Forced, HideSoftInputFlags.ImplicitOnly);
            }
        }
    }
}
