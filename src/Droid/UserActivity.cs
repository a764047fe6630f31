/*
 * Creates a new user code or edits an existing one on the connected panel, depending on the codeNo
 * extra: 0 means a new code with a name, and any other value edits that code slot. For an existing
 * code, OnStart requests its user mask, and OnStatus fills the code field and the permission check
 * boxes from the reply. Saving checks the fields, then sends either UserChange or NewUserCode and
 * leaves the activity open. OnStatus later shows the panel's success or error answer in a dialog
 * whose button closes the screen.
 */
using System;

using Android.App;
using Android.Content;
using Android.Widget;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Util;
using Android.Graphics;
using Android.Webkit;
using Android.Media;
using DraviNor.Model;
using DraviNor.Model.Beans;

namespace DraviNor.Droid
{
	[Activity(Label = "@string/user_activity_new_code", Theme = "@android:style/Theme.Material", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class UserActivity : NeoActivity
	{
		Byte codeNo;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			ActionBar.SetHomeButtonEnabled(true);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			// A value of 0, also the default when the extra is missing, means a new code is being
			// added.
			codeNo = (Byte)Intent.GetIntExtra("codeNo", 0);
			SetContentView(Resource.Layout.user);

			CheckBox chkZone3 = FindViewById<CheckBox>(Resource.Id.user_zone3);
			CheckBox chkZone4 = FindViewById<CheckBox>(Resource.Id.user_zone4);
			// Zones 3 and 4 are hidden on panels other than the Neo64, but their check states are
			// still read and sent on save.
			if (Con.RemoteDeviceType != SiteConnection.RemoteDeviceTypes.Neo64)
			{
				chkZone3.Visibility = ViewStates.Gone;
				chkZone4.Visibility = ViewStates.Gone;
			}

			EditText nameEditText = FindViewById<EditText>(Resource.Id.user_name);
			TextView nameTextView = FindViewById<TextView>(Resource.Id.user_name_text);
			// When editing, the name fields stay hidden because UserChange takes no name; only a
			// new code shows them.
			if (codeNo > 0)
			{
				Title = GetString(Resource.String.user_activity_change_code);
				nameEditText.Visibility = ViewStates.Gone;
				nameTextView.Visibility = ViewStates.Gone;
			}
			else
			{
				nameEditText.Visibility = ViewStates.Visible;
				nameTextView.Visibility = ViewStates.Visible;
			}
		}

		protected override void OnStart()
		{
			base.OnStart();

			// Only an existing code has a mask to load; a new code starts from the layout's
			// default check states.
			if (codeNo > 0)
			{
				try
				{
					SiteConnection.Instance.GetUserMask(codeNo);
				}
				catch (Exception ex)
				{
					Database.Instance.SaveLogItem(new LogItem()
					{
						Place = "UserActivity.OnStart",
						Type = LogItem.TYPE_ERROR,
						Time = DateTime.Now,
						Message = ex.Message
					});
				}
			}
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.user_actions, menu);
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					Finish();
					return true;
				case Resource.Id.user_save:
					EditText nameEditText = FindViewById<EditText>(Resource.Id.user_name);
					EditText codeEditText = FindViewById<EditText>(Resource.Id.user_code);
					CheckBox zone1 = FindViewById<CheckBox>(Resource.Id.user_zone1);
					CheckBox zone2 = FindViewById<CheckBox>(Resource.Id.user_zone2);
					CheckBox zone3 = FindViewById<CheckBox>(Resource.Id.user_zone3);
					CheckBox zone4 = FindViewById<CheckBox>(Resource.Id.user_zone4);
					CheckBox remote = FindViewById<CheckBox>(Resource.Id.user_remote);
					CheckBox lockInputs = FindViewById<CheckBox>(Resource.Id.user_lock_inputs);
					// A new code needs a name of at least 4 characters, so "Ann" is rejected. Each
					// failed check shows a dialog and returns without sending anything.
					if (codeNo == 0 && nameEditText.Text.Length < 4)
					{
						var builder = new AlertDialog.Builder(this);
						builder.SetPositiveButton(GetString(Resource.String.OK), (sender, args) =>
						{

						});
						builder.SetMessage(GetString(Resource.String.activity_tag_longer));
						builder.SetTitle(Title);
						builder.Show();
						return true;
					}
					// Every code, whether added or changed, needs at least one character.
					if (codeEditText.Text.Length < 1)
					{
						var builder = new AlertDialog.Builder(this);
						builder.SetPositiveButton(GetString(Resource.String.OK), (sender, args) =>
						{

						});
						builder.SetMessage(GetString(Resource.String.activity_code_longer));
						builder.SetTitle(Title);
						builder.Show();
						return true;
					}
					// Neither branch closes the activity. Closing waits for the reply in OnStatus,
					// and if the call throws, the error is only logged and the screen stays open.
					if (codeNo > 0)
					{
						try
						{
							SiteConnection.Instance.UserChange(codeNo, codeEditText.Text, zone1.Checked, zone2.Checked, zone3.Checked, zone4.Checked, remote.Checked, lockInputs.Checked);
						}
						catch (Exception ex)
						{
							Database.Instance.SaveLogItem(new LogItem()
							{
								Type = LogItem.TYPE_ERROR,
								Time = DateTime.Now,
								Message = ex.Message,
								Place = "UserActivity.UserChange"
							});
						}
					}
					else
					{
						try
						{
							SiteConnection.Instance.NewUserCode(nameEditText.Text, codeEditText.Text, zone1.Checked, zone2.Checked, zone3.Checked, zone4.Checked, remote.Checked, lockInputs.Checked);
						}
						catch (Exception ex)
						{
							Database.Instance.SaveLogItem(new LogItem()
							{
								Type = LogItem.TYPE_ERROR,
								Time = DateTime.Now,
								Message = ex.Message,
								Place = "UserActivity.NewUserCode"
							});
						}
					}

					return true;
			}

			return base.OnOptionsItemSelected(item);
		}

