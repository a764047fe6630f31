/*
 * Lets the user view and change five preset temperatures for the thermostat whose id arrives in
 * the intent, and send them back to the site. OnStart asks the connection for the profile, and the
 * reply reaches OnStatus. OnStatus keeps that profile object and loads its five Presents values
 * through the properties, which keep each field and its text view in step. The plus and minus
 * buttons move a value in half-degree steps, clamped to the range that ThermostatActivity gives.
 * Saving copies the fields back into the same profile object and sends it, so nothing is sent
 * until a profile has arrived.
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
using static Android.Net.Wifi.WifiEnterpriseConfig;

namespace DraviNor.Droid
{
	[Activity(Label = "@string/thermostat_profiles_activity_profiles", Theme = "@android:style/Theme.Material", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait)]
	public class ThermostatProfilesActivity : NeoActivity
	{
		MenuItem item;
		int itemId;
		int thermostatId;
		/// <summary>
		/// Each value starts at -274, so assigning any other value through its property counts as a
		/// change and writes the view text.
		/// </summary>
		float hi = -274;
		float mid = -274;
		float night = -274;
		float away = -274;
		float antiFroze = -274;
		/// <summary>
		/// Stays null until OnStatus receives a profile reply; the save action checks it to decide
		/// whether anything is sent.
		/// </summary>
		ThermostatProfile profile;
		TextView hiView;
		TextView midView;
		TextView nightView;
		TextView awayView;
		TextView antiFrozeView;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			ActionBar.SetHomeButtonEnabled(true);
			ActionBar.SetDisplayHomeAsUpEnabled(true);
			// Both extras default to 0 when missing. thermostatId is what goes to the device,
			// while itemId only selects the menu item used for the title.
			itemId = Intent.GetIntExtra("itemId", 0);
			thermostatId = Intent.GetIntExtra("thermostatId", 0);
			item = Database.Instance.GetMenuItem(itemId);
			// On a Neo64 the title uses the name of the thermostat indexed by the menu item's
			// TempSensorNo. Otherwise it uses th_name from the connection's last config, and falls
			// back to the plain title when that config or name is missing.
			if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
			{
				Thermostat th = Con.LastConfig.thermostats[item.TempSensorNo];
				if (th.th_name != null)
					Title = GetString(Resource.String.thermostat_profiles_activity_profiles) + ": " + th.th_name;
				else
					Title = GetString(Resource.String.thermostat_profiles_activity_profiles);
			}
			else
			{
				if (SiteConnection.Instance.LastConfig != null && !String.IsNullOrEmpty(SiteConnection.Instance.LastConfig.th_name))
					Title = GetString(Resource.String.thermostat_profiles_activity_profiles) + ": " + SiteConnection.Instance.LastConfig.th_name;
				else
					Title = GetString(Resource.String.thermostat_profiles_activity_profiles);
			}

			SetContentView(Resource.Layout.thermostat_profiles);

			hiView = FindViewById<TextView>(Resource.Id.thermostat_profiles_highEditText);
			// Up steps by 0.5 but never goes past MaxTemp: if MaxTemp were 30 and the value 29.8,
			// the next press would give 30, not 30.3. Down mirrors this against MinTemp, and the
			// pairs for the other four values follow the same pattern.
			FindViewById<ImageButton>(Resource.Id.thermostat_profiles_highUpButton).Click += (a, b) =>
			{
				if (Hi + 0.5f > ThermostatActivity.MaxTemp)
				{
					Hi = ThermostatActivity.MaxTemp;
					return;
				}

				Hi += 0.5f;
			};
			FindViewById<ImageButton>(Resource.Id.thermostat_profiles_highDownButton).Click += (a, b) =>
			{
				if (Hi - 0.5f < ThermostatActivity.MinTemp)
				{
					Hi = ThermostatActivity.MinTemp;
					return;
				}

				Hi -= 0.5f;
			};

			midView = FindViewById<TextView>(Resource.Id.thermostat_profiles_midEditText);
			FindViewById<ImageButton>(Resource.Id.thermostat_profiles_midUpButton).Click += (a, b) =>
			{
				if (Mid + 0.5f > ThermostatActivity.MaxTemp)
				{
					Mid = ThermostatActivity.MaxTemp;
					return;
				}

				Mid += 0.5f;
			};
			FindViewById<ImageButton>(Resource.Id.thermostat_profiles_midDownButton).Click += (a, b) =>
			{
				if (Mid - 0.5f < ThermostatActivity.MinTemp)
				{
					Mid = ThermostatActivity.MinTemp;
					return;
				}

				Mid -= 0.5f;
			};

			nightView = FindViewById<TextView>(Resource.Id.thermostat_profiles_nightEditText);
			FindViewById<ImageButton>(Resource.Id.thermostat_profiles_nightUpButton).Click += (a, b) =>
			{
				if (Night + 0.5f > ThermostatActivity.MaxTemp)
				{
					Night = ThermostatActivity.MaxTemp;
					return;
				}

				Night += 0.5f;
			};
			FindViewById<ImageButton>(Resource.Id.thermostat_profiles_nightDownButton).Click += (a, b) =>
			{
				if (Night - 0.5f < ThermostatActivity.MinTemp)
				{
					Night = ThermostatActivity.MinTemp;
					return;
				}

				Night -= 0.5f;
			};

			awayView = FindViewById<TextView>(Resource.Id.thermostat_profiles_awayEditText);
			FindViewById<ImageButton>(Resource.Id.thermostat_profiles_awayUpButton).Click += (a, b) =>
			{
				if (Away + 0.5f > ThermostatActivity.MaxTemp)
				{
					Away = ThermostatActivity.MaxTemp;
					return;
				}

				Away += 0.5f;
			};
			FindViewById<ImageButton>(Resource.Id.thermostat_profiles_awayDownButton).Click += (a, b) =>
			{
				if (Away - 0.5f < ThermostatActivity.MinTemp)
				{
					Away = ThermostatActivity.MinTemp;
					return;
				}

				Away -= 0.5f;
			};

			antiFrozeView = FindViewById<TextView>(Resource.Id.thermostat_profiles_antiFrozeEditText);
			FindViewById<ImageButton>(Resource.Id.thermostat_profiles_antiFrozeUpButton).Click += (a, b) =>
			{
				if (AntiFroze + 0.5f > ThermostatActivity.MaxTemp)
				{
					AntiFroze = ThermostatActivity.MaxTemp;
					return;
				}

				AntiFroze += 0.5f;
			};
			FindViewById<ImageButton>(Resource.Id.thermostat_profiles_antiFrozeDownButton).Click += (a, b) =>
			{
				if (AntiFroze - 0.5f < ThermostatActivity.MinTemp)
				{
					AntiFroze = ThermostatActivity.MinTemp;
					return;
				}

				AntiFroze -= 0.5f;
			};
		}

		/// <summary>
		/// Each of the five properties stores its field and shows it with one decimal, so 21.5
		/// shows as "21.5" and 20 as "20.0". The view is not touched when the value is unchanged.
		/// </summary>
		float Hi
		{
			get
			{
				return hi;
			}
			set
			{
				if (value != hi)
				{
					hi = value;
					hiView.Text = hi.ToString("0.0");
				}
			}
		}

		float Mid
		{
			get
			{
				return mid;
			}
			set
			{
				if (value != mid)
				{
					mid = value;
					midView.Text = mid.ToString("0.0");
				}
			}
		}

		float Night
		{
			get
			{
				return night;
			}
			set
			{
				if (value != night)
				{
					night = value;
					nightView.Text = night.ToString("0.0");
				}
			}
		}

		float Away
		{
			get
			{
				return away;
			}
			set
			{
				if (value != away)
				{
					away = value;
					awayView.Text = away.ToString("0.0");
				}
			}
		}

		float AntiFroze
		{
			get
			{
				return antiFroze;
			}
			set
			{
				if (value != antiFroze)
				{
					antiFroze = value;
					antiFrozeView.Text = antiFroze.ToString("0.0");
				}
			}
		}

		/// <summary>
		/// The values are filled in when the reply reaches OnStatus, not by this call. Because the
		/// request is made on every start, device values are reloaded each time the screen returns.
		/// </summary>
		protected override void OnStart()
		{
			base.OnStart();

			try
			{
				SiteConnection.Instance.ThermostatGetProfile((Byte)thermostatId);
			}
			catch (Exception ex)
			{
				// If the request throws, the error is logged and a dialog reports no connection;
				// its OK button closes the activity.
				Database.Instance.SaveLogItem(new LogItem()
				{
					Place = "ThermostatProfilesActivity.OnStart",
					Message = ex.Message,
					Type = LogItem.TYPE_ERROR,
					Time = DateTime.Now
				});

				var builder = new AlertDialog.Builder(this);
				builder.SetPositiveButton(GetString(Resource.String.OK), (sender, args) =>
				{
					Finish();
				});
				builder.SetMessage(GetString(Resource.String.ActivityNotConnected));
				builder.SetTitle(GetString(Resource.String.thermostat_profiles_activity_profiles));
				builder.Show();
			}
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			MenuInflater.Inflate(Resource.Menu.thermostat_profiles_actions, menu);
			return base.OnCreateOptionsMenu(menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Android.Resource.Id.Home:
					Finish();
					return true;
				// Save writes the backing fields, not the text views, into the profile. The
				// Presents slots 0 to 4 follow the same order OnStatus reads them in.
				case Resource.Id.thermostat_profiles_save:
					if (profile != null)
					{
						profile.Presents[0] = hi;
						profile.Presents[1] = mid;
						profile.Presents[2] = night;
						profile.Presents[3] = away;
						profile.Presents[4] = antiFroze;

						try
						{
							SiteConnection.Instance.ThermostatSetProfile((Byte)thermostatId, profile);
						}
						catch (Exception ex)
						{
							Database.Instance.SaveLogItem(new LogItem()
							{
								Type = LogItem.TYPE_ERROR,
								Time = DateTime.Now,
								Message = ex.Message,
								Place = "ThermostatProfilesActivity.OnSave"
							});
						}
					}
					// The activity closes after save whether or not a profile was loaded or the
					// send threw; send errors are only logged.
					Finish();
					return true;
			}

			return base.OnOptionsItemSelected(item);
		}

		public override void OnStatus(DraviNor.Model.Site site, NeoModel model)
		{
			base.OnStatus(site, model);
			if (model.Reason != NeoModel.RES_THERMOSTAT_PROFILE)
				return;
			// The fields and views are updated on the UI thread because Android views may only be
			// changed there.
			RunOnUiThread(() =>
			{
				profile = model.ThermostatProfile;
				Hi = profile.Presents[0];
				Mid = profile.Presents[1];
				Night = profile.Presents[2];
				Away = profile.Presents[3];
				AntiFroze = profile.Presents[4];
			});
		}

		/// <summary>
		/// Any close of the site connection also closes this screen.
		/// </summary>
		protected override void OnClosed(DraviNor.Model.Site site, int reason)
		{
			base.OnClosed(site, reason);

			Finish();
		}
	}
}
