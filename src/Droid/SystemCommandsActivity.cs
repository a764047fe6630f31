/*
 * Shows a screen where the user picks one of the manually sendable commands, edits its text and
 * sends it to the current site through Con. The submit handler shows a progress dialog and starts
 * a 50-second background timer, and OnMessage shows the reply text when a Virtual message arrives.
 * The actionNo counter is shared by the submit handler, the timer thread and OnMessage, so
 * whichever finishes first (the reply or the timeout) leaves the other with nothing to do. A typed
 * "restart" takes a separate path with no dialog or timer.
 */
using Android.App;
using Android.OS;
using Android.Content.PM;
using Android.Widget;
using System;
using DraviNor.Model.Beans;
using System.Linq;
using Android.Runtime;
using DraviNor.Model;
using Android.Views.InputMethods;
using Android.Text;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Timers;
using Android.Content;

namespace DraviNor.Droid
{
	[Activity(Label = "@string/system_commands_title", Theme = "@android:style/Theme.Material", ScreenOrientation = ScreenOrientation.Portrait)]
	public class SystemCommandsActivity : NeoActivity
	{
		/// <summary>
		/// Counts sends, replies and timeouts; a timer acts only if this still holds the value it
		/// read when it started.
		/// </summary>
		private int actionNo;
		private ProgressDialog progressDialog;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			ActionBar.SetHomeButtonEnabled(true);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			SetContentView(Resource.Layout.layout_system_commands);
			EditText commandResponse = FindViewById<EditText>(Resource.Id.commandResponse);
			EditText commandRequest = FindViewById<EditText>(Resource.Id.commandRequest);
			// Editing the request clears any earlier reply so it is not shown next to new text.
			commandRequest.TextChanged += (a, c) => commandResponse.Text = "";
			EditText commandRequestHelp = FindViewById<EditText>(Resource.Id.commandHelp);
			Spinner spinner = FindViewById<Spinner>(Resource.Id.commandRequestSpinner);
			string lang = Util.GetLanguage();
			// Only commands marked ManualSend are offered, each passed through SetLang with the
			// app language.
			Command[] commands = SiteConnection.Commands.Where(c => c.Value.ManualSend).Select(x => x.Value.SetLang(lang)).ToArray();
			ArrayAdapter<Command> adapter = new ArrayAdapter<Command>(this, Android.Resource.Layout.SimpleSpinnerItem, commands);
			adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
			spinner.Adapter = adapter;
			spinner.ItemSelected += (sender, e) =>
			{
				var selectedValue = ((Spinner)sender).GetItemAtPosition(e.Position).Cast<Command>();
				// Hint and short format are looked up by the device language from the last status,
				// not by the app language used above.
				commandRequestHelp.Text = selectedValue.Hint[Con.LastStatus.DeviceLang];
				commandResponse.Text = "";
				commandRequest.Text = selectedValue.FormatShort[Con.LastStatus.DeviceLang];
				commandRequest.RequestFocus();
				// Puts the cursor after the prefilled format so the user can add arguments.
				commandRequest.SetSelection(commandRequest.Text.Length);
			};
			Button submit = FindViewById<Button>(Resource.Id.submit);
			submit.Click += (s, e) =>
			{
				try
				{
					if (string.IsNullOrEmpty(commandRequest.Text))
					{
						new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.common_OK), delegate (object send, DialogClickEventArgs arg) {
							commandRequest.RequestFocus();
						}).SetMessage(string.Format(GetString(Resource.String.must_fill_in_field), new object[] { })).SetTitle(GetString(Resource.String.common_please_wait)).Show();
						return;
					}
					InputMethodManager imm = (InputMethodManager)GetSystemService(Android.Content.Context.InputMethodService);
					if (CurrentFocus != null)
						imm.HideSoftInputFromWindow(CurrentFocus.WindowToken, 0);
					// Matches "restart" case-insensitively after trimming.
					if (commandRequest.Text.Trim().ToLower().Equals("restart"))
					{
						try
						{
							Con.SmsVirtual("restart", Con.LastStatus.DeviceLang, Con.Site.Code);
							// The exception is caught just below and passed to the default error
							// handler, then the handler returns before any progress dialog or
							// timer is started.
							throw new NotLoggedException("RESTART");
						}
						catch (Exception e2)
						{
							MenuItemWidget.CreatetDefaultErrorHandler(this)(e2);
							return;
						}
					}
					progressDialog = ProgressDialog.Show(this, GetString(Resource.String.common_please_wait), GetString(Resource.String.operation_10050), true);
					// For example, after the first send actionNo is 1 and the timer reads 1. A
					// reply makes it 2, so after 50 s the timer sees 2 ≠ 1 and does nothing. A
					// second send before the first timer ends also makes the first timer skip, so
					// only the latest one can act.
					actionNo++;
					new System.Threading.Thread((async () =>
					{
						int curActionNo = actionNo;
						await Task.Delay(TimeSpan.FromSeconds(50));
						if (actionNo == curActionNo)
						{
							RunOnUiThread(() =>
							{
								if (progressDialog != null && progressDialog.IsShowing)
								{
									try
									{ progressDialog.Dismiss(); }
									catch { }
								}
								commandResponse.Text = GetString(Resource.String.operation_40050);
							});
							// Raises the count after a timeout, so later timer checks do not
							// match.
							actionNo++;
						}
					})).Start();
					// The timer starts before the send, so a failed send still shows the timeout
					// text after 50 s unless the error handler closes the screen.
					Con.SmsVirtualNative(Con.Site.Code, commandRequest.Text.Trim());
				}
				catch (Exception ex)
				{
					MenuItemWidget.CreatetDefaultErrorHandler(this)(ex);
				}
			};
		}

		public override bool OnCreateOptionsMenu(Android.Views.IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.commands_menu, menu);
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(Android.Views.IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					Finish();
					return true;
				case Resource.Id.commandsHelp:
					try
					{
						var lang = Util.GetLanguage();
						Android.Net.Uri uri = null;
						// A "pl" language opens the Polish help PDF. Any other language opens the
						// English one.
						if (lang.Equals("pl"))
						{
							uri = Android.Net.Uri.Parse("https://www.vendor.example/pliki/komendy_sms_basicgsm2_pl.pdf");
						}
						else
						{
							uri = Android.Net.Uri.Parse("https://www.vendor.example/pliki/sms_commands_basicgsm2_en.pdf");
						}
						Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView, uri);
						StartActivity(intent);
					}
					catch (Exception)
					{
						// Shows an error dialog if no app can open the link.
						RunOnUiThread(() =>
						{
							new AlertDialog.Builder(this).SetPositiveButton(GetString(Resource.String.common_OK), delegate (object sender, DialogClickEventArgs args) {
							}).SetMessage(GetString(Resource.String.bad_url)).SetTitle(GetString(Resource.String.app_error)).Show();
						});

					}
					return true;
				default:
					return base.OnOptionsItemSelected(item);
			}
		}

		protected override void OnClosed(Site site, int reason)
		{
			base.OnClosed(site, reason);
			// When the site connection closes, this screen closes with it.
			Finish();
		}

		protected override void OnMessage(Site site, Message message)
		{
			base.OnMessage(site, message);
			RunOnUiThread(() =>
			{
				// Only Virtual messages are replies to commands sent here. Other message types
				// leave the dialog and the response field unchanged.
				if (message.Type == Message.Types.Virtual)
				{
					if (progressDialog != null && progressDialog.IsShowing)
					{
						try
						{ progressDialog.Dismiss(); }
						catch { }
					}
					// Raises the count so the pending timer sees a mismatch and skips the timeout
					// text.
					actionNo++;
					FindViewById<EditText>(Resource.Id.commandResponse).Text = message.Text;
				}
			});
		}
	}
}
