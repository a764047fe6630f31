/*
 * Links a button to a thermostat when ThresholdNo is 0, and to a temperature threshold otherwise.
 * A tap opens ThermostatActivity or TempThresholdsActivity with the matching indexes. Instead, it
 * shows an alert when the thermostat is disabled or the sensor state is not 0. Status updates dim
 * the button for the same conditions, and extended status shows a small relay icon at the image's
 * bottom-right while the thermostat's real state is on. Neo64 data is indexed by TempSensorNo;
 * other devices use top-level config and derive the sensor from ThresholdNo. In the widget editor
 * both updates reset icon and dimming.
 */
using DraviNor.Model;
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DraviNor.Model.Beans;
using static DraviNor.Model.NeoModelExt;

namespace DraviNor.Droid.Widgets
{
    /// <summary>
    /// Сенсор ОС
    /// </summary>
    public class ThermostatWidget : ButtonWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_type_thermo);

        /// <summary>
        /// Relay indicator over the button image, hidden until extended status reports the
        /// thermostat's real state as on.
        /// </summary>
        private readonly ImageView onRelImage;

        /// <summary>
        /// Side of the relay indicator is 15% of ImageSize, truncated to an int; ImageSize 200
        /// gives 30.
        /// </summary>
        protected int SatelliteSize => (int) (ImageSize * 0.15);

        public override (int, int, int)[] Icons => new[]
        {
            (Resource.Drawable.button_thermo, Resource.Drawable.button_thermo_informer, Resource.Drawable.button_thermo_settings)
        };

        public ThermostatWidget(Context context, Model.Beans.MenuItem item) : base(context, item)
        {
            FrameLayout.LayoutParams lpRel = new FrameLayout.LayoutParams(SatelliteSize, SatelliteSize)
            {
            };
            // (WidgetWidth + ImageSize) / 2 is the right edge and (WidgetHeight + ImageSize) / 2
            // the bottom edge of an ImageSize box centred in the widget; subtracting SatelliteSize
            // keeps the icon inside that corner, e.g. width 300, ImageSize 200 gives left margin
            // 250 - 30 = 220.
            lpRel.SetMargins((item.WidgetWidth + ImageSize) / 2 - SatelliteSize, (item.WidgetHeight + ImageSize) / 2 - SatelliteSize, 0, 0);
            onRelImage = new ImageView(context)
            {
                LayoutParameters = lpRel,
                Visibility = ViewStates.Invisible
            };
            onRelImage.SetBackgroundResource(Resource.Drawable.onrelicon);
            onRelImage.Visibility = ViewStates.Invisible;
            AddView(onRelImage);
        }

        protected override void OnClick()
        {
            if (Ctx is IWidgetMenu)
            {
                // A non-zero ThresholdNo selects the temperature-threshold path below.
                if (Item.ThresholdNo == 0) //ОС
                {
                    if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
                    {
                        // Neo64 keeps one Thermostat per index in config; with no config, th is
                        // null and the alert is shown.
                        Thermostat th = Con.LastConfig?.thermostats[Item.TempSensorNo];
                        if (th != null && th.th_en)
                        {
                            Intent intent = new Intent(Ctx, typeof(ThermostatActivity));
                            intent.PutExtra("itemId",       Item.Id);
                            intent.PutExtra("thermostatId", Item.TempSensorNo);
                            // The activity receives the inner and outer sensor numbers from this
                            // thermostat's config, not from the item.
                            intent.PutExtra("innerSensorNo", th.th_isens);
                            intent.PutExtra("outerSensorNo", th.th_esens);
                            Ctx.StartActivity(intent);
                        }
                        else
                            new AlertDialog.Builder(Context)
                                .SetPositiveButton(Ctx.GetString(Resource.String.ok), (s, a) => { })
                                .SetMessage(Ctx.GetString(Resource.String.button_checking2))
                                .SetTitle(Ctx.GetString(Resource.String.sensorfault))
                                .Show();
                    }
                    else
                    {
                        // Other device types use one thermostat, so thermostatId is 0 and the
                        // sensor numbers come from the top-level config fields.
                        if (Con.LastConfig != null && Con.LastConfig.th_en)
                        {
                            Intent intent = new Intent(Ctx, typeof(ThermostatActivity));
                            intent.PutExtra("itemId", Item.Id);
                            intent.PutExtra("thermostatId", 0);
                            intent.PutExtra("innerSensorNo", Con.LastConfig.th_isens);
                            intent.PutExtra("outerSensorNo", Con.LastConfig.th_esens);
                            Ctx.StartActivity(intent);
                        }
                        else
                            new AlertDialog.Builder(Context)
                                .SetPositiveButton(Ctx.GetString(Resource.String.ok), (s, a) => { })
                                .SetMessage(Ctx.GetString(Resource.String.button_checking2))
                                .SetTitle(Ctx.GetString(Resource.String.sensorfault))
                                .Show();
                    }
                }
                else
                {
                    if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
                    {
                        // Neo64 sensor state comes from the extended status, indexed by
                        // TempSensorNo.
                        Sensor sensor = Con.LastExtStatus.TempSensors[Item.TempSensorNo];

                        // State 0 opens the threshold editor, 1 shows the no-connection message,
                        // and any other value shows the checking message.
                        if (sensor.State == 0)
                        {
                            Intent intent = new Intent(Ctx, typeof(TempThresholdsActivity));
                            intent.PutExtra("siteId", Item.Site);
                            intent.PutExtra("sensorNo", Item.TempSensorNo);
                            intent.PutExtra("thresholdNo", Item.ThresholdNo);
                            intent.PutExtra("noOfDecimalPlaces", (int)Item.NoOfDecimalPlaces);
                            Ctx.StartActivity(intent);
                        }
                        else if (sensor.State == 1)
                            new AlertDialog.Builder(Context)
                                .SetPositiveButton(Ctx.GetString(Resource.String.ok), (s, a) => { })
                                .SetMessage(Ctx.GetString(Resource.String.button_noconnection2))
                                .SetTitle(Ctx.GetString(Resource.String.sensorfault))
                                .Show();
                        else
                            new AlertDialog.Builder(Context)
                                .SetPositiveButton(Ctx.GetString(Resource.String.ok), (s, a) => { })
                                .SetMessage(Ctx.GetString(Resource.String.button_checking1))
                                .SetTitle(Ctx.GetString(Resource.String.sensorfault))
                                .Show();
                    }
                    else
                    {
                        // Thresholds 1 to 3 map to sensor 0 and every other threshold number to
                        // sensor 1; e.g. ThresholdNo 4 reads TempSensors[1].
                        int Sno = Item.ThresholdNo == 1 || Item.ThresholdNo == 2 || Item.ThresholdNo == 3 ? 0 : 1;



                        if (Con.LastStatus.TempSensors[Sno].State == 0)
                        {
                            // Unlike the Neo64 path, no sensorNo extra is passed here.
                            Intent intent = new Intent(Ctx, typeof(TempThresholdsActivity));
                            intent.PutExtra("siteId", Item.Site);
                            intent.PutExtra("thresholdNo", Item.ThresholdNo);
                            intent.PutExtra("noOfDecimalPlaces", (int)Item.NoOfDecimalPlaces);

                            Ctx.StartActivity(intent);
                        }
                        else if (Con.LastStatus.TempSensors[Sno].State == 1)
                            new AlertDialog.Builder(Context)
                                .SetPositiveButton(Ctx.GetString(Resource.String.ok), (s, a) => { })
                                .SetMessage(Ctx.GetString(Resource.String.button_noconnection2))
                                .SetTitle(Ctx.GetString(Resource.String.sensorfault))
                                .Show();
                        else
                            new AlertDialog.Builder(Context)
                                .SetPositiveButton(Ctx.GetString(Resource.String.ok), (s, a) => { })
                                .SetMessage(Ctx.GetString(Resource.String.button_checking1))
                                .SetTitle(Ctx.GetString(Resource.String.sensorfault))
                                .Show();
                    }
                }
            }
        }

        public override void OnExtStatus(Model.Site site, NeoModelExt model)
        {
            // The editor preview ignores live data: the relay icon is hidden and the dimming is
            // removed.
            if (Ctx is WidgetEditActivity)
            {
                ((Activity) Context).RunOnUiThread(() =>
                {
                    onRelImage.Visibility = ViewStates.Invisible;
                    button.Background.ClearColorFilter();
                    button.Invalidate();
                });

                return;
            }

            // Only thermostat items react to extended status; threshold items are left as they
            // are.
            if (model.Thermostats.Length > 0)
                Activity.RunOnUiThread(() =>
                {
                    if (Item.ThresholdNo == 0) //ОС
                    {
                        if (model.Thermostats != null &&
                            model.Thermostats.Length > Item.TempSensorNo)
                        {
                            // Neo64 reads the thermostat at TempSensorNo; other device types
                            // always read thermostat 0.
                            if (model.Thermostats[Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64 ? Item.TempSensorNo : 0].ThermostatRealState)
                                onRelImage.Visibility = ViewStates.Visible;
                            else
                                onRelImage.Visibility = ViewStates.Invisible;
                        }
                        else
                        {
                            onRelImage.Visibility = ViewStates.Invisible;
                        }
                    }
                });
        }

        public override void OnStatus(Model.Site site, NeoModel model)
        {
            if (Ctx is WidgetEditActivity)
            {
                ((Activity) Context).RunOnUiThread(() =>
                {
                    onRelImage.Visibility = ViewStates.Invisible;

                    button.Background.ClearColorFilter();
                    button.Invalidate();
                });

                return;
            }

            // Nothing is redrawn when the status carries no temperature sensors.
            if (model.TempSensors.Count > 0)
            {
                Activity.RunOnUiThread(() =>
                {
                    if (Item.ThresholdNo == 0) //ОС
                    {
                        // On Neo64 this reads the tile's own thermostat flag, as taps do; other
                        // devices use the top-level config flag.
                        if (Con.LastConfig != null &&
                            (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64
                                ? Con.LastConfig.thermostats[Item.TempSensorNo].th_en
                                : Con.LastConfig.th_en))
                        {
                            // Enabled, so any dimming left from an earlier update is removed.
                            button.Background.ClearColorFilter();
                            button.Invalidate();
                        }
                        else
                        {
                            // Black at alpha 150 of 255 with SrcAtop tints only the drawn pixels
                            // of the background, and Invalidate makes the change visible.
                            button.Background.SetColorFilter(new Color(0, 0, 0, 150), PorterDuff.Mode.SrcAtop);
                            button.Invalidate();
                        }
                    }
                    else
                    {
                        // Same threshold-to-sensor mapping as in OnClick.
                        int Sno = Item.ThresholdNo == 1 || Item.ThresholdNo == 2 || Item.ThresholdNo == 3 ? 0 : 1;

                        // Neo64 takes the state from the connection's last extended status rather
                        // than this model, and stays dimmed while that status is null.
                        if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64
                                ? Con.LastExtStatus != null && Con.LastExtStatus.TempSensors[Item.TempSensorNo].State == 0
                                : model.TempSensors[Sno].State == 0)
                        {
                            button.Background.ClearColorFilter();
                            button.Invalidate();
                        }
                        else
                        {
                            button.Background.SetColorFilter(new Color(0, 0, 0, 150), PorterDuff.Mode.SrcAtop);
                            button.Invalidate();
                        }
                    }
                });
            }
        }
    }
}
