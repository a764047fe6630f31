/*
 * Shows a humidity reading on a menu button and, in sensor mode 1, opens a sensor list when
 * tapped. The constructor builds one of three layouts from SensorMode. The humidity text view
 * exists only in modes 0 and 2 or inside the widget editor, so every later use checks it for null.
 * OnStatus fills the text from wired sensors on Neo32 devices, and OnExtStatus fills it from
 * wireless sensors on Neo32 and from humidity sensors on Neo64; both post their changes to the UI
 * thread. After a text change, SetTextSize rescales the font to fit the image width.
 */
using Android.App;
using Android.Bluetooth;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;
using System;
using System.Timers;

namespace DraviNor.Droid.Widgets
{
    public class HumidityWidget : ButtonWidget
    {
        /// <summary>
        /// Null in mode 1 outside the editor, and in any mode other than 0, 1 or 2.
        /// </summary>
        readonly TextView humidity;

        public override string TypeName => Resources.GetString(Resource.String.lbl_widget_humidity);

        /// <summary>
        /// Ten percent of ImageSize, truncated; an ImageSize of 200 gives a 20-pixel gap between
        /// the widget's middle and the text in mode 2.
        /// </summary>
        protected int TextMargin => (int)(ImageSize * 0.1);

        public override (int, int, int)[] Icons => new[] {
            (Resource.Drawable.ui_button_humidity, Resource.Drawable.ui_button_humidity_tap, Resource.Drawable.ui_button_humidity_transitition)
        };

        public HumidityWidget(Context context, MenuItem item)
            : base(context, item)
        {
            // The editor always gets the plain centered text layout, whatever SensorMode is, so
            // its sample value stays visible.
            if (Context is WidgetEditActivity || item.SensorMode == 0)
            {
                var textLayout = new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent)
                {
                    Gravity = GravityFlags.Center
                };

                humidity = new TextView(context)
                {
                    LayoutParameters = textLayout,
                    Visibility = ViewStates.Visible,
                    Text = "",
                    TextSize = 20
                };
                humidity.SetTypeface(null, TypefaceStyle.Bold);
                humidity.SetTextColor(Color.White);
                // Keeps 20 pixels of the image width free of text.
                humidity.SetMaxWidth(ImageSize - 20);
                humidity.Gravity = GravityFlags.Center;
                AddView(humidity);
            }
            else
            {
                // Mode 1 shows only the sensor image and creates no text view, so status updates
                // leave it unchanged and taps open the sensor list.
                if (item.SensorMode == 1)
                {
                    var imageLayout = new LayoutParams(ImageInnerSize, ImageInnerSize)
                    {
                        Gravity = GravityFlags.Center
                    };

                    var image = new ImageView(context)
                    {
                        LayoutParameters = imageLayout,

                    };
                    image.SetBackgroundResource(Resource.Drawable.ui_button_dht);

                    AddView(image);
                }
                else if (item.SensorMode == 2)
                {
                    var imageLayout = new LayoutParams(ImageInnerSize, ImageInnerSize);
                    // Places the image with margins instead of gravity. The left margin centers it
                    // horizontally, and the top margin centers a box of ImageSize height. With
                    // WidgetWidth 300, WidgetHeight 300, ImageInnerSize 120 and ImageSize 200,
                    // integer division gives margins of 90 and 50.
                    imageLayout.SetMargins((item.WidgetWidth - ImageInnerSize) / 2, (item.WidgetHeight - ImageSize) / 2, 0, 0);

                    var image = new ImageView(context)
                    {
                        LayoutParameters = imageLayout,

                    };
                    image.SetScaleType(ImageView.ScaleType.FitXy);
                    image.SetBackgroundResource(Resource.Drawable.ui_button_dht);

                    AddView(image);

                    // The text sits in the lower half: with WidgetHeight 300 and ImageSize 200,
                    // its top margin is 150 + 20 = 170 and its height is 70.
                    var textLayout = new LayoutParams(LayoutParams.MatchParent, (int)(ImageSize * 0.35));
                    textLayout.SetMargins(0, item.WidgetHeight / 2 + TextMargin, 0, 0);

                    humidity = new TextView(context)
                    {
                        LayoutParameters = textLayout,
                        Visibility = ViewStates.Visible,
                        Text = "",
                        TextSize = 12
                    };
                    humidity.SetTypeface(null, TypefaceStyle.Bold);
                    humidity.SetTextColor(Color.White);
                    humidity.SetMaxWidth(ImageSize - 20);
                    humidity.Gravity = GravityFlags.Center;
                    AddView(humidity);
                }
            }
        }

