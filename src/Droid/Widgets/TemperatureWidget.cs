/*
 * Shows one temperature sensor on a button, choosing its layout in the constructor from the item's
 * SensorMode. Mode 0 is a large centred text, mode 1 is a probe icon that opens a sensor list, and
 * modes 2 to 4 are a mode-specific picture with a smaller text below. OnStatus and OnExtStatus
 * feed readings in, each handling a different device type and sensor range. They write text and
 * colour into the shared TextView on the UI thread, then call SetTextSize to fit the text. Inside
 * WidgetEditActivity, both methods show a fixed "20 °C" sample instead of real data.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;
using static DraviNor.Model.SiteConnection;

namespace DraviNor.Droid.Widgets
{
    public class TemperatureWidget : ButtonWidget
    {
        /// <summary>
        /// Created only in the edit activity and in modes 0, 2, 3 and 4. It stays null in mode 1
        /// and in any other mode, which is why most updates check it.
        /// </summary>
        private readonly TextView temp;

        public override string TypeName => Resources.GetString(Resource.String.WidgetTypeTemperature);

        /// <summary>
        /// Five percent of ImageSize; for example, an ImageSize of 200 gives a margin of 10.
        /// </summary>
        protected int TextMargin => (int)(ImageSize * 0.05);
        /// <summary>
        /// Modes 2 to 4 fit the text into 55% of ImageSize because the picture shares the button,
        /// and mode 0 uses 75%. With ImageSize 200 that is 110 versus 150. For any other mode the
        /// size is left as set in the constructor.
        /// </summary>
        public void SetTextSize()
        {
            if(temp != null && (Item.SensorMode == 2 || Item.SensorMode == 3 || Item.SensorMode == 4))
            {
                temp.TextSize = (float)GetFitTextSize(paint, ImageSize * 0.55, temp.Text);
            }
            else if (temp != null && Item.SensorMode == 0)
            {
                temp.TextSize = (float)GetFitTextSize(paint, ImageSize * 0.75, temp.Text);
            }
        }
        public override (int, int, int)[] Icons => new (int, int, int)[] { (Resource.Drawable.in_blue, Resource.Drawable.in_white, Resource.Drawable.in_yellow) };

        public TemperatureWidget(Context context, MenuItem item) : base(context, item)
        {
            // This test comes first, so the edit activity always gets the centred single-line
            // text, whatever the mode.
            if(Context is WidgetEditActivity || item.SensorMode == 0)
            {
                var textParameters = new FrameLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent);
                textParameters.Gravity = Android.Views.GravityFlags.Center;
                temp = new TextView(this.Context)
                {
                    LayoutParameters = textParameters,
                    Visibility = Android.Views.ViewStates.Visible,
                    Text = "",
                    TextSize = 20
                };
                temp.SetTypeface(null, TypefaceStyle.Bold);
                temp.SetTextColor(Color.White);
                // Keeps 20 units clear of the image width, so the text never reaches the button's
                // edges.
                temp.SetMaxWidth(ImageSize - 20);
                temp.SetMaxLines(1);
                temp.Gravity = Android.Views.GravityFlags.CenterHorizontal;
                AddView(temp);
            }
            else if (item.SensorMode == 1)
            {
                var inParameters = new FrameLayout.LayoutParams(ImageInnerSizeSmall, ImageInnerSizeSmall);
                inParameters.Gravity = Android.Views.GravityFlags.Center;
                var inImg = new ImageView(this.Context)
                {
                    LayoutParameters = inParameters,
                };
                inImg.SetBackgroundResource(Resource.Drawable.img_temp_probe);
                AddView(inImg);
            }
            else if(item.SensorMode == 4 || item.SensorMode == 3 || item.SensorMode == 2)
            {
                var imageParameters = new FrameLayout.LayoutParams(ImageInnerSize, ImageInnerSize);
                // The left margin centres the picture horizontally. The top margin uses ImageSize
                // rather than ImageInnerSize, so the picture sits in the upper part of the button.
                imageParameters.SetMargins((item.WidgetWidth - ImageInnerSize) / 2, (item.WidgetHeight - ImageSize) / 2, 0, 0);
                var image = new ImageView(this.Context)
                {
                    LayoutParameters = imageParameters,                    
                };
                image.SetScaleType(ImageView.ScaleType.FitXy);
                if (item.SensorMode == 4)
                {                    
                    image.SetBackgroundResource(Resource.Drawable.img_temp_ext_protect_blue);
                }
                else if(item.SensorMode == 3)
                {
                    image.SetBackgroundResource(Resource.Drawable.img_temp_ext_corrosion_blue);
                }
                else if(item.SensorMode == 2)
                {
                    image.SetBackgroundResource(Resource.Drawable.img_temp_ext_boiler_blue);
                }
                AddView(image);
                var textParameters = new FrameLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, (int)(ImageSize * 0.35));
                // The text starts just below the vertical middle. For example, a WidgetHeight of
                // 200 and an ImageSize of 200 give a top margin of 110 and a text height of 70.
                textParameters.SetMargins(0, item.WidgetHeight / 2 + TextMargin, 0, 0);
                temp = new TextView(this.Context)
                {
                    LayoutParameters = textParameters,
                    Visibility = Android.Views.ViewStates.Visible,
                    Text = "",
                    TextSize = 12
                };
                temp.SetTypeface(null, TypefaceStyle.Bold);
                temp.SetTextColor(Color.White);
                temp.SetMaxWidth(ImageSize - 20);
                temp.Gravity = Android.Views.GravityFlags.Center;
                AddView(temp);
            }
        }

        protected override void OnClick()
        {
            // Only the probe layout (mode 1) reacts to taps. A Neo64 device opens the sensor list
            // with type 2, and any other device opens the wireless sensor list.
            if(Ctx is IWidgetMenu && Item.SensorMode == 1)
            {
                if (Con.RemoteDeviceType == RemoteDeviceTypes.Neo64)
                {
                    var i = new Intent(Ctx, typeof(SensorsActivity));
                    i.PutExtra("menuItemId", Item.Id);
                    i.PutExtra("siteId", Item.Site);
                    i.PutExtra("type", 2);
                    Ctx.StartActivity(i);
                }
                else
                {
                    var i = new Intent(Ctx, typeof(WirelessSensorsActivity));
                    i.PutExtra("menuItemId", Item.Id);
                    i.PutExtra("siteId", Item.Site);                    
                    Ctx.StartActivity(i);
                }
            }
        }

        /// <summary>
        /// Handles extended status. For the default device type it covers sensor numbers 2 and up,
        /// mapped onto the wireless sensor array, and for Neo64 it covers all sensors, indexed
        /// directly.
        /// </summary>
        public override void OnExtStatus(Site site, NeoModelExt model)
        {
            if (Context is WidgetEditActivity)
            {
                (Context as Android.App.Activity).RunOnUiThread(() =>
                {
                    
                    temp.SetPaddingRelative(0, 0, 0, 0);
                    temp.Text = "20 °C";
                    temp.SetTextColor(Color.White);
                    SetTextSize();
                });
            }
            else if (Con.RemoteDeviceType == default(RemoteDeviceTypes))
            {
                // Sensor number N maps to wireless entry N - 2; for example, sensor 3 reads
                // WirelessSensors[1], which requires a length of at least 2. Numbers 0 and 1 are
                // left to OnStatus.
                if (Item.TempSensorNo > 1 && model.WirelessSensors != null && model.WirelessSensors.Length > Item.TempSensorNo - 2 && model.WirelessSensors[Item.TempSensorNo - 2] != null)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        if (model.WirelessSensors[Item.TempSensorNo - 2].Available)
                        {
                            // A disconnected sensor, or a reading at or below -273, shows the
                            // out-of-range text in orange.
                            if (model.WirelessSensors[Item.TempSensorNo - 2].Connected && model.WirelessSensors[Item.TempSensorNo - 2].Temperature > -273)
                            {
                                var temp0 = model.WirelessSensors[Item.TempSensorNo - 2].Temperature;
                                if (temp != null)
                                {
                                    temp.SetPaddingRelative(0, 0, 0, 0);
                                    // Builds a format such as "{0:N2}" from NoOfDecimalPlaces;
                                    // with 2 places, 21.456 shows as 21.46 with the current
                                    // culture's separators.
                                    temp.Text = String.Format("{0:N" + Item.NoOfDecimalPlaces.ToString() + "} °C", temp0);
                                    temp.SetTextColor(Color.White);
                                }

                                SetTextSize();
                            }
                            else
                            {
                                if (temp != null)
                                {
                                    temp.SetPaddingRelative(0, 0, 0, 0);
                                    temp.Text = Ctx.GetString(Resource.String.TempOutOfRange);
                                    temp.SetTextColor(Color.DarkOrange);
                                    SetTextSize();
                                }
                            }
                        }
                        else
                        {
                            // A sensor that is not available shows greyed text.
                            if (temp != null)
                            {
                                temp.SetPaddingRelative(0, 0, 0, 0);
                                temp.Text = Ctx.GetString(Resource.String.TempSensorNotAvailable);
                                temp.SetTextColor(Color.Gray);
                                SetTextSize();
                            }
                        }
                    });
                }
            }
            else if (Con.RemoteDeviceType == RemoteDeviceTypes.Neo64)
            {
                // If the array is too short for this sensor number, the text is cleared rather
                // than left showing an old reading.
                if (model.TempSensors != null && model.TempSensors.Length > Item.TempSensorNo)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        // State 0 carries a value, state 1 means the sensor is not installed, and
                        // every other state shows as not available; all of these messages are grey
                        // except out-of-range.
                        if (model.TempSensors[Item.TempSensorNo].State == 0)
                        {
                            var temp0 = model.TempSensors[Item.TempSensorNo].Value;

                            if (temp0 > -273)
                            {
                                if (temp != null)
                                {
                                    temp.SetPaddingRelative(0, 0, 0, 0);
                                    temp.Text = string.Format("{0:N" + Item.NoOfDecimalPlaces.ToString() + "} °C", temp0);
                                    temp.SetTextColor(Color.White);
                                }

                                SetTextSize();
                            }
                            else
                            {
                                if (temp != null)
                                {
                                    temp.SetPaddingRelative(0, 0, 0, 0);
                                    temp.Text = Ctx.GetString(Resource.String.TempOutOfRange);
                                    temp.SetTextColor(Color.DarkOrange);
                                }
                                SetTextSize();
                            }

                        }
                        else if (model.TempSensors[Item.TempSensorNo].State == 1)
                        {
                            if (temp != null)
                            {
                                temp.SetPaddingRelative(0, 0, 0, 0);
                                temp.Text = Ctx.GetString(Resource.String.TempNotInstalled);
                                temp.SetTextColor(Color.Gray);
                            }
                            SetTextSize();
                        }
                        else
                        {
                            if (temp != null)
                            {
                                temp.SetPaddingRelative(0, 0, 0, 0);
                                temp.Text = Ctx.GetString(Resource.String.TempSensorNotAvailable);
                                temp.SetTextColor(Color.Gray);
                            }
                            SetTextSize();
                        }
                    });
                }
                else
                {
                    Activity.RunOnUiThread(() =>
                    {
                        if (temp != null)
                        {
                            temp.Text = "";
                        }
                    });
                }
            }
        }

        /// <summary>
        /// Handles the basic status, for the default device type only, and only for sensor numbers
        /// 0 and 1. Neo64 readings arrive through OnExtStatus alone.
        /// </summary>
        public override void OnStatus(Site site, NeoModel model)
        {
            if (Context is WidgetEditActivity)
            {
                (Context as Android.App.Activity).RunOnUiThread(() =>
                {
                    temp.SetPaddingRelative(0, 0, 0, 0);
                    temp.Text = "20 °C";
                    temp.SetTextColor(Color.White);
                    SetTextSize();
                });
            }
            else if(Con.RemoteDeviceType == default(RemoteDeviceTypes))
            {
                if (model.TempSensors != null && model.TempSensors.Count > Item.TempSensorNo && Item.TempSensorNo < 2)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        if (model.TempSensors[Item.TempSensorNo].State == 0)
                        {
                            var temp0 = model.TempSensors[Item.TempSensorNo].Value;

                            if (temp0 > -273)
                            {
                                if (temp != null)
                                {
                                    temp.SetPaddingRelative(0, 0, 0, 0);
                                    temp.Text = string.Format("{0:N" + Item.NoOfDecimalPlaces.ToString() + "} °C", temp0);
                                    // Unlike the extended path, a valid reading here is coloured
                                    // by Util.TemperatureColor from its value rather than shown in
                                    // plain white.
                                    temp.SetTextColor(Util.TemperatureColor(temp0));

                                    SetTextSize();
                                }
                               
                            }
                            else
                            {
                                if (temp != null)
                                {
                                    temp.SetPaddingRelative(0, 0, 0, 0);
                                    temp.Text = Ctx.GetString(Resource.String.TempOutOfRange);
                                    temp.SetTextColor(Color.DarkOrange);
                                    SetTextSize();
                                }
                            }

                        }
                        else if (model.TempSensors[Item.TempSensorNo].State == 1)
                        {
                            if (temp != null)
                            {
                                temp.SetPaddingRelative(0, 0, 0, 0);
                                temp.Text = Ctx.GetString(Resource.String.TempNotInstalled);
                                // Not installed is shown in orange here, whereas the extended path
                                // shows it in grey.
                                temp.SetTextColor(Color.Orange);
                                SetTextSize();
                            }
                        }
                        else
                        {
                            if (temp != null)
                            {
                                temp.SetPaddingRelative(0, 0, 0, 0);
                                temp.Text = Ctx.GetString(Resource.String.TempSensorNotAvailable);
                                temp.SetTextColor(Color.Gray);
                                SetTextSize();
                            }
                        }
                    });
                }
                else
                {
                    // A sensor number of 2 or more, or a missing or short list, shows the
                    // not-available text in grey.
                    Activity.RunOnUiThread(() =>
                    {
                        if (temp != null)
                        {
                            temp.SetPaddingRelative(0, 0, 0, 0);
                            temp.Text = Ctx.GetString(Resource.String.TempSensorNotAvailable);
                            temp.SetTextColor(Color.Gray);
                            SetTextSize();
                        }
                    });
                }
            }
        }
    }
}
