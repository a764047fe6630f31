/*
 * Lets the user toggle three sound options that are stored as boolean parameters in the database.
 * OnStart loads each checkbox from its parameter, and each checkbox writes its new state back as
 * soon as it changes, so there is no save step. Closing the site connection finishes the activity.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;

namespace DraviNor.Droid {
	[Activity(Label = "@string/message_sound_settings", Theme = "@android:style/Theme.Material", ScreenOrientation = Android.Content.PM.ScreenOrientation.SensorLandscape)]
	public class SoundSettingsActivity : NeoActivity {

		protected override void OnCreate(Bundle savedInstanceState) {
			base.OnCreate(savedInstanceState);

			ActionBar.SetHomeButtonEnabled(true);
			ActionBar.SetDisplayHomeAsUpEnabled(true);

			SetContentView(Resource.Layout.sound_settings_view);

			// Each handler saves under its own key immediately. The keys must match those read in
			// OnStart.
			FindViewById<CheckBox>(Resource.Id.settings_alarm_beep).CheckedChange += (object o, CompoundButton.CheckedChangeEventArgs e) => {
				Model.Database.Instance.SaveBoolParameter("alarm.beep", (o as CheckBox).Checked);
			};

			FindViewById<CheckBox>(Resource.Id.settings_failure_beep).CheckedChange += (object o, CompoundButton.CheckedChangeEventArgs e) => {
				Model.Database.Instance.SaveBoolParameter("failure.beep", (o as CheckBox).Checked);
			};

			FindViewById<CheckBox>(Resource.Id.settings_speak_notifications).CheckedChange += (object o, CompoundButton.CheckedChangeEventArgs e) => {
				Model.Database.Instance.SaveBoolParameter("notification.speek", (o as CheckBox).Checked);
			};
		}

		protected override void OnStart() {
			base.OnStart();

			// The defaults apply when a key has never been saved: alarm beep on, failure beep off,
			// speaking on. Setting Checked to a different state fires the handlers above, which
			// store the loaded value back.
			FindViewById<CheckBox>(Resource.Id.settings_alarm_beep).Checked = Model.Database.Instance.GetBoolParameter("alarm.beep", true);
			FindViewById<CheckBox>(Resource.Id.settings_failure_beep).Checked = Model.Database.Instance.GetBoolParameter("failure.beep", false);
			FindViewById<CheckBox>(Resource.Id.settings_speak_notifications).Checked = Model.Database.Instance.GetBoolParameter("notification.speek", true);
		}

		public override bool OnCreateOptionsMenu(IMenu menu) {
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item) {
			switch (item.ItemId) {
				case Android.Resource.Id.Home:
					Finish();
					return true;
			}
			return base.OnOptionsItemSelected(item);
		}

		/// <summary>
		/// The activity closes together with the site connection.
		/// </summary>
		protected override void OnClosed(Site site, int reason) {
			base.OnClosed(site, reason);

			Finish();
		}

	}
}
