/*
 * Binds a list of sensor beans to the rows of a list in a SensorsActivity. GetView inflates a
 * sensor_view row or reuses one, then sets the state marker, the name, an icon and a value text.
 * The icon and the unit come from the activity's Type rather than from each sensor, so all rows
 * drawn at one time share them. The number of decimals comes from the activity's Item. The list is
 * kept by reference, so changes the caller makes to it show up the next time the rows are drawn.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace DraviNor.Droid {

	public class SensorsAdapter : BaseAdapter<Model.Beans.Sensor> {
		List<Model.Beans.Sensor> sensors;
		/// <summary>
		/// The owning activity supplies the layout inflater, the Type that picks the icon and the
		/// unit, Item.NoOfDecimalPlaces for formatting, and the placeholder string.
		/// </summary>
		SensorsActivity context;

		public SensorsAdapter(SensorsActivity context, List<Model.Beans.Sensor> sensors) {
			this.context = context; this.sensors = sensors;
		}

		public override int Count => sensors.Count;

		public override Model.Beans.Sensor this[int position] => sensors[position];

		/// <summary>
		/// The item id is just the row position, so ids are not stable across changes to the list.
		/// </summary>
		public override long GetItemId(int position) => position;

		public override View GetView(int position, View convertView, ViewGroup parent) {
			View view = convertView;
			// A recycled row arrives as convertView and a new row is inflated only when there is
			// none. Every field below is therefore set on each call, which overwrites what the
			// previous row left behind.
			if (view == null)
				view = context.LayoutInflater.Inflate(Resource.Layout.sensor_view, null);

			// The marker is shown for any State other than 0. Otherwise it is Invisible rather
			// than Gone, so it keeps its space in the row.
			view.FindViewById<ImageView>(Resource.Id.sensor_no).Visibility = sensors[position].State != 0 ? ViewStates.Visible : ViewStates.Invisible;
			view.FindViewById<ImageView>(Resource.Id.sensor_no).SetImageResource(Resource.Drawable.no_yellow);
			view.FindViewById<TextView>(Resource.Id.sensor_name).Text = sensors[position].Name;
			var imageView = view.FindViewById<ImageView>(Resource.Id.sensor_type);

			// The switch has no default branch, so for a Type outside these six the icon stays as
			// the inflated or recycled row already had it.
			switch (context.Type) {
				case (byte)Model.Beans.Sensor.Types.Temperature:
					imageView.SetImageResource(Resource.Drawable.sensor_temperature);
					break;
				case (byte)Model.Beans.Sensor.Types.Humidity:
					imageView.SetImageResource(Resource.Drawable.sensor_humidity);
					break;
				case (byte)Model.Beans.Sensor.Types.Co2:
					imageView.SetImageResource(Resource.Drawable.sensor_co2);
					break;
				case (byte)Model.Beans.Sensor.Types.Hvoc:
					imageView.SetImageResource(Resource.Drawable.sensor_tvoc);
					break;
				case (byte)Model.Beans.Sensor.Types.Pm10:
					imageView.SetImageResource(Resource.Drawable.sensor_pm10);
					break;
				case (byte)Model.Beans.Sensor.Types.Pm25:
					imageView.SetImageResource(Resource.Drawable.sensor_pm10);
					break;
			}

			// An Absence state gets gray placeholder text. Any other state gets white text and a
			// value formatted according to Type.
			if (sensors[position].State != (byte)Model.Beans.Sensor.States.Absence) {
				view.FindViewById<TextView>(Resource.Id.sensor_value).SetTextColor(Android.Graphics.Color.White);
				var x = view.FindViewById<TextView>(Resource.Id.sensor_value);
				switch (context.Type) {
					case (byte)Model.Beans.Sensor.Types.Temperature:
						// A temperature at or below -273.0, or a humidity at or below -999.0,
						// shows the placeholder instead of a number. Example: with
						// NoOfDecimalPlaces 1 the format is "{0:N1} °C", so 21.456 becomes "21.5
						// °C", using the group and decimal separators of the current culture.
						if (sensors[position].Value > -273.0F)
							x.Text = string.Format("{0:N" + context.Item.NoOfDecimalPlaces + "} °C", sensors[position].Value);
						else
							x.Text = context.GetString(Resource.String.cursor_);
						break;
					case (byte)Model.Beans.Sensor.Types.Humidity:
						if (sensors[position].Value > -999.0F)
							x.Text = string.Format("{0:N" + context.Item.NoOfDecimalPlaces + "} %", sensors[position].Value);
						else
							x.Text = context.GetString(Resource.String.cursor_);
						break;
					case (byte)Model.Beans.Sensor.Types.Co2:
						// The remaining types format the value with no lower-bound check.
						x.Text = string.Format("{0:N" + context.Item.NoOfDecimalPlaces + "} ppm", sensors[position].Value); break;
					case (byte)Model.Beans.Sensor.Types.Hvoc:
						x.Text = string.Format("{0:N" + context.Item.NoOfDecimalPlaces + "} ppb", sensors[position].Value); break;
					case (byte)Model.Beans.Sensor.Types.Pm25:
						x.Text = string.Format("{0:N" + context.Item.NoOfDecimalPlaces + "} µg/m3", sensors[position].Value); break;
					case (byte)Model.Beans.Sensor.Types.Pm10:
						x.Text = string.Format("{0:N" + context.Item.NoOfDecimalPlaces + "} µg/m3", sensors[position].Value); break;
				}
			}
			else {
				view.FindViewById<TextView>(Resource.Id.sensor_value).SetTextColor(Android.Graphics.Color.Gray);
				view.FindViewById<TextView>(Resource.Id.sensor_value).Text = context.GetString(Resource.String.cursor_);
			}
			return view;
		}
	}
}
