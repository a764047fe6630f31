/*
 * Shows diagnostic details about the device and lets the user force the notification settings to
 * be re-sent. OnStart fills the text fields each time the screen becomes visible: API level,
 * screen density and its bucket name, screen size, a device id and the Firebase token. A long
 * press on the token field flags the current site's notification configuration as changed and
 * turns the text red to show it took effect. The screen closes on the Up button or when the base
 * class reports that the site connection closed.
 */
using System;
using System.Net.NetworkInformation;
using Android.App;
using Android.Views;
using Android.Widget;
using Android.OS;
using DraviNor.Model;
using Firebase.Iid;

namespace DraviNor.Droid
{
	[Activity(Label = "@string/device_information_activity_title", Theme = "@android:style/Theme.Material", ScreenOrientation = Android.Content.PM.ScreenOrientation.Behind)]
	public class DeviceInformationActivity : NeoActivity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

			SetContentView(Resource.Layout.device_information);

			// Both the global configuration-change mark and the flag on the connected site are set
			// before the text turns red.
			FindViewById<TextView>(Resource.Id.device_message_service).LongClick += (object sender, View.LongClickEventArgs e) =>
			{
				Common.MarkConfigurationChange();

				SiteConnection.Instance.Site.NotificationCfgChanged = true;

				FindViewById<TextView>(Resource.Id.device_message_service).SetTextColor(Android.Graphics.Color.Red);
			};
		}

        protected override void OnStart()
        {
            base.OnStart();

            FindViewById<TextView>(Resource.Id.device_api).Text = Android.OS.Build.VERSION.Sdk;
            
            float density = Util.GetDensity(this);

            FindViewById<TextView>(Resource.Id.device_density).Text = Convert.ToString(density);

            TextView tvScreenKind = FindViewById<TextView>(Resource.Id.device_screen_kind);

            // The switch compares the float exactly, so only the six standard densities get a
            // bucket name. A density such as 2.625 falls to the default and leaves the label
            // empty.
            switch (density)
            {
                case 0.75f:
                    tvScreenKind.Text = "LDPI";
                    break;
                case 1:
                    tvScreenKind.Text = "MDPI";
                    break;
                case 1.5f:
                    tvScreenKind.Text = "HDPI";
                    break;
                case 2:
                    tvScreenKind.Text = "XHDPI";
                    break;
                case 3:
                    tvScreenKind.Text = "XXHDPI";
                    break;
                case 4:
                    tvScreenKind.Text = "XXXHDPI";
                    break;
                default:
                    tvScreenKind.Text = "";
                    break;
            }

            FindViewById<TextView>(Resource.Id.device_screen_width).Text = Convert.ToString(Util.DisplayWidth(this));
            FindViewById<TextView>(Resource.Id.device_screen_height).Text = Convert.ToString(Util.DisplayHeight(this));
            FindViewById<TextView>(Resource.Id.device_information_uuid).Text = Util.GetDeviceId();
            FindViewById<TextView>(Resource.Id.device_message_service).Text = FirebaseInstanceId.Instance.Token;
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();

                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// This is reached through PushClosed, which calls every created activity, so this screen
        /// also closes while it is in the background.
        /// </summary>
        protected override void OnClosed(Site site, int reason)
        {
            base.OnClosed(site, reason);

            Finish();
        }
	}
}
