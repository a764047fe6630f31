/*
 * Shows a site's wired and wireless sensors and keeps their readings current from status messages.
 * OnCreate builds the sensors list from the database, merging temperature and humidity sets for
 * Neo64 devices and otherwise reading the wireless sensor set, and hands that same list object to
 * a WirelessSensorsAdapter. OnStatus and OnExtStatus then edit entries of the list in place on the
 * UI thread and ask the adapter to redraw. A temperature of -273 and a humidity of 255 mark a
 * missing reading, which the adapter shows greyed out. A closed connection finishes the activity.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using DraviNor.Model;
using Android.Widget;
using System.Collections.Generic;
using System.Linq;
using DraviNor.Model.Beans;

namespace DraviNor.Droid
{
    [Activity(Label = "@string/wireless_sensors_activity_title", ScreenOrientation = ScreenOrientation.Behind, Theme = "@android:style/Theme.Material")]
    public class WirelessSensorsActivity : NeoActivity
    {
        /// <summary>
        /// Read from the launching Intent, like menuItemId; each falls back to 0 when the extra is
        /// absent.
        /// </summary>
        int siteId;
        int menuItemId;
        /// <summary>
        /// Shared with the adapter by reference, so in-place edits appear after
        /// NotifyDataSetChanged; null until OnCreate assigns it, which the status handlers check.
        /// </summary>
        List<WirelessSensor> sensors;

        ListView sensorsList;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.ActionBar.SetHomeButtonEnabled(true);
            this.ActionBar.SetDisplayHomeAsUpEnabled(true);

            siteId = Intent.GetIntExtra("siteId", 0);
            menuItemId = Intent.GetIntExtra("menuItemId", 0);

            SetContentView(Resource.Layout.wsensors_list);

            sensorsList = FindViewById<ListView>(Resource.Id.reg_list);

            // The menu item supplies the sensor-set ids used to pick which sensors to list.
            MenuItem item = Database.Instance.GetMenuItem(menuItemId);

            if(Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
            {
                sensors = new List<WirelessSensor>();

                // Temperature sensors are added first, each unselected.
                foreach(Sensor tem in Database.Instance.GetSetSensors(siteId, item.TempSensorSetId, (int)Sensor.Types.Temperature).ToList())
                {
                    sensors.Add(new WirelessSensor() { Site = siteId, Type = tem.Type, Name = tem.Name, No = tem.No, Selected = false });
                }

                // A humidity sensor is added only if no entry with its No exists yet, so a shared
                // number keeps just the temperature entry. Example: temperature Nos 1 and 2 with
                // humidity Nos 2 and 3 give entries 1 and 2 (temperature) and 3 (humidity).
                foreach(Sensor hum in Database.Instance.GetSetSensors(siteId, item.HumiditySensorSetId, (int)Sensor.Types.Humidity).ToList())
                {
                    WirelessSensor temp = sensors.Where(x => (x.No == hum.No)).FirstOrDefault();

                    if (temp == null)
                    {
                        sensors.Add(new WirelessSensor() { Site = siteId, Type = hum.Type, Name = hum.Name, No = hum.No, Selected = false });
                    }
                }
            }
            else
            {
                sensors = Database.Instance.GetSetWirelessSensors(siteId, item.WirelessSensorSetId).ToList();
            }

            // The adapter receives the device type once and uses it to choose the row layout.
            sensorsList.Adapter = new WirelessSensorsAdapter(this, sensors, Con.RemoteDeviceType);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                // The action-bar home button closes this screen instead of navigating up.
                case Android.Resource.Id.Home:

                    Finish();

                    return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// When the site connection closes, the screen is finished after the base handling runs.
        /// </summary>
        protected override void OnClosed(Site site, int reason)
        {
            base.OnClosed(site, reason);

            Finish();
        }

        public override void OnStatus(Site site, NeoModel model)
        {
            base.OnStatus(site, model);

            RunOnUiThread(() =>
            {
                // Acts only for Neo devices, when both sensor arrays are present and the list has
                // been built; the whole update runs on the UI thread because it mutates the
                // adapter's data.
                if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo && model.WiredHumSensors != null && model.TempSensors != null && sensors != null)
                {
                    // Wired humidity sensors are matched by No alone; after s.Copy(temp), an entry
                    // that is unavailable or disconnected gets the 255 humidity marker.
                    foreach (WirelessSensor s in model.WiredHumSensors)
                    {
                        WirelessSensor temp = sensors.Where(x => (x.No == s.No)).FirstOrDefault();

                        if (temp != null)
                        {
                            s.Copy(temp);

                            if (!temp.Available || !temp.Connected)
                            {
                                temp.Humidity = 255;
                            }
                        }
                    }

                    foreach (Sensor s in model.TempSensors)
                    {
                        WirelessSensor temp = sensors.Where(x => (x.No == s.No)).FirstOrDefault();

                        if(temp != null)
                        {
                            temp.Temperature = s.Value;

                            // Absence or Fail replaces the reading with the -273 marker.
                            if(s.State == (int)Sensor.States.Absence || s.State == (int)Sensor.States.Fail)
                            {
                                temp.Temperature = -273;
                            }

                            // Available and Connected are only raised here, never cleared, so a
                            // flag already true stays true. Example: State Fail sets Available
                            // true but leaves Connected false, and a Value of -273 or lower also
                            // keeps Connected false.
                            if(!temp.Available)
                            {
                                temp.Available = !(s.State == (int)Sensor.States.Absence);
                            }

                            if(!temp.Connected)
                            {
                                temp.Connected = !(s.State == (int)Sensor.States.Absence || s.State == (int)Sensor.States.Fail || s.Value <= -273);
                            }
                        }
                    }

                    ((sensorsList.Adapter as WirelessSensorsAdapter) as BaseAdapter).NotifyDataSetChanged();
                }
            });
        }

        /// <summary>
        /// Does nothing until OnCreate has built the list; the update itself is posted to the UI
        /// thread.
        /// </summary>
        public override void OnExtStatus(Site site, NeoModelExt model)
        {
            if(sensors != null)
            {
                RunOnUiThread(() =>
                {
                    if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
                    {
                        if (model.TempSensors != null)
                        {
                            foreach (Sensor s in model.TempSensors)
                            {
                                // Neo64 entries are matched on both Type and No, so a reading
                                // updates only an entry created from a sensor of the same type.
                                WirelessSensor temp = sensors.Where(x => (x.Type == s.Type) && (x.No == s.No)).FirstOrDefault();

                                if (temp != null)
                                {
                                    // Fail still counts as available but not connected; both
                                    // cases fall into the marker reset below.
                                    temp.Available = s.State == (int)Sensor.States.Ok || s.State == (int)Sensor.States.Fail;
                                    temp.Connected = s.State == (int)Sensor.States.Ok;

                                    if (s.Type == (int)Sensor.Types.Temperature)
                                    {
                                        temp.Temperature = s.Value;
                                    }

                                    if (!temp.Available || !temp.Connected)
                                    {
                                        temp.Humidity = 255;
                                        temp.Temperature = -273;
                                    }
                                }
                            }

                            ((sensorsList.Adapter as WirelessSensorsAdapter) as BaseAdapter).NotifyDataSetChanged();
                        }
                        else
                        {
                            // With no temperature array, every entry numbered above 1 gets the
                            // -273 marker; entries 0 and 1 keep their last value.
                            foreach (WirelessSensor s in sensors)
                            {
                                if(s.No > 1)
                                {
                                    s.Temperature = -273;
                                }
                            }

                            ((sensorsList.Adapter as WirelessSensorsAdapter) as BaseAdapter).NotifyDataSetChanged();
                        }

                        if (model.HumiditySensors != null)
                        {
                            foreach (Sensor s in model.HumiditySensors)
                            {
                                // Humidity readings follow the same rules as temperatures: Ok or
                                // Fail counts as available, only Ok as connected, and either flag
                                // false resets both markers.
                                WirelessSensor temp = sensors.Where(x => (x.Type == s.Type) && (x.No == s.No)).FirstOrDefault();

                                if (temp != null)
                                {
                                    temp.Available = s.State == (int)Sensor.States.Ok || s.State == (int)Sensor.States.Fail;
                                    temp.Connected = s.State == (int)Sensor.States.Ok;

                                    if (s.Type == (int)Sensor.Types.Humidity)
                                    {
                                        // The value is cast to byte for the Humidity field, where
                                        // 255 is reserved as the no-reading marker.
                                        temp.Humidity = (byte)s.Value;
                                    }

                                    if (!temp.Available || !temp.Connected)
                                    {
                                        temp.Humidity = 255;
                                        temp.Temperature = -273;
                                    }
                                }
                            }

                            ((sensorsList.Adapter as WirelessSensorsAdapter) as BaseAdapter).NotifyDataSetChanged();
                        }
                        else
                        {
                            // With no humidity array, entries numbered above 1 get the 255 marker
                            // and the rest keep their values.
                            foreach (WirelessSensor s in sensors)
                            {
                                if (s.No > 1)
                                {
                                    s.Humidity = 255;
                                }
                            }

                            ((sensorsList.Adapter as WirelessSensorsAdapter) as BaseAdapter).NotifyDataSetChanged();
                        }
                    }
                    else
                    {
                        if(model.WirelessSensors != null)
                        {
                            foreach (WirelessSensor s in model.WirelessSensors)
                            {
                                if (s != null)
                                {
                                    // Incoming wireless numbers are offset by 2 from list numbers:
                                    // incoming No 0 updates list entry 2 and No 1 updates entry 3.
                                    WirelessSensor temp = sensors.Where(x => (x.No == s.No + 2)).FirstOrDefault();

                                    if (temp != null)
                                    {
                                        s.Copy(temp);

                                        // After s.Copy(temp), an entry that is unavailable or
                                        // disconnected has both readings reset to their markers.
                                        if (!temp.Available || !temp.Connected)
                                        {
                                            temp.Humidity = 255;
                                            temp.Temperature = -273;
                                        }
                                    }
                                }
                            }

                            ((sensorsList.Adapter as WirelessSensorsAdapter) as BaseAdapter).NotifyDataSetChanged();
                        }
                        else
                        {
                            // Without wireless data, every entry above No 1 gets both markers at
                            // once.
                            foreach (WirelessSensor s in sensors)
                            {
                                if (s.No > 1)
                                {
                                    s.Humidity = 255;
                                    s.Temperature = -273;
                                }
                            }

                            ((sensorsList.Adapter as WirelessSensorsAdapter) as BaseAdapter).NotifyDataSetChanged();
                        }
                    }
                });
            }
        }
    }
}
