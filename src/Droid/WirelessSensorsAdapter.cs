/*
 * Binds the sensor list to list rows, choosing the row layout by device type. Neo64 rows show one
 * value per sensor, chosen by its Type with a matching icon; rows for other devices show both a
 * temperature and a humidity column. In both layouts an offline image is visible when the sensor
 * is disconnected or unavailable, its drawable is the battery image for numbers above 1 and the
 * wired image otherwise, and a marker value is replaced by a grey placeholder string. The list is
 * held by reference, so its owner edits it and calls NotifyDataSetChanged to refresh.
 */
using System.Collections.Generic;

using Android.App;
using Android.Views;
using Android.Widget;
using Android.Content;

using DraviNor.Model;
using DraviNor.Model.Beans;
using Android.Graphics;

namespace DraviNor.Droid
{
    public class WirelessSensorsAdapter : BaseAdapter<WirelessSensor>
    {
        /// <summary>
        /// The same list object the activity mutates; Count and the indexer read it live.
        /// </summary>
        List<WirelessSensor> sensors;
        Activity context;
        /// <summary>
        /// Fixed at construction; GetView uses it to pick both the layout and which values to show.
        /// </summary>
        SiteConnection.RemoteDeviceTypes deviceType;

        public WirelessSensorsAdapter(Activity context, List<WirelessSensor> sensors, SiteConnection.RemoteDeviceTypes deviceType) : base()
        {
            this.context = context;
            this.sensors = sensors;
            this.deviceType = deviceType;
        }

        public override int Count
        {
            get { return sensors.Count; }
        }

        public override WirelessSensor this[int position]
        {
            get
            {
                return sensors[position];
            }
        }

        /// <summary>
        /// The id is the row position itself.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            View view = convertView;

            // A recycled convertView is reused without checking its layout, which works because
            // deviceType never changes for this adapter, so every recycled row comes from the same
            // layout.
            if (deviceType == SiteConnection.RemoteDeviceTypes.Neo64)
            {
                if(view == null)
                {
                    view = context.LayoutInflater.Inflate(Resource.Layout.wsensors_list_item_64, null);
                }

                view.FindViewById<ImageView>(Resource.Id.wsensor_offline).Visibility = !sensors[position].Connected || !sensors[position].Available ? ViewStates.Visible : ViewStates.Invisible;
                // Sensor numbers above 1 get the battery image, numbers 0 and 1 the wired image.
                view.FindViewById<ImageView>(Resource.Id.wsensor_offline).SetImageResource(sensors[position].No > 1 ? Resource.Drawable.bateria : Resource.Drawable.wired);
                view.FindViewById<TextView>(Resource.Id.wsensor_name).Text = sensors[position].Name;

                ImageView value_icon = view.FindViewById<ImageView>(Resource.Id.wsensor_value_icon);

                if (sensors[position].Type == (int)Sensor.Types.Temperature)
                {
                    value_icon.SetImageResource(Resource.Drawable.temperature);

                    // A temperature of -273 or below is treated as missing and shows the
                    // placeholder in grey.
                    if (sensors[position].Temperature > -273)
                    {
                        view.FindViewById<TextView>(Resource.Id.wsensor_value).SetTextColor(Color.White);
                        view.FindViewById<TextView>(Resource.Id.wsensor_value).Text = sensors[position].TemperatureStr;
                    }
                    else
                    {
                        view.FindViewById<TextView>(Resource.Id.wsensor_value).SetTextColor(Color.Gray);
                        view.FindViewById<TextView>(Resource.Id.wsensor_value).Text = context.GetString(Resource.String.str_uint_none);
                    }
                }
                else
                {
                    value_icon.SetImageResource(Resource.Drawable.humidity);

                    // Only exactly 255 means a missing humidity; any other value is shown in
                    // white.
                    if (sensors[position].Humidity != 255)
                    {
                        view.FindViewById<TextView>(Resource.Id.wsensor_value).SetTextColor(Color.White);
                        view.FindViewById<TextView>(Resource.Id.wsensor_value).Text = sensors[position].HumidityStr;
                    }
                    else
                    {
                        view.FindViewById<TextView>(Resource.Id.wsensor_value).SetTextColor(Color.Gray);
                        view.FindViewById<TextView>(Resource.Id.wsensor_value).Text = context.GetString(Resource.String.str_uint_none);
                    }
                }
            }
            else
            {
                if(view == null)
                {
                    view = context.LayoutInflater.Inflate(Resource.Layout.wsensors_list_item, null);
                }

                view.FindViewById<ImageView>(Resource.Id.wsensor_offline).Visibility = !sensors[position].Connected || !sensors[position].Available ? ViewStates.Visible : ViewStates.Invisible;
                view.FindViewById<ImageView>(Resource.Id.wsensor_offline).SetImageResource(sensors[position].No > 1 ? Resource.Drawable.bateria : Resource.Drawable.wired);
                view.FindViewById<TextView>(Resource.Id.wsensor_name).Text = sensors[position].Name;

                // Both columns are filled for every sensor, each independently falling back to the
                // grey placeholder on its own marker.
                if (sensors[position].Temperature > -273)
                {
                    view.FindViewById<TextView>(Resource.Id.wsensor_temp).SetTextColor(Color.White);
                    view.FindViewById<TextView>(Resource.Id.wsensor_temp).Text = sensors[position].TemperatureStr;
                }
                else
                {
                    view.FindViewById<TextView>(Resource.Id.wsensor_temp).SetTextColor(Color.Gray);
                    view.FindViewById<TextView>(Resource.Id.wsensor_temp).Text = context.GetString(Resource.String.str_uint_none);
                }

                if (sensors[position].Humidity != 255)
                {
                    view.FindViewById<TextView>(Resource.Id.wsensor_hum).SetTextColor(Color.White);
                    view.FindViewById<TextView>(Resource.Id.wsensor_hum).Text = sensors[position].HumidityStr;
                }
                else
                {
                    view.FindViewById<TextView>(Resource.Id.wsensor_hum).SetTextColor(Color.Gray);
                    view.FindViewById<TextView>(Resource.Id.wsensor_hum).Text = context.GetString(Resource.String.str_uint_none);
                }
            }

            return view;
        }
    }
}
