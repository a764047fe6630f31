/*
 * Opens the humidity-threshold editor for a configured sensor, or uses a dialog to explain why it
 * cannot, and dims the button while the matching wired sensor is unusable. OnClick checks the last
 * status held by the connection. On Neo64 it reads the extended status' humidity sensor entry; on
 * other device types it reads one of two wired sensors chosen from ThresholdNo. OnStatus
 * recomputes the same wired-sensor choice on each status update to set or clear a dark filter.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using DraviNor.Model;
using DraviNor.Model.Beans;
using static Android.App.AlertDialog;

namespace DraviNor.Droid.Widgets
{
    public class HumidityThresholdsWidget : ButtonWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.lbl_widget_humidity_thresholds);

        public override (int, int,int)[] Icons => new[] {
            (Resource.Drawable.ui_button_humidity_thresholds_on, Resource.Drawable.ui_button_humidity_thresholds_on_tap, Resource.Drawable.ui_button_humidity_transitition)
        };

        public HumidityThresholdsWidget(Context context, MenuItem item)
            : base(context, item)
        {
        }

        /// <summary>
        /// Nothing happens unless the context implements IWidgetMenu.
        /// </summary>
        protected override void OnClick()
        {
            if (Ctx is IWidgetMenu menuUi)
            {
                if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
                {
                    // HumiditySensorNo must be a valid index into LastExtStatus.HumiditySensors.
                    var humSensor = Con.LastExtStatus.HumiditySensors[Item.HumiditySensorNo];
                    if (humSensor.State == (byte)Sensor.States.Ok)
                    {
                        // Only this Neo64 path passes sensorNo; the wired path sends the other
                        // extras without it.
                        var intent = new Intent(Ctx, typeof(HumidityThresholdsActivity));
                        intent.PutExtra("siteId", Item.Site);
                        intent.PutExtra("sensorNo", Item.HumiditySensorNo);
                        intent.PutExtra("thresholdNo", Item.ThresholdNo);
                        intent.PutExtra("noOfDecimalPlaces", (int)Item.NoOfDecimalPlaces);

                        Ctx.StartActivity(intent);
                    }
                    else if (humSensor.State == (byte)Sensor.States.Fail)
                    {
                        // The Fail state reuses the temperature error message.
                        new Builder(Context).SetPositiveButton(Ctx.GetString(Resource.String.lbl_ok),
                        (s, a) =>
                        {
                        }).SetMessage(Ctx.GetString(Resource.String.msg_temperature_error)).SetTitle(Ctx.GetString(Resource.String.lbl_widget_humidity_thresholds)).Show();

                    }
                    else
                    {
                        // Any state other than Ok or Fail is reported as a disabled sensor. The
                        // empty OK handler adds no action beyond the dialog closing.
                        new Builder(Context).SetPositiveButton(Ctx.GetString(Resource.String.lbl_ok),
                        (s, a) =>
                        {
                        }).SetMessage(Ctx.GetString(Resource.String.msg_sensor_disabled)).SetTitle(Ctx.GetString(Resource.String.lbl_widget_humidity_thresholds)).Show();
                    }
                }
                else
                {
                    // Thresholds 0 to 2 belong to wired sensor 0, and every other number,
                    // including negatives, belongs to sensor 1; for example, ThresholdNo 4 reads
                    // WiredHumSensors[1].
                    var sensorIndex = Item.ThresholdNo switch
                    {
                        0 or 1 or 2 => 0,
                        _ => 1,
                    };

                    // The sensor must be both available and connected to open the editor.
                    // Available but disconnected shows the error message, and unavailable shows
                    // the disabled message.
                    if (Con.LastStatus.WiredHumSensors[sensorIndex].Available && Con.LastStatus.WiredHumSensors[sensorIndex].Connected)
                    {
                        var intent = new Intent(Ctx, typeof(HumidityThresholdsActivity));
                        intent.PutExtra("siteId", Item.Site);
                        intent.PutExtra("thresholdNo", Item.ThresholdNo);
                        intent.PutExtra("noOfDecimalPlaces", (int)Item.NoOfDecimalPlaces);

                        Ctx.StartActivity(intent);
                    }
                    else if (Con.LastStatus.WiredHumSensors[sensorIndex].Available && !Con.LastStatus.WiredHumSensors[sensorIndex].Connected)
                    {
                        new Builder(Context).SetPositiveButton(Ctx.GetString(Resource.String.lbl_ok),
                        (s, a) =>
                        {
                        }).SetMessage(Ctx.GetString(Resource.String.msg_temperature_error)).SetTitle(Ctx.GetString(Resource.String.lbl_widget_humidity_thresholds)).Show();

                    }
                    else
                    {
                        new Builder(Ctx).SetPositiveButton(Ctx.GetString(Resource.String.lbl_ok),
                        (s, a) =>
                        {
                        }).SetMessage(Ctx.GetString(Resource.String.msg_sensor_disabled)).SetTitle(Ctx.GetString(Resource.String.lbl_widget_humidity_thresholds)).Show();
                    }


                }
            }
        }

        /// <summary>
        /// Runs on every status update; view changes are posted to the UI thread because Android
        /// views may only be modified there.
        /// </summary>
        public override void OnStatus(Site site, NeoModel model)
        {
            // In the widget editor the button is always shown undimmed and no sensor is consulted.
            if (Ctx is WidgetEditActivity)
            {
                (Context as Activity).RunOnUiThread(() =>
                {
                    if (button != null)
                    {
                        button.Background.ClearColorFilter();
                        button.Invalidate();
                    }
                });

                return;
            }
            

            // When the update contains no wired humidity sensors, the button keeps whatever filter
            // it already had.
            if (model.WiredHumSensors.Count > 0)
            {
                (Ctx as Activity).RunOnUiThread(() =>
                {
                    var sensorIndex = Item.ThresholdNo switch
                    {
                        0 or 1 or 2 => 0,
                        _ => 1,
                    };

                    // Availability is read from Con.LastStatus rather than from the model
                    // argument, using the same ThresholdNo mapping as OnClick.
                    if (Con.LastStatus.WiredHumSensors[sensorIndex].Available && Con.LastStatus.WiredHumSensors[sensorIndex].Connected)
                    {
                        if (button != null)
                        {
                            button.Background.ClearColorFilter();
                            button.Invalidate();
                        }
                    }
                    else
                    {
                        if (button != null)
                        {
                            // Black at alpha 150 of 255 is about 59% opacity; SrcAtop paints it
                            // only over the button's existing pixels, darkening the image without
                            // filling its transparent areas.
                            button.Background.SetColorFilter(new Color(0, 0, 0, 150), PorterDuff.Mode.SrcAtop);
                            button.Invalidate();
                        }
                    }
                });
            }
        }
    }
}
