/*
 * Lets the user top up a prepaid balance or query it by sending USSD codes through the shared Con
 * connection, and shows the reply in a text field. The three buttons follow one path: check the
 * input, show a progress dialog, bump the actionNo counter, start a 50-second timeout thread, then
 * call Con.SendUssd. A reply comes in through OnMessage, which closes the dialog, bumps the
 * counter and writes the reply text. Changing the counter is what cancels a pending timeout: the
 * timeout only acts if the counter still holds the value it read at start.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;

namespace DraviNor.Droid
{
    [Activity(Label = "@string/prepaid_activity_title", 
        Theme = "@android:style/Theme.Material", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
    public class PrepaidActivity : NeoActivity
    {
        /// <summary>
        /// Messages whose Type equals this value are handled as USSD replies in OnMessage; every
        /// other message type is ignored here.
        /// </summary>
        private const int USSDReponse = 91;

        /// <summary>
        /// Counter that tells pending timeouts apart. Each send, each timeout that fires and each
        /// USSD reply increments it, so a timeout whose captured value no longer matches does
        /// nothing.
        /// </summary>
        private int actionNo;
        /// <summary>
        /// The dialog from the latest send. A new send overwrites this reference, so only the
        /// newest dialog can be closed through it.
        /// </summary>
        private ProgressDialog progressDialog;
        
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            
            SetContentView(Resource.Layout.PrepaidActivity);        
            
            // prepaidMessage is shared by all three timeouts and by OnMessage as the place where
            // the outcome is shown.
            var prepaidMessage = FindViewById<EditText>(Resource.Id.prepaidMessage);
            var prepaidCode = FindViewById<EditText>(Resource.Id.prepaidCode);
            var prepaidUssd = FindViewById<EditText>(Resource.Id.prepaidUssd);
            FindViewById<Button>(Resource.Id.sendprepaidpattern).Click+=(s, e) => {
                try
                {
                    // An empty charge code gets an alert, and its OK button moves focus back to
                    // the code field; nothing is sent.
                    if (String.IsNullOrEmpty(prepaidCode.Text))
                    {
                        new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.ok),
                                (send, arg) => {
                                    prepaidCode.RequestFocus();
                                }).SetMessage(String.Format(GetString(Resource.String.charge_code_empty)))
                            .SetTitle(GetString(Resource.String.prepaidLabel))
                            .Show();
                    }
                    else
                    {
                        // Without a configured PrepaidPattern there is nothing to fill the code
                        // into, so the else branch only shows a not-available alert.
                        if (!string.IsNullOrEmpty(Con.Site.PrepaidPattern))
                        {
                            var inputMethodManager =
                                (InputMethodManager)GetSystemService(
                                    global::Android.Content.Context.InputMethodService);

                            // HideSoftInputFromWindow needs a window token, which comes from the
                            // focused view, so the keyboard is left alone when nothing has focus.
                            var currentFocus = CurrentFocus;
                            if (currentFocus != null)
                            {
                                inputMethodManager.HideSoftInputFromWindow(
                                    currentFocus.WindowToken,
                                    0);
                            }

                            this.progressDialog = ProgressDialog.Show(this, GetString(Resource.String.prepaidLabel), GetString(Resource.String.charging), true);
                            // Incrementing before the timeout thread starts marks a new action.
                            // Example: counter 3 becomes 4, the thread captures 4, and if a reply
                            // arrives within 50 seconds the counter becomes 5, so the timeout's
                            // check 5 == 4 fails and it stays silent.
                            this.actionNo++;
                            new Thread(async () => {
                                var ano = this.actionNo;
                                // The thread waits 50 seconds without blocking; a reply or a newer
                                // send during this wait changes actionNo.
                                await Task.Delay(TimeSpan.FromSeconds(50));
                                if (this.actionNo == ano)
                                {
                                    // Dialogs and views may only be touched on the UI thread, so
                                    // the timeout posts its work there.
                                    this.RunOnUiThread(() => {
                                        if (this.progressDialog != null && this.progressDialog.IsShowing)
                                        {
                                            // Any exception from Dismiss is swallowed so that the
                                            // no-response text below is still written.
                                            try
                                            {
                                                this.progressDialog.Dismiss();
                                            }
                                            catch
                                            {

                                            }
                                        }
                                        prepaidMessage.Text = GetString(Resource.String.charge_no_response);
                                    });
                                    // Incrementing after a timeout fires keeps a later reply from
                                    // matching any other pending timeout's captured value.
                                    this.actionNo++;
                                }
                            }).Start();

                            // Both lowercase and uppercase x in the pattern are replaced by the
                            // typed code. Example: pattern "*123*x#" with code 4567 sends
                            // "*123*4567#".
                            Con.SendUssd(Con.Site.PrepaidPattern.Replace("x", prepaidCode.Text).Replace("X", prepaidCode.Text));
                        }
                        else
                        {
                            RunOnUiThread(() => {
                                new AlertDialog.Builder(this)
                                       .SetPositiveButton(GetString(Resource.String.ok), (send, arg) => {

                                       }).SetMessage(String.Format(GetString(Resource.String.charge_not_avaliable))).SetTitle(GetString(Resource.String.prepaidLabel)).Show();
                            });
                        }
                    }
                    
                }
                catch (Exception ex)
                {
                    // Only exceptions thrown on the UI thread during this handler reach here,
                    // including any from SendUssd; the timeout thread's work is not covered.
                    MenuItemWidget.CreatetDefaultErrorHandler(this)(ex);
                }
            };

            // Sends a USSD string typed by the user directly, using the same dialog, counter and
            // timeout scheme as the charge button.
            FindViewById<Button>(Resource.Id.sendprepaidcode).Click+=(s, e) => {
                try
                {
                    // An empty USSD field shows an alert whose OK button refocuses the field;
                    // nothing is sent.
                    if (String.IsNullOrEmpty(prepaidUssd.Text))
                    {
                        new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.ok),
                                (send, arg) => {
                                    prepaidUssd.RequestFocus();
                                }).SetMessage(String.Format(GetString(Resource.String.ussd_empty)))
                            .SetTitle(GetString(Resource.String.prepaidUssdLabel))
                            .Show();
                    }
                    else
                    {
                        var inputMethodManager =
                            (InputMethodManager)GetSystemService(
                                global::Android.Content.Context.InputMethodService);

                        var currentFocus = CurrentFocus;
                        if (currentFocus != null)
                        {
                            inputMethodManager.HideSoftInputFromWindow(
                                currentFocus.WindowToken,
                                0);
                        }

                        this.progressDialog = ProgressDialog.Show(this, GetString(Resource.String.prepaidUssdLabel), GetString(Resource.String.sending), true);
                        this.actionNo++;
                        new Thread(async () =>
                        {
                            var ano = this.actionNo;
                            await Task.Delay(TimeSpan.FromSeconds(50));
                            if (this.actionNo == ano)
                            {
                                this.RunOnUiThread(() =>
                                {
                                    if (this.progressDialog != null && this.progressDialog.IsShowing)
                                    {
                                        try
                                        {
                                            this.progressDialog.Dismiss();
                                        }
                                        catch
                                        {

                                        }
                                    }
                                    // Uses a separate no-response message so the user can tell a
                                    // raw USSD timeout from a charge timeout.
                                    prepaidMessage.Text = GetString(Resource.String.no_response_from_ussd);
                                });
                                this.actionNo++;
                            }
                        }).Start();

                        // The text is trimmed so leading or trailing spaces are not part of the
                        // code sent.
                        Con.SendUssd(prepaidUssd.Text.Trim());

                    }
                    
                }
                catch (Exception ex)
                {
                    MenuItemWidget.CreatetDefaultErrorHandler(this)(ex);
                }
            };

            // Queries the balance with the site's CheckPattern, sent unchanged. This button takes
            // no user input, so it does not hide the keyboard.
            this.FindViewById<Button>(Resource.Id.checkButton).Click += (s, e) => {
                try
                {

                    // Without a CheckPattern, a not-available alert is shown and no dialog or
                    // timeout starts.
                    if (!string.IsNullOrEmpty(Con.Site.CheckPattern))
                    {
                        this.progressDialog = ProgressDialog.Show(this, GetString(Resource.String.checkPatternLabel),
                            GetString(Resource.String.checking), true);
                        this.actionNo++;
                        new Thread(async () => {
                            var ano = this.actionNo;
                            await Task.Delay(TimeSpan.FromSeconds(50));
                            if (this.actionNo == ano)
                            {
                                this.RunOnUiThread(() => {
                                    if (this.progressDialog != null && this.progressDialog.IsShowing)
                                    {
                                        try
                                        {
                                            this.progressDialog.Dismiss();
                                        }
                                        catch
                                        {

                                        }
                                    }
                                    prepaidMessage.Text = GetString(Resource.String.check_no_response);
                                });
                                this.actionNo++;
                            }
                        }).Start();

                        Con.SendUssd(Con.Site.CheckPattern);
                    }
                    else
                    {
                        RunOnUiThread(() => {
                            new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.ok),
                                    (send, arg) => {
                                    }).SetMessage(String.Format(GetString(Resource.String.check_pattern_not_avaliable)))
                                .SetTitle(GetString(Resource.String.checkPatternLabel))
                                .Show();
                        });
                    }
                }
                catch (Exception ex)
                {
                    MenuItemWidget.CreatetDefaultErrorHandler(this)(ex);
                }
            };
        }

        
        public override Boolean OnCreateOptionsMenu(IMenu menu)
        {
            // Adds no menu items of its own; the result comes from the base class.
            return base.OnCreateOptionsMenu(menu);
        }


        public override Boolean OnOptionsItemSelected(IMenuItem item)
        {
            // The action bar's up button, enabled in OnCreate, closes this screen.
            if (item.ItemId == Android.Resource.Id.Home)
            {
                this.Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// When the site connection closes, this screen finishes after the base handling, since
        /// every action here needs Con.
        /// </summary>
        protected override void OnClosed(Site site, int reason)
        {
            base.OnClosed(site, reason);
            this.Finish();
        }

        /// <summary>
        /// Runs the base handling first, then moves to the UI thread because the dialog and text
        /// field are changed.
        /// </summary>
        protected override void OnMessage(Site site, Message message)
        {
            base.OnMessage(site, message);
            this.RunOnUiThread(() =>
            {
                if (message.Type == USSDReponse)
                {
                    if (this.progressDialog != null && this.progressDialog.IsShowing)
                    {
                        try
                        {
                            this.progressDialog.Dismiss();
                        }
                        catch
                        {

                        }
                    }
                    // Changing the counter cancels any timeout still waiting, so a reply that
                    // arrives before 50 seconds is not overwritten by a no-response message.
                    this.actionNo++;
                    // The field is looked up again here because the local from OnCreate is not in
                    // scope; the reply text replaces whatever was shown.
                    var prepaidMessage = FindViewById<EditText>(Resource.Id.prepaidMessage);
                    prepaidMessage.Text = message.Text;
                }
            });
        }
    }
}
