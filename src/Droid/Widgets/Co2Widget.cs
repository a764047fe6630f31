/*
 * Sensor tile that shows a CO2 reading as text, as an image, or both, depending on
 * Item.SensorMode, on top of the base button. OnExtStatus receives model data and reads the sensor
 * at Item.Co2SensorNo. It writes the formatted value into the co2 text view, stores a colour band
 * in level, then calls SetIcon. GetIcon and GetClickIcon map SensorMode, Item.Image and level to
 * drawables, so the button background follows the reading. Under WidgetEditActivity the tile shows
 * a fixed preview instead of live data.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DraviNor.Droid.Views;
using DraviNor.Model;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public class Co2Widget : ButtonWidget
    {
        /// <summary>
        /// Created only in SensorModes 0 and 2 outside WidgetEditActivity. Every other path leaves
        /// it null, so each use checks for null first.
        /// </summary>
        private readonly TextView co2;
        /// <summary>
        /// Colour band of the last reading: 0 below 600 ppm, 1 from 600, 2 from 1000, 3 from 10000,
        /// 4 from 50000, and 5 after a sensor error. Any value above 4 selects the gray fallback
        /// drawables.
        /// </summary>
        private int level = 0;

        public override string TypeName => Resources.GetString(Resource.String.Co2Widget);
        /// <summary>
        /// Gap between the image and the reading in mode 2, 5% of ImageSize; for example 6 px for a
        /// 120 px button.
        /// </summary>
        protected int TextMargin
        {
            get
            {
                return (int)(ImageSize * 0.05);
            }
        }
        /// <summary>
        /// Fits the current text into 60% of ImageSize in mode 2, where it shares the tile with an
        /// image, or 75% in mode 0, where it stands alone. Other modes, or a missing text view,
        /// leave the size unchanged. Call it after changing co2.Text, since the fit depends on the
        /// text.
        /// </summary>
        public void SetTextSize()
        {
            if ((co2 != null) && (Item.SensorMode == 2))
            {
                co2.TextSize = GetFitTextSize(paint, ImageSize * 0.6, co2.Text);
            }
            else if ((co2 != null) && (Item.SensorMode == 0))
            {
                co2.TextSize = GetFitTextSize(paint, ImageSize * 0.75, co2.Text);
            }
        }

        /// <summary>
        /// Tuple 0 is the plain button and tuple 1 the leaf. ChangeIcons toggles Item.Image between
        /// "0" and "1". In modes 0 to 2, GetIcon uses that value to choose between the CO2 image
        /// and the coloured leaf.
        /// </summary>
        public override (int, int, int)[] Icons =>
            new (int, int, int)[]
            {
                (Resource.Drawable.icon_button_state_0, Resource.Drawable.icon_button_click_state_0, Resource.Drawable.icon_button_disabled),
                (Resource.Drawable.leaf_green, Resource.Drawable.leaf_green_click, Resource.Drawable.leaf_green_disabled),
            };

        public Co2Widget(Context context, MenuItem item) : base(context, item)
        {

            // The editor preview always gets a static CO2 image and no text view, whatever
            // SensorMode is set.
            if (Context is WidgetEditActivity)
            {
                FrameLayout.LayoutParams layoutParams = new FrameLayout.LayoutParams(ImageInnerSize, ImageInnerSize)
                {
                    Gravity = GravityFlags.Center
                };
                ImageView image = new ImageView(context)
                {
                    LayoutParameters = layoutParams
                };
                image.SetBackgroundResource(Resource.Drawable.sensor_disabled_co2);
                AddView(image);
            }
            else if (item.SensorMode == 0)
            {
                // Mode 0 shows text only, centred in the tile and limited to 20 px less than the
                // button width.
                FrameLayout.LayoutParams layoutParams = new FrameLayout.LayoutParams(-1, -2)
                {
                    Gravity = GravityFlags.Center
                };
                co2 = new TextView(context)
                {
                    LayoutParameters = layoutParams,
                    Visibility = ViewStates.Visible,
                    Text = "",
                    TextSize = 20
                };
                co2.SetTypeface(null, TypefaceStyle.Bold);
                co2.SetTextColor(Android.Graphics.Color.White);
                co2.SetMaxWidth(ImageSize - 20);
                co2.Gravity = GravityFlags.CenterHorizontal;
                AddView(co2);
            }
            else if (item.SensorMode == 1)
            {
                // Mode 1 shows the image only, centred at the inner size.
                FrameLayout.LayoutParams innerLayoutParams = new FrameLayout.LayoutParams(ImageInnerSize, ImageInnerSize)
                {
                    Gravity = GravityFlags.Center
                };
                ImageView image = new ImageView(context)
                {
                    LayoutParameters = innerLayoutParams
                };
                image.SetBackgroundResource(Resource.Drawable.sensor_disabled_co2);
                AddView(image);
            }
            else if (item.SensorMode == 2)
            {
                // In mode 2 the image is centred horizontally with its top level with the button's
                // top. For example, a 160x160 cell with a 120 px button and a 90 px inner image
                // gives margins of 35 px and 20 px.
                FrameLayout.LayoutParams innerLayoutParams = new FrameLayout.LayoutParams(ImageInnerSize, ImageInnerSize);
                innerLayoutParams.SetMargins((item.WidgetWidth - ImageInnerSize) / 2, (item.WidgetHeight - ImageSize) / 2, 0, 0);
                ImageView image = new ImageView(context)
                {
                    LayoutParameters = innerLayoutParams
                };
                image.SetScaleType(ImageView.ScaleType.FitXy);
                image.SetBackgroundResource(Resource.Drawable.sensor_disabled_co2);
                AddView(image);

                // In the same example the text row starts at (160 + 6) / 2 = 83 px, just below the
                // tile's centre, and is 35% of ImageSize high, 42 px.
                FrameLayout.LayoutParams layoutParams = new FrameLayout.LayoutParams(-1, (int)(ImageSize * 0.35));
                layoutParams.SetMargins(0, ((item.WidgetHeight + TextMargin) / 2), 0, 0);
                co2 = new TextView(context)
                {
                    LayoutParameters = layoutParams,
                    Visibility = ViewStates.Visible,
                    Text = "",
                    TextSize = 12
                };
                co2.SetTypeface(null, TypefaceStyle.Bold);
                co2.SetTextColor(Android.Graphics.Color.White);
                co2.SetMaxWidth(ImageSize - 20);
                co2.Gravity = GravityFlags.Center;
                AddView(co2);
            }
        }

        /// <summary>
        /// The edit preview returns the plain button drawable, and modes other than 0, 1, 2, 5 and
        /// 6 use base.GetIcon. Modes 0 to 2 show the CO2 image for a null or "0" Image and the
        /// level-coloured leaf for "1". Modes 5 and 6 always colour by level.
        /// </summary>
        public override int GetIcon()
        {
            int icon = Resource.Drawable.icon_button_state_0;
            if (Context is WidgetEditActivity)
            {
                return icon;
            }
            else if (Item.SensorMode == 0 || Item.SensorMode == 2 || Item.SensorMode == 1)
            {
                if (Item.Image == null || "0".Equals(Item.Image))
                    icon = Resource.Drawable.sensor_state_co2;
                else if ("1".Equals(Item.Image))
                {
                    // Example: a 1200 ppm reading sets level 2, which gives the yellow leaf. Level
                    // 5, set after a sensor error, lands in default and shows the CO2 image.
                    switch (level)
                    {
                        case 0: //green
                            icon = Resource.Drawable.leaf_green;
                            break;
                        case 1: //bluish
                            icon = Resource.Drawable.leaf_bluish;
                            break;
                        case 2: //yellow
                            icon = Resource.Drawable.leaf_yellow;
                            break;
                        case 3: //orange
                            icon = Resource.Drawable.leaf_orange;
                            break;
                        case 4: //red
                            icon = Resource.Drawable.leaf_red;
                            break;
                        default: //gray
                            icon = Resource.Drawable.sensor_state_co2;
                            break;
                    }
                }
            }
            else if (Item.SensorMode == 6)
            {
                switch (level)
                {
                    case 0: //Green
                        icon = Resource.Drawable.sensor_breathe_green;
                        break;
                    case 1: //Bluish
                        icon = Resource.Drawable.sensor_breathe_bluish;
                        break;
                    case 2: //Yellow
                        icon = Resource.Drawable.sensor_breathe_yellow;
                        break;
                    case 3: //Orange
                        icon = Resource.Drawable.sensor_breathe_orange;
                        break;
                    case 4: //Red
                        icon = Resource.Drawable.sensor_breathe_red;
                        break;
                    default: //Gray
                        icon = Resource.Drawable.sensor_state_co2;
                        break;
                }
            }
            else if (Item.SensorMode == 5)
            {
                switch (level)
                {
                    case 0: //Green
                        icon = Resource.Drawable.sensor_bubble_green;
                        break;
                    case 1: //Bluish
                        icon = Resource.Drawable.sensor_bubble_bluish;
                        break;
                    case 2: //Yellow
                        icon = Resource.Drawable.sensor_bubble_yellow;
                        break;
                    case 3: //Orange
                        icon = Resource.Drawable.sensor_bubble_orange;
                        break;
                    case 4: //Red
                        icon = Resource.Drawable.sensor_bubble_red;
                        break;
                    default: //Gray
                        icon = Resource.Drawable.sensor_state_co2;
                        break;
                }
            }
            else
                icon = base.GetIcon();

            return icon;
        }

        /// <summary>
        /// Pressed counterpart of GetIcon, chosen by the same SensorMode, Image and level tests.
        /// Modes other than 0, 1, 2, 5 and 6 return base.GetIcon's resting drawable.
        /// </summary>
        public int GetClickIcon()
        {
            int icon = Resource.Drawable.icon_button_state_0;
            if (Context is WidgetEditActivity)
            {
                return icon;
            }
            else if (Item.SensorMode == 0 || Item.SensorMode == 2 || Item.SensorMode == 1)
            {
                if (Item.Image == null || "0".Equals(Item.Image))
                    icon = Resource.Drawable.sensor_click_state_co2;
                else if ("1".Equals(Item.Image))
                {
                    switch (level)
                    {
                        case 0: //green
                            icon = Resource.Drawable.leaf_green_click;
                            break;
                        case 1: //bluish
                            icon = Resource.Drawable.leaf_bluish_click;
                            break;
                        case 2: //yellow
                            icon = Resource.Drawable.leaf_yellow_click;
                            break;
                        case 3: //orange
                            icon = Resource.Drawable.leaf_orange_click;
                            break;
                        case 4: //red
                            icon = Resource.Drawable.leaf_red_click;
                            break;
                        default: //gray
                            icon = Resource.Drawable.sensor_click_state_co2;
                            break;
                    }
                }
            }
            else if (Item.SensorMode == 6)
            {
                switch (level)
                {
                    case 0: //Green
                        icon = Resource.Drawable.sensor_breathe_green_click;
                        break;
                    case 1: //Bluish
                        icon = Resource.Drawable.sensor_breathe_bluish_click;
                        break;
                    case 2: //Yellow
                        icon = Resource.Drawable.sensor_breathe_yellow_click;
                        break;
                    case 3: //Orange
                        icon = Resource.Drawable.sensor_breathe_orange_click;
                        break;
                    case 4: //Red
                        icon = Resource.Drawable.sensor_breathe_red_click;
                        break;
                    default: //Gray
                        icon = Resource.Drawable.sensor_click_state_co2;
                        break;
                }
            }
            else if (Item.SensorMode == 5)
            {
                switch (level)
                {
                    case 0: //Green
                        icon = Resource.Drawable.sensor_bubble_green_click;
                        break;
                    case 1: //Bluish
                        icon = Resource.Drawable.sensor_bubble_bluish_click;
                        break;
                    case 2: //Yellow
                        icon = Resource.Drawable.sensor_bubble_yellow_click;
                        break;
                    case 3: //Orange
                        icon = Resource.Drawable.sensor_bubble_orange_click;
                        break;
                    case 4: //Red
                        icon = Resource.Drawable.sensor_bubble_red_click;
                        break;
                    default: //Gray
                        icon = Resource.Drawable.icon_button_state_0;
                        break;
                }
            }
            else
                icon = base.GetIcon();

            return icon;
        }

        /// <summary>
        /// Both overrides skip the base index lookup, so the background depends on level and
        /// SensorMode rather than on Icons alone.
        /// </summary>
        protected override void SetIcon()
        {
            button.SetBackgroundResource(GetIcon());
        }

        protected override void SetClickIcon()
        {
            button.SetBackgroundResource(GetClickIcon());
        }

        /// <summary>
        /// In the menu, only mode 1 on a Neo64 connection reacts, starting SensorsActivity with the
        /// item id, the site id and a type extra of 4. In the settings screen a click cycles
        /// Item.Image through ChangeIcons. Other hosts ignore clicks.
        /// </summary>
        protected override void OnClick()
        {
            if (Ctx is IWidgetMenu)
            {
                if (Item.SensorMode == 1 && Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
                {
                    Intent intent = new Intent(Ctx, typeof(SensorsActivity));
                    intent.PutExtra("menuItemId", Item.Id);
                    intent.PutExtra("siteId", Item.Site);
                    intent.PutExtra("type", 4);
                    Ctx.StartActivity(intent);
                }
            }
            else if (Ctx is IWidgetSettings)
            {
                ChangeIcons();
            }
        }

        /// <summary>
        /// All view and level changes happen inside RunOnUiThread. The Co2SensorNo and array checks
        /// run on the calling thread.
        /// </summary>
        public override void OnExtStatus(Site site, NeoModelExt model)
        {
            if (Context is WidgetEditActivity)
            {
                (Context as Android.App.Activity).RunOnUiThread(() =>
                {
                    // Preview: modes 0 and 2 set level 0 and refresh the icon, and show a sample
                    // 400 ppm when a text view exists. Other modes only clear any text.
                    if (Item.SensorMode == 0 || Item.SensorMode == 2)
                    {
                        level = 0;
                        if (co2 != null)
                        {
                            (co2 as View).SetPaddingRelative(0, 0, 0, 0);
                            co2.Text = "400 ppm";
                            SetTextSize();
                            co2.SetTextColor(Android.Graphics.Color.DarkGreen);
                        }
                        SetIcon();
                    }
                    else
                    {
                        if (co2 != null)
                        {
                            co2.Text = "";
                        }
                    }
                });
            }
            else
            {
                // A negative Co2SensorNo skips the update entirely and leaves the text and level
                // unchanged.
                if (Item.Co2SensorNo >= 0)
                {
                    // A null array, or an index past its end, shows the unavailable text in modes
                    // 0 and 2 without changing level, so the icon keeps its previous colour.
                    if (model.Co2Sensors != null && model.Co2Sensors.Length > Item.Co2SensorNo)
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            // The sensor is read inside the posted action, from the model passed
                            // to this call.
                            DraviNor.Model.Beans.Sensor sensor = model.Co2Sensors[Item.Co2SensorNo];
                            // State 0 is a valid reading. State 1 and every other state set level
                            // 5, with the disconnected or the unavailable message respectively.
                            if (sensor.State == 0)
                            {
                                if (Item.SensorMode == 0 || Item.SensorMode == 2)
                                {
                                    if (co2 != null)
                                    {
                                        (co2 as View).SetPaddingRelative(0, 0, 0, 0);
                                        // The number of decimals comes from
                                        // Item.NoOfDecimalPlaces; for example, 1 turns 812.46 into
                                        // "812.5 ppm". The N format also adds the culture's group
                                        // separators to large values.
                                        co2.Text = string.Format("{0:N" + Item.NoOfDecimalPlaces.ToString() + "} ppm", sensor.Value);
                                        SetTextSize();
                                        // Thresholds are checked from the top down, so exactly
                                        // 1000.0 is level 2 (yellow) and 599.9 is level 0 (dark
                                        // green).
                                        if (sensor.Value >= 50000.0)
                                        {
                                            level = 4;
                                            co2.SetTextColor(Android.Graphics.Color.Red);
                                        }
                                        else if (sensor.Value >= 10000.0)
                                        {
                                            level = 3;
                                            co2.SetTextColor(Android.Graphics.Color.Orange);
                                        }
                                        else if (sensor.Value >= 1000.0)
                                        {
                                            level = 2;
                                            co2.SetTextColor(Android.Graphics.Color.Yellow);
                                        }
                                        else if (sensor.Value >= 600.0)
                                        {
                                            level = 1;
                                            co2.SetTextColor(Android.Graphics.Color.Rgb(118, 183, 177));
                                        }
                                        else
                                        {
                                            level = 0;
                                            co2.SetTextColor(Android.Graphics.Color.DarkGreen);
                                        }
                                        SetTextSize();
                                    }
                                }
                                else
                                {
                                    // Image-only modes still compute level with the same
                                    // thresholds, because GetIcon colours the leaf, breathe or
                                    // bubble image from it.
                                    level = sensor.Value >= 50000.0 ? 4 : sensor.Value >= 10000.0 ? 3 : sensor.Value >= 1000.0 ? 2 : sensor.Value >= 600.0 ? 1 : 0;
                                    if (co2 != null)
                                    {
                                        co2.Text = "";
                                    }
                                }
                            }
                            else if (sensor.State == 1)
                            {
                                level = 5;
                                if (co2 != null)
                                {
                                    (co2 as View).SetPaddingRelative(0, 0, 0, 0);
                                    co2.Text = Ctx.GetString(Resource.String.SensorErrorDisconnected);
                                    co2.SetTextColor(Android.Graphics.Color.DarkOrange);
                                    SetTextSize();
                                }
                            }
                            else
                            {
                                level = 5;
                                if (co2 != null)
                                {
                                    (co2 as View).SetPaddingRelative(0, 0, 0, 0);
                                    co2.Text = Ctx.GetString(Resource.String.SensorErrorUnavailable);
                                    co2.SetTextColor(Android.Graphics.Color.Gray);
                                    SetTextSize();
                                }
                            }
                            // Runs after every state branch, so the background matches the new
                            // level.
                            SetIcon();
                        });
                    }
                    else
                    {
                        Activity.RunOnUiThread(() =>
                        {
                            if (Item.SensorMode == 0 || Item.SensorMode == 2)
                            {
                                if (co2 != null)
                                {
                                    (co2 as View).SetPaddingRelative(0, 0, 0, 0);
                                    co2.Text = Ctx.GetString(Resource.String.SensorErrorUnavailable);
                                    co2.SetTextColor(Android.Graphics.Color.Gray);
                                    SetTextSize();
                                }
                                SetIcon();
                            }
                        });
                    }
                }
            }
        }
    }
}
