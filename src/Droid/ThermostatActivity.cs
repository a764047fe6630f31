using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;

namespace DraviNor.Droid
{
    /// <summary>
    /// One thermostat from the extended status: set point, mode, relay and window state, and the
    /// inner and outer sensor temperatures, updated live. Extras: itemId (the tile), thermostatId,
    /// innerSensorNo, outerSensorNo. The profiles button opens ThermostatProfilesActivity. It
    /// closes with the connection.
    /// </summary>
    [Activity(Label = "@string/thermostat_activity_title", Theme = "@android:style/Theme.Material")]
    public class ThermostatActivity : NeoActivity
    {
        /// <summary>
        /// The range of a thermostat temperature, in degrees; the profile screen keeps its values
        /// within it.
        /// </summary>
        public static float MaxTemp = 35f;
        public static float MinTemp = 5f;

        int itemId;
        int thermostatId;
        int innerSensorNo;
        int outerSensorNo;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            itemId = Intent.GetIntExtra("itemId", 0);
            thermostatId = Intent.GetIntExtra("thermostatId", 0);
            innerSensorNo = Intent.GetIntExtra("innerSensorNo", 0);
            outerSensorNo = Intent.GetIntExtra("outerSensorNo", 0);

            var item = Database.Instance.GetMenuItem(itemId);
            if (item != null && !string.IsNullOrEmpty(item.Name))
                Title = item.Name;

            SetContentView(Resource.Layout.thermostat);

            FindViewById<Button>(Resource.Id.thermostatProfiles).Click += delegate
            {
                var intent = new Intent(this, typeof(ThermostatProfilesActivity));
                intent.PutExtra("itemId", itemId);
                intent.PutExtra("thermostatId", thermostatId);
                StartActivity(intent);
            };
        }

        public override void OnExtStatus(Site site, NeoModelExt model)
        {
            base.OnExtStatus(site, model);
            if (model == null || model.Thermostats == null || thermostatId < 0 || thermostatId >= model.Thermostats.Length)
                return;

            Thermostat th = model.Thermostats[thermostatId];
            string[] modes = Resources.GetStringArray(Resource.Array.thermostat_modes);
            RunOnUiThread(() =>
            {
                try
                {
                    FindViewById<TextView>(Resource.Id.thermostatSetPoint).Text = string.Format(GetString(Resource.String.thermostat_set_point), th.ThermostatSetPoint.ToString("0.0"));
                    FindViewById<TextView>(Resource.Id.thermostatMode).Text = string.Format(GetString(Resource.String.thermostat_mode), th.ThermostatMode < modes.Length ? modes[th.ThermostatMode] : th.ThermostatMode.ToString());
                    FindViewById<TextView>(Resource.Id.thermostatRelay).Text = GetString(th.ThermostatRealState ? Resource.String.thermostat_relay_on : Resource.String.thermostat_relay_off);
                    FindViewById<TextView>(Resource.Id.thermostatWindow).Text = GetString(th.ThermostatWindowOpened ? Resource.String.thermostat_window_open : Resource.String.thermostat_window_closed);
                    FindViewById<TextView>(Resource.Id.thermostatInner).Text = string.Format(GetString(Resource.String.thermostat_inner), Temperature(model, innerSensorNo));
                    FindViewById<TextView>(Resource.Id.thermostatOuter).Text = string.Format(GetString(Resource.String.thermostat_outer), Temperature(model, outerSensorNo));
                }
                catch (Exception e)
                {
                    Common.LogError("ThermostatActivity.OnExtStatus", e.Message);
                }
            });
        }

        /// <summary>
        /// The reading of a temperature sensor, or "-" when there is no such sensor or it is not
        /// working. A Neo64 has its sensors in the extended status; other devices have the wired
        /// sensors 0 and 1 in the status and the wireless ones, from 2, in the extended status.
        /// </summary>
        private static string Temperature(NeoModelExt model, int sensorNo)
        {
            if (Con.RemoteDeviceType != SiteConnection.RemoteDeviceTypes.Neo64)
            {
                var wired = Con.LastStatus?.TempSensors;
                if (sensorNo < 2)
                    return wired == null || sensorNo < 0 || sensorNo >= wired.Count || wired[sensorNo].State != (byte)Sensor.States.Ok ? "-" : wired[sensorNo].Value.ToString("0.0");
                var wireless = sensorNo - 2 < model.WirelessSensors.Length ? model.WirelessSensors[sensorNo - 2] : null;
                return wireless == null || !wireless.Connected || wireless.Temperature <= -273 ? "-" : wireless.Temperature.ToString("0.0");
            }
            if (sensorNo < 0 || sensorNo >= model.TempSensors.Length || model.TempSensors[sensorNo].State != (byte)Sensor.States.Ok)
                return "-";
            return model.TempSensors[sensorNo].Value.ToString("0.0");
        }

        protected override void OnClosed(Site site, int reason)
        {
            base.OnClosed(site, reason);
            Finish();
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
    }
}
