/*
 * Shows one kind of wireless sensor for a site and refreshes the readings from extended status
 * updates. OnCreate reads the site id, menu item id and sensor type from the intent, loads the
 * matching sensors from the database and passes them to SensorsAdapter. OnExtStatus picks the
 * model's sensor array for the same type, copies state and value into the loaded entries by sensor
 * number, and refreshes the list. The screen closes when the site connection closes.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DraviNor.Droid
{
    [Activity(Label = "@string/wireless_sensors_activity_title", Theme = "@android:style/Theme.Material", ScreenOrientation = ScreenOrientation.Behind)]
    public class SensorsActivity : NeoActivity
    {
        public MenuItem Item;
        private int siteId;
        private int menuItemId;
        /// <summary>
        /// Sensor type code from the intent's "type" extra. It selects both the database query in
        /// OnCreate and the status array in OnExtStatus, so those two switches must stay in step.
        /// </summary>
        public byte Type;
        private List<Sensor> sensors;
        private ListView sensorsList;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            siteId = Intent.GetIntExtra("siteId", 0);
            menuItemId = Intent.GetIntExtra("menuItemId", 0);
            Type = (byte)Intent.GetIntExtra("type", 0);

            SetContentView(Resource.Layout.sensors_layout);

            sensorsList = FindViewById<ListView>(Resource.Id.sensors_list);

            Item = Database.Instance.GetMenuItem(menuItemId);
            // Types 2-5 load a sensor set, 6 and 7 the site's single sensor of that type; unknown
            // types leave sensors null.
            switch (Type)
            {
                // Types 2 to 5 read the sensor set id from the matching field of the menu item and
                // set a type-specific title. Types 6 and 7 keep the default activity title.
                case 2:
                    sensors = Database.Instance.GetSetSensors(siteId, Item.TempSensorSetId, 2).ToList();
                    Title = GetString(Resource.String.temp_sensors_name);
                    break;
                case 3:
                    sensors = Database.Instance.GetSetSensors(siteId, Item.HumiditySensorSetId, 3).ToList();
                    Title = GetString(Resource.String.humidity_sensors_name);
                    break;
                case 4:
                    sensors = Database.Instance.GetSetSensors(siteId, Item.Co2SensorSetId, 4).ToList();
                    Title = GetString(Resource.String.co2_sensors_name);
                    break;
                case 5:
                    sensors = Database.Instance.GetSetSensors(siteId, Item.HvocSensorSetId, 5).ToList();
                    Title = GetString(Resource.String.hvoc_sensors_name);
                    break;
                case 6:
                case 7:
                    // The byte type is passed straight through as the sensor kind for the query.
                    sensors = Database.Instance.GetSiteSensors(siteId, Type).ToList();
                    break;
                default:
                    break;
            }
            // The adapter may get a null list here when the type is unknown.
            sensorsList.Adapter = new SensorsAdapter(this, sensors);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // No menu is inflated, so only the action bar's home button is handled below.
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        protected override void OnClosed(Site site, int reason)
        {
            base.OnClosed(site, reason);

            Finish();
        }

        public override void OnStatus(Site site, NeoModel model)
        {
            // Basic status goes to the base class only. The readings on this screen come from
            // extended status.
            base.OnStatus(site, model);
        }

        public override void OnExtStatus(Site site, NeoModelExt model)
        {
            // With no list loaded (an unknown type), extended status is ignored.
            if (sensors != null)
            {
                RunOnUiThread(() =>
                {
                    Sensor[] sensorsModel = null;
                    // Type 6 reads Pm25Sensors and type 7 reads Pm10Sensors. Any type not listed
                    // leaves sensorsModel null.
                    switch (Type)
                    {
                        case 2:
                            sensorsModel = model.TempSensors;
                            break;
                        case 3:
                            sensorsModel = model.HumiditySensors;
                            break;
                        case 4:
                            sensorsModel = model.Co2Sensors;
                            break;
                        case 5:
                            sensorsModel = model.HvocSensors;
                            break;
                        case 7:
                            sensorsModel = model.Pm10Sensors;
                            break;
                        case 6:
                            sensorsModel = model.Pm25Sensors;
                            break;
                    }

                    // When the model has an array for this type, each reported sensor updates the
                    // loaded entry with the same number. Reported numbers with no loaded entry are
                    // skipped.
                    if (sensorsModel != null)
                    {
                        foreach (var sensor in sensorsModel)
                        {
                            var s = sensors.Where(x => x.No == sensor.No).FirstOrDefault();
                            if (s != null)
                            {
                                s.State = sensor.State;
                                s.Value = sensor.Value;

                            }
                        }

                        (sensorsList.Adapter as SensorsAdapter).NotifyDataSetChanged();
                    }
                    else
                    {
                        // Without an array for the type, every loaded sensor numbered above 1 gets
                        // State 2, and lower numbers keep their last state. For example, with Nos
                        // 1, 2 and 3, only 2 and 3 change.
                        foreach (var s in sensors)
                        {
                            if (s.No > 1)
                            {
                                s.State = 2;
                            }
                        }
                        (sensorsList.Adapter as SensorsAdapter).NotifyDataSetChanged();
                    }
                });
            }
        }
    }
}