        protected override void OnClick()
        {
            // Only mode 1 reacts to taps, and only in a context that implements IWidgetMenu.
            if (Ctx is IWidgetMenu menuUi && Item.SensorMode == 1)
            {
                // Neo64 opens the generic sensor list filtered to the humidity type; other device
                // types open the wireless sensor list with no type extra.
                if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
                {
                    var intent = new Intent(Ctx, typeof(SensorsActivity));
                    intent.PutExtra("menuItemId", Item.Id);
                    intent.PutExtra("siteId", Item.Site);
                    intent.PutExtra("type", (int)Sensor.Types.Humidity);
                    Ctx.StartActivity(intent);
                    
                }
                else
                {
                    var intent = new Intent(Ctx, typeof(WirelessSensorsActivity));
                    intent.PutExtra("menuItemId", Item.Id);
                    intent.PutExtra("siteId", Item.Site);
                    Ctx.StartActivity(intent);
                }
            }
        }

        /// <summary>
        /// Fits the current text into 55% of ImageSize in mode 2 and 75% in mode 0, a width of 110
        /// or 150 for an ImageSize of 200. Other modes keep their size, so in the editor a mode 1
        /// widget's text stays at 20. It checks humidity for null itself, so callers may invoke it
        /// without their own check.
        /// </summary>
        public void SetTextSize()
        {
            if (humidity != null && Item.SensorMode == 2)
            {
                humidity.TextSize = (float)GetFitTextSize(paint, ImageSize * 0.55, humidity.Text);
            }

            if (humidity != null && Item.SensorMode == 0)
            {
                humidity.TextSize = (float)GetFitTextSize(paint, ImageSize * 0.75, humidity.Text);
            }
        }

        /// <summary>
        /// Reads wireless sensors from the extended status on Neo32 and humidity sensors on Neo64;
        /// wired Neo32 sensors are handled in OnStatus.
        /// </summary>
        public override void OnExtStatus(Site site, DraviNor.Model.NeoModelExt model)
        {
            // In the editor a fixed sample of 60 % is shown instead of live data.
            if (Context is WidgetEditActivity)
            {
                (Context as Activity).RunOnUiThread(() =>
                {
                    if (humidity != null)
                    {
                        humidity.SetPaddingRelative(0,0,0,0);
                        humidity.Text = "60 %";
                        humidity.SetTextColor(Color.White);
                        SetTextSize();
                    }
                });

                return;
            }

            if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo32)
            {
                // WirelessSensorNo 0 and 1 name the wired sensors, so wireless entries start at 2.
                // For example, number 3 reads WirelessSensors[1] and needs an array length of at
                // least 2. Numbers 0 and 1 leave the text untouched here.
                if (Item.WirelessSensorNo > 1)
                {
                    if (model.WirelessSensors != null &&
                        (model.WirelessSensors.Length > Item.WirelessSensorNo -2))
                    {
                        Activity.RunOnUiThread(() =>
                        {

                            if (model.WirelessSensors[Item.WirelessSensorNo - 2].Available)
                            {
                                if (model.WirelessSensors[Item.WirelessSensorNo - 2].Connected)
                                {
                                    var humidityValue = model.WirelessSensors[Item.WirelessSensorNo - 2].Humidity;

                                    if (humidity != null)
                                    {
                                        humidity.SetPaddingRelative(0, 0, 0, 0);
                                        // Builds a format such as {0:N1} from NoOfDecimalPlaces;
                                        // with 1 decimal, a reading of 45.67 shows as 45.7 %,
                                        // using the current culture's separators.
                                        humidity.Text = string.Format("{0:N" + Item.NoOfDecimalPlaces + "} %", humidityValue);
                                        humidity.SetTextColor(Color.White);
                                    }
                                    SetTextSize();
                                }
                                else
                                {
                                    // Available but disconnected shows the error string in orange;
                                    // an unavailable sensor shows the disabled string in gray.
                                    if (humidity != null)
                                    {
                                        humidity.SetPaddingRelative(0, 0, 0, 0);
                                        humidity.Text = Ctx.GetString(Resource.String.msg_t_error);
                                        humidity.SetTextColor(Color.DarkOrange);
                                        SetTextSize();
                                    }
                                }
                            }
                            else
                            {
                                if (humidity != null)
                                {
                                    humidity.SetPaddingRelative(0, 0, 0, 0);
                                    humidity.Text = Ctx.GetString(Resource.String.msg_t_disabled);
                                    humidity.SetTextColor(Color.Gray);
                                    SetTextSize();
                                }
                            }
                        });
                    }
                    else
                    {
                        // A missing or too-short sensor array clears the text instead of showing
                        // an error.
                        Activity.RunOnUiThread(() =>
                        {
                            if (humidity != null)
                            {
                                humidity.Text = "";
                            }
                        });
                    }
                }
            }