		public override void OnStatus(DraviNor.Model.Site site, NeoModel model)
		{
			base.OnStatus(site, model);
			// The three reasons match the three requests this screen makes: loading a mask,
			// changing a code and adding one.
			if (model.Reason == NeoModel.RES_GET_USER_MASK)
			{
				RunOnUiThread(() =>
				{
					EditText userCode = FindViewById<EditText>(Resource.Id.user_code);
					CheckBox zone1 = FindViewById<CheckBox>(Resource.Id.user_zone1);
					CheckBox zone2 = FindViewById<CheckBox>(Resource.Id.user_zone2);
					CheckBox zone3 = FindViewById<CheckBox>(Resource.Id.user_zone3);
					CheckBox zone4 = FindViewById<CheckBox>(Resource.Id.user_zone4);
					CheckBox remote = FindViewById<CheckBox>(Resource.Id.user_remote);
					CheckBox lockInputs = FindViewById<CheckBox>(Resource.Id.user_lock_inputs);

					// The code field receives Access.UserName as the reply gives it.
					userCode.Text = model.Access.UserName;
					zone1.Checked = model.Access.IsZone1;
					zone2.Checked = model.Access.IsZone2;
					zone3.Checked = model.Access.IsZone3;
					zone4.Checked = model.Access.IsZone4;
					remote.Checked = model.Access.IsRemote;
					lockInputs.Checked = model.Access.CanLockInputs;

				});
			}
			else if (model.Reason == NeoModel.RES_SET_USER_MASK)
			{
				RunOnUiThread(() =>
				{
					// Success and failure differ only in the message. Either way OK closes the
					// screen, so a failed change has to be retried by opening it again.
					if (model.ByteRet == NeoModel.ERR_CODE_OK)
					{
						var builder = new AlertDialog.Builder(this);
						builder.SetPositiveButton(GetString(Resource.String.OK), (sender, args) =>
						{
							Finish();
						});
						builder.SetMessage(GetString(Resource.String.UserActivity_ChangeCodeOK));
						builder.SetTitle(Title);
						builder.Show();
					}
					else
					{
						var builder = new AlertDialog.Builder(this);
						builder.SetPositiveButton(GetString(Resource.String.OK), (sender, args) =>
						{
							Finish();
						});
						builder.SetMessage(GetString(Resource.String.UserActivity_ChangeCodeErr));
						builder.SetTitle(Title);
						builder.Show();
					}
				});
			}
			else if (model.Reason == NeoModel.RES_ADD_USER_CODE)
			{
				RunOnUiThread(() =>
				{
					if (model.ByteRet == NeoModel.ERR_CODE_OK)
					{
						var builder = new AlertDialog.Builder(this);
						builder.SetPositiveButton(GetString(Resource.String.OK), (sender, args) =>
						{
							Finish();
						});
						builder.SetMessage(GetString(Resource.String.UserActivity_NewUserCodeOK));
						builder.SetTitle(Title);
						builder.Show();
					}
					else
					{
						var builder = new AlertDialog.Builder(this);
						builder.SetPositiveButton(GetString(Resource.String.OK), (sender, args) =>
						{
							Finish();
						});
						builder.SetMessage(GetString(Resource.String.UserActivity_NewUserCodeErr));
						builder.SetTitle(Title);
						builder.Show();
						return;
					}

				});
			}
		}
	}
}
