/*
 * Lists the user codes of the connected site, opens a code's detail screen when it is tapped, and
 * deletes the selected codes. OnStart clears the shared list and asks SiteConnection for the
 * names. Replies arrive through OnStatus: Reason 31 refills the list, and Reason 32 reports the
 * outcome of a deletion. UsersAdapter draws each user with a checkbox whose state is written back
 * to the user's Selected flag, and the delete menu item reads those flags.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using DraviNor.Model;

namespace DraviNor.Droid {

	[Activity(Label = "@string/users_activity_title", Theme = "@android:style/Theme.Material", ScreenOrientation = Android.Content.PM.ScreenOrientation.SensorLandscape)]
	public class UsersActivity : NeoActivity {

		ListView usersList;
		List<Model.Beans.User> users;

		protected override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);

			ActionBar.SetHomeButtonEnabled(true);
			ActionBar.SetDisplayHomeAsUpEnabled(true);

			SetContentView(Resource.Layout.users_view);

			ListView usersView = this.FindViewById<ListView>(Resource.Id.users_list);
			// Tapping a code that is not free opens UserActivity with the code number as the
			// "codeNo" extra. Tapping a free entry does nothing.
			usersView.ItemClick += (object o, Android.Widget.AdapterView.ItemClickEventArgs e) => {
				var user = ObjectTypeHelper.Cast<Model.Beans.User>(usersView.GetItemAtPosition(e.Position));
				if (!user.IsFree) {
					var intent = new Intent(this, typeof(UserActivity));
					intent.PutExtra("codeNo", (int)user.No);
					StartActivity(intent);
				}
			};
		}

		protected override void OnStart() {
			base.OnStart();
			try {
				usersList = FindViewById<ListView>(Resource.Id.users_list);
				// The adapter holds this same list, so OnStatus fills it in place and then
				// notifies the adapter.
				users = new List<Model.Beans.User>();
				usersList.Adapter = new UsersAdapter(this, users);
				SiteConnection.Instance.ReadUserNames();
			}
			catch (Exception ex) {
				// Failures are stored as error log items instead of being shown.
				Model.Database.Instance.SaveLogItem(new Model.Beans.LogItem() { Type = Model.Beans.LogItem.TYPE_ERROR, Time = DateTime.Now, Message = ex.Message, Place = "UsersActivity.OnStart" });
			}
		}

		public override bool OnCreateOptionsMenu(IMenu menu) {
			MenuInflater.Inflate(Resource.Menu.users_menu, menu);
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item) {
			switch (item.ItemId) {
				case Resource.Id.delete_code:
					bool makeDelete = false;
					// One flag per code number, offset by one. Example: selected users No 1 and No
					// 5 set mask[0] and mask[4].
					bool[] mask = new bool[32];
					for (int index=0; index<users.Count; index++) {
						if (users[index].Selected) {
							mask[users[index].No - 1] = true;
							makeDelete = true;
						}
					}
					if (!makeDelete) {
						new AlertDialog.Builder(this)
						.SetPositiveButton(GetString(Resource.String.ok), (sender, args) => { })
						.SetMessage(string.Format(GetString(Resource.String.no_codes_were_selected)))
						.SetTitle(GetString(Resource.String.users_activity_title))
					.Show();
					}
					else {
						// The deletion is sent only after the user confirms, and a send error is
						// logged.
						new AlertDialog.Builder(this)
					.SetPositiveButton(GetString(Resource.String.ok), (sender, args) => { try { SiteConnection.Instance.DeleteUserCodes(mask); } catch (Exception ex) { Model.Database.Instance.SaveLogItem(new Model.Beans.LogItem() { Place = "UsersActivity.DeleteUserCodes", Type = Model.Beans.LogItem.TYPE_ERROR, Time = DateTime.Now, Message = ex.Message }); } })
					.SetNegativeButton(GetString(Resource.String.no), (sender, args) => { })
					.SetMessage(string.Format(GetString(Resource.String.ask_if_delete_codes)))
					.SetTitle(GetString(Resource.String.users_activity_title))
					.Show();
					}
					return true;
				case Android.Resource.Id.Home:
					Finish();
					return true;
			}
			return base.OnOptionsItemSelected(item);
		}

		protected override void OnClosed(Site site, int reason) {
			base.OnClosed(site, reason);

			Finish();
		}

		public override void OnStatus(Site site, Model.NeoModel model) {
			base.OnStatus(site, model);
			if (model.Reason == 31) {
				RunOnUiThread(() => {
					// The list is rebuilt from model.Users, and free entries are left out.
					users.Clear();
					foreach (var user in model.Users) if (!user.IsFree) users.Add(user);
					((usersList.Adapter as UsersAdapter)).NotifyDataSetChanged();
				});
			}
			else if (model.Reason == 32) {
				RunOnUiThread(() => {
					// ByteRet 1 selects the "deleted" message and any other value the "not
					// deleted" one. Either way, pressing OK finishes the activity.
					if (model.ByteRet == 1) {
						new AlertDialog.Builder(this)
						.SetPositiveButton(GetString(Resource.String.ok), (sender, args) => { Finish(); })
						.SetMessage(string.Format(GetString(Resource.String.codes_deleted)))
						.SetTitle(GetString(Resource.String.users_activity_title))
						.Show();
					}
					else {
						new AlertDialog.Builder(this)
						.SetPositiveButton(GetString(Resource.String.ok), (sender, args) => { Finish(); })
						.SetMessage(string.Format(GetString(Resource.String.codes_not_deleted)))
						.SetTitle(GetString(Resource.String.users_activity_title))
						.Show();
					}
				});
			}
		}
	}

	/// <summary>
	/// Draws each user as a row with a selection checkbox and a name, working on the caller's list.
	/// </summary>
	public class UsersAdapter : BaseAdapter<Model.Beans.User> {
		List<Model.Beans.User> users;
		Activity context;

		public UsersAdapter(Activity context, List<Model.Beans.User> users) {
			this.context = context; this.users = users;
		}

		public override int Count => users.Count;

		public override Model.Beans.User this[int position] => users[position];

		public override long GetItemId(int position) => position;

		public override View GetView(int position, View convertView, ViewGroup parent) {
			View view = convertView;
			if (view == null) {
				view = context.LayoutInflater.Inflate(Resource.Layout.user_view, null);
				// The click handler is attached only when a row is first inflated. Because rows
				// are recycled, it finds its user through the Tag, which is updated on every call.
				view.FindViewById<CheckBox>(Resource.Id.users_select).Click += (object o, EventArgs e) => {
					var checkBox = o as CheckBox;
					users[(int)checkBox.Tag].Selected = checkBox.Checked;
				};
			}

			var selectBox = view.FindViewById<CheckBox>(Resource.Id.users_select);
			selectBox.Tag = position;
			// The checkbox is restored from Selected so that a recycled row does not show the
			// previous user's state.
			selectBox.Checked = users[position].Selected;
			view.FindViewById<TextView>(Resource.Id.user_name).Text = users[position].Name;
			return view;
		}
	}
}