            else if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
            {
                if (model.HumiditySensors != null &&
                    (model.HumiditySensors.Length > Item.HumiditySensorNo))
                {
                    Activity.RunOnUiThread(() =>
                    {
                        // State 0 is the only state that shows a value, and only when the value
                        // lies within 0 to 100 inclusive; a reading of 100.5 or -1 shows the
                        // orange error text instead.
                        if (model.HumiditySensors[Item.HumiditySensorNo].State == 0)
                        {
                            var humidityValue = model.HumiditySensors[Item.HumiditySensorNo].Value;

                            if (humidityValue >= 0 && humidityValue <= 100)
                            {
                                if (humidity != null)
                                {
                                    humidity.SetPaddingRelative(0, 0, 0, 0);
                                    humidity.Text = string.Format("{0:N" + Item.NoOfDecimalPlaces + "} %", humidityValue);
                                    humidity.SetTextColor(Color.White);
                                }
                                SetTextSize();
                            }
                            else
                            {
                                if (humidity != null)
                                {
                                    humidity.SetPaddingRelative(0, 0, 0, 0);
                                    humidity.Text = Ctx.GetString(Resource.String.msg_t_error);
                                    humidity.SetTextColor(Color.DarkOrange);
                                }
                                SetTextSize();
                            }

                        }
                        else if (model.HumiditySensors[Item.HumiditySensorNo].State == 1)
                        {
                            // State 1 shows a gray string looked up by a numeric resource id;
                            // every state other than 0 and 1 shows the disabled text.
                            if (humidity != null)
                            {
                                humidity.SetPaddingRelative(0, 0, 0, 0);
                                humidity.Text = Ctx.GetString(2131821048);
                                humidity.SetTextColor(Color.Gray);
                            }
                            SetTextSize();
                        }
                        else
                        {
                            if (humidity != null)
                            {
                                humidity.SetPaddingRelative(0, 0, 0, 0);
                                humidity.Text = Ctx.GetString(Resource.String.msg_t_disabled);
                                humidity.SetTextColor(Color.Gray);
                            }
                            SetTextSize();
                        }
                    });
                }
                else
                {
                    // A missing array or an out-of-range HumiditySensorNo blanks the text.
                    Activity.RunOnUiThread(() =>
                    {
                        if (humidity != null)
                        {
                            humidity.Text = "";
                        }
                    });
                }
            }
        }


        /// <summary>
        /// Handles only Neo32 wired sensors; on Neo64 only the editor sample is set here, and live
        /// values come through OnExtStatus.
        /// </summary>
        public override void OnStatus(Site site, DraviNor.Model.NeoModel model)
        {
            if (Context is WidgetEditActivity)
            {
                (Context as Activity).RunOnUiThread(() =>
                {
                    if (humidity != null)
                    {
                        humidity.SetPaddingRelative(0, 0, 0, 0);
                        humidity.Text = "60 %";
                        humidity.SetTextColor(Color.White);
                        SetTextSize();
                    }
                });

                return;
            }

            if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo32)
            {
                // WirelessSensorNo 0 or 1 indexes WiredHumSensors directly, so 1 reads the second
                // wired sensor; higher numbers are left to OnExtStatus.
                if (Item.WirelessSensorNo < 2)
                {
                    if (model.WiredHumSensors != null &&
                    (model.WiredHumSensors.Count > Item.WirelessSensorNo))
                    {
                        Activity.RunOnUiThread(() =>
                        {

                            if (model.WiredHumSensors[Item.WirelessSensorNo].Available)
                            {
                                if (model.WiredHumSensors[Item.WirelessSensorNo].Connected)
                                {
                                    var humidityValue = model.WiredHumSensors[Item.WirelessSensorNo].Humidity;

                                    if (humidity != null)
                                    {
                                        humidity.SetPaddingRelative(0, 0, 0, 0);
                                        humidity.Text = string.Format("{0:N" + Item.NoOfDecimalPlaces + "} %", humidityValue);
                                        humidity.SetTextColor(Color.White);
                                    }
                                    SetTextSize();
                                }
                                else
                                {
                                    if (humidity != null)
                                    {
                                        humidity.SetPaddingRelative(0, 0, 0, 0);
                                        humidity.Text = Ctx.GetString(Resource.String.msg_t_error);
                                        humidity.SetTextColor(Color.DarkOrange);
                                        SetTextSize();
                                    }
                                }
                            }
                            else
                            {
                                if (humidity != null)
                                {
                                    humidity.SetPaddingRelative(0, 0, 0, 0);
                                    humidity.Text = Ctx.GetString(Resource.String.msg_t_disabled);
                                    humidity.SetTextColor(Color.Gray);
                                    SetTextSize();
                                }
                            }
                        });
                    }
                    else
                    {
                        // Unlike OnExtStatus, a missing or too-short wired list shows the disabled
                        // text rather than blanking the text.
                        Activity.RunOnUiThread(() =>
                        {
                            if (humidity != null)
                            {
                                humidity.SetPaddingRelative(0, 0, 0, 0);
                                humidity.Text = Ctx.GetString(Resource.String.msg_t_disabled);
                                humidity.SetTextColor(Color.Gray);
                                SetTextSize();
                            }
                        });
                    }
                }
            }
        }
    }
}
