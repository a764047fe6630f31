/*
 * Shows the reading of one HvocSensors entry as text, an image, or both, depending on
 * Item.SensorMode. It derives a level from 0 to 5 from the value, which sets the text colour and
 * the button icon. The constructor builds the views once: the edit preview and mode 1 get only an
 * image, mode 0 gets text only, and mode 2 gets an image with smaller text beneath. OnExtStatus
 * computes the level and text on the UI thread, then calls SetTextSize and SetIcon. GetIcon and
 * GetClickIcon map SensorMode, Item.Image and level to a drawable.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Color = Android.Graphics.Color;
using Size = Android.Util.Size;

namespace DraviNor.Droid.Widgets
{
    public class HvocWidget : ButtonWidget
    {
        /// <summary>
        /// Stays null in the edit preview, in mode 1 and in any mode other than 0 or 2, so every
        /// use checks it for null first.
        /// </summary>
        readonly TextView hvoc = null;
        /// <summary>
        /// Values 0–4 rise with the reading. Value 5 marks a problem or absent sensor, and GetIcon
        /// maps it to the plain icon through its default case.
        /// </summary>
        int level = 0;

        public HvocWidget(Context context, DraviNor.Model.Beans.MenuItem item) : base(context, item)
        {
            // The edit preview gets only the static image and returns early, so hvoc remains null
            // there.
            if (Context is WidgetEditActivity)
            {
                FrameLayout.LayoutParams buttonLayoutParams = new FrameLayout.LayoutParams(
                ImageInnerSize, ImageInnerSize)
                {
                    Gravity = GravityFlags.Center,
                };

                var trackImage = new ImageView(context)
                {
                    LayoutParameters = buttonLayoutParams,
                };
                trackImage.SetBackgroundResource(Resource.Drawable.svg_widget_level_phone_white);
                AddView(trackImage);
                return;
            }


            // SIMPLE REPRESENTATION
            if (item.SensorMode == 0)
            {
                // Mode 0: a full-width, wrap-height label centred in the widget, bold white at 20
                // sp until SetTextSize refits it.
                FrameLayout.LayoutParams innerLayoutParams = new FrameLayout.LayoutParams(
                    -1, -2);
                innerLayoutParams.Gravity = GravityFlags.Center;

                hvoc = new TextView(context)
                {
                    LayoutParameters = innerLayoutParams,
                    Visibility = ViewStates.Visible,
                    Text = "",
                    TextSize = 20
                };
                hvoc.SetTypeface(null, TypefaceStyle.Bold);
                hvoc.SetTextColor(Color.White);
                // Width is capped 20 px below ImageSize so long text wraps inside the image area.
                hvoc.SetMaxWidth(ImageSize - 20);
                hvoc.Gravity = GravityFlags.CenterHorizontal;

                AddView(hvoc);
            }
            else if (item.SensorMode == 1)
            {
                // Mode 1: only the centred ImageInnerSize image, with no text view.
                FrameLayout.LayoutParams buttonLayoutParams = new FrameLayout.LayoutParams(
                ImageInnerSize, ImageInnerSize)
                {
                    Gravity = GravityFlags.Center,
                };

                var trackImage = new ImageView(context)
                {
                    LayoutParameters = buttonLayoutParams,
                };
                trackImage.SetBackgroundResource(Resource.Drawable.svg_widget_level_phone_white);
                AddView(trackImage);
            }
            else if (item.SensorMode == 2)
            {
                FrameLayout.LayoutParams buttonLayoutParams = new FrameLayout.LayoutParams(
                    ImageInnerSize, ImageInnerSize);

                // Mode 2 places the image by margins rather than gravity. It is centred
                // horizontally, with its top at (WidgetHeight − ImageSize) / 2; for example, a
                // height of 200 and ImageSize 100 give a top of 50.
                buttonLayoutParams.SetMargins((item.WidgetWidth - ImageInnerSize) / 2,
                    (item.WidgetHeight - ImageSize) / 2, 0, 0);

                var trackImage = new ImageView(context)
                {
                    LayoutParameters = buttonLayoutParams,
                };

                trackImage.SetScaleType(ImageView.ScaleType.FitXy);

                trackImage.SetBackgroundResource(Resource.Drawable.svg_widget_level_phone_white);
                AddView(trackImage);

                // Label height is 35% of ImageSize. Its top margin (WidgetHeight + TextMargin) / 2
                // puts it just below the middle; for example, (200 + 10) / 2 = 105.
                FrameLayout.LayoutParams innerLayoutParams = new FrameLayout.LayoutParams(
                    -1, (int)(ImageSize * 0.35));

                innerLayoutParams.SetMargins(0, (item.WidgetHeight + TextMargin) / 2, 0, 0);

                hvoc = new TextView(context)
                {
                    LayoutParameters = innerLayoutParams,
                    Visibility = ViewStates.Visible,
                    Text = "",
                    TextSize = 12
                };
                hvoc.SetTypeface(null, TypefaceStyle.Bold);
                hvoc.SetTextColor(Color.White);
                hvoc.SetMaxWidth(ImageSize - 20);
                hvoc.Gravity = GravityFlags.Center;

                AddView(hvoc);
            }
        }

        /// <summary>
        /// One tenth of ImageSize, used only for the mode 2 label offset.
        /// </summary>
        protected int TextMargin
        {
            get { return (int)(ImageSize * 0.1); }
        }

        /// <summary>
        /// Must run after hvoc.Text is set, because the size is fitted to the current text.
        /// GetFitTextSize receives 60% of ImageSize in mode 2 and 80% in mode 0; other modes and a
        /// null label are left untouched.
        /// </summary>
        public void SetTextSize()
        {
            if (hvoc!= null && Item.SensorMode == 2)
            {
                hvoc.TextSize = (float)GetFitTextSize(paint, (double)ImageSize * 0.6, hvoc.Text);
            } else if (hvoc!= null && Item.SensorMode == 0)
            {
                hvoc.TextSize = (float)GetFitTextSize(paint, (double)ImageSize * 0.8, hvoc.Text);

            }
        }
        /// <summary>
        /// A new array is built on every read. Row 0 is the plain icon and row 1 the yellow one,
        /// matching the Image values "0" and "1" that GetIcon checks.
        /// </summary>
        public override (int, int, int)[] Icons
        {
            get
            {
                return new(int, int, int)[]
                {
                    (Resource.Drawable.svg_widget_housetouch_phone,
                        2131231338,
                        2131231339),
                    (Resource.Drawable.svg_widget_housetouch_yellow,
                        Resource.Drawable.svg_widget_housetouch_yellow_clicked,
                        2131231500),
                };
            }
        }

        public override string TypeName
        {
            get
            {
                return Resources.GetString(Resource.String.widget_touch_control_mode);
            }
        }

        /// <summary>
        /// Modes 0, 1 and 2 use the yellow series only when Item.Image is "1" and otherwise keep
        /// the plain icon. Modes 6 and 5 use their own series whatever Image holds, and any other
        /// mode defers to the base class. For example, mode 2 with Image "1" at level 3 gives
        /// yellow_sat_3, while level 5 hits default and gives the plain icon.
        /// </summary>
        public override int GetIcon()
        {
            int result = Resource.Drawable.svg_widget_housetouch_phone;

            // The edit preview always shows the plain icon, whatever the level.
            if (Context is WidgetEditActivity)
            {
                return result;
            }
            if (Item.SensorMode == 0 || Item.SensorMode == 2 || Item.SensorMode == 1)
            {
                // An Image value other than null, "0" or "1" also leaves the initial plain icon in
                // result.
                if (Item.Image == null || "0".Equals(Item.Image))
                {
                    result = Resource.Drawable.svg_widget_housetouch_phone;
                }
                else if ("1".Equals(Item.Image))
                {
                    switch (level)
                    {
                        case 0:
                            result = Resource.Drawable.svg_widget_housetouch_yellow;
                            break;
                        case 1:
                            result = Resource.Drawable.svg_widget_housetouch_yellow_sat_1;
                            break;
                        case 2:
                            result = Resource.Drawable.svg_widget_housetouch_yellow_sat_2;
                            break;
                        case 3:
                            result = Resource.Drawable.svg_widget_housetouch_yellow_sat_3;
                            break;
                        case 4:
                            result = Resource.Drawable.svg_widget_housetouch_yellow_sat_4;
                            break;
                        default:
                            result = Resource.Drawable.svg_widget_housetouch_phone;
                            break;
                    }
                }
            }
            else if (Item.SensorMode == 6)
            {
                switch (level)
                {
                    case 0:
                        result = Resource.Drawable.svg_widget_housetouch_temp;
                        break;
                    case 1:
                        result = Resource.Drawable.svg_widget_housetouch_temp_sat_1;
                        break;
                    case 2:
                        result = Resource.Drawable.svg_widget_housetouch_temp_sat_2;
                        break;
                    case 3:
                        result = Resource.Drawable.svg_widget_housetouch_temp_sat_3;
                        break;
                    case 4:
                        result = Resource.Drawable.svg_widget_housetouch_temp_sat_4;
                        break;
                    default:
                        result = Resource.Drawable.svg_widget_housetouch_phone;
                        break;
                }
            }
            else if (Item.SensorMode == 5)
            {
                switch (level)
                {
                    case 0:
                        result = Resource.Drawable.svg_widget_housetouch_tm;
                        break;
                    case 1:
                        result = Resource.Drawable.svg_widget_housetouch_tm_sat_1;
                        break;
                    case 2:
                        result = Resource.Drawable.svg_widget_housetouch_tm_sat_2;
                        break;
                    case 3:
                        result = Resource.Drawable.svg_widget_housetouch_tm_sat_3;
                        break;
                    case 4:
                        result = Resource.Drawable.svg_widget_housetouch_tm_sat_4;
                        break;
                    default:
                        result = Resource.Drawable.svg_widget_housetouch_phone;
                        break;
                }
            }
            else
            {
                result = base.GetIcon();
            }
            return result;
        }
        /// <summary>
        /// Pressed-state counterpart of GetIcon with the same branching, choosing the _clicked
        /// variant of each drawable; unlisted modes fall back to base.GetIcon().
        /// </summary>
        public int GetClickIcon()
        {
            int result = Resource.Drawable.svg_widget_housetouch_phone;

            if (Context is WidgetEditActivity)
            {
                return result;
            }
            if (Item.SensorMode == 0 || Item.SensorMode == 2 || Item.SensorMode == 1)
            {
                if (Item.Image == null || "0".Equals(Item.Image))
                {
                    result = Resource.Drawable.svg_widget_housetouch_phone;
                }
                else if ("1".Equals(Item.Image))
                {
                    switch (level)
                    {
                        case 0:
                            result = Resource.Drawable.svg_widget_housetouch_yellow_clicked;
                            break;
                        case 1:
                            result = Resource.Drawable.svg_widget_housetouch_yellow_sat_1_clicked;
                            break;
                        case 2:
                            result = Resource.Drawable.svg_widget_housetouch_yellow_sat_2_clicked;
                            break;
                        case 3:
                            result = Resource.Drawable.svg_widget_housetouch_yellow_sat_3_clicked;
                            break;
                        case 4:
                            result = Resource.Drawable.svg_widget_housetouch_yellow_sat_4_clicked;
                            break;
                        default:
                            result = Resource.Drawable.svg_widget_housetouch_phone;
                            break;
                    }
                }
            }
            else if (Item.SensorMode == 6)
            {
                switch (level)
                {
                    case 0:
                        result = Resource.Drawable.svg_widget_housetouch_temp_clicked;
                        break;
                    case 1:
                        result = Resource.Drawable.svg_widget_housetouch_temp_sat_1_clicked;
                        break;
                    case 2:
                        result = Resource.Drawable.svg_widget_housetouch_temp_sat_2_clicked;
                        break;
                    case 3:
                        result = Resource.Drawable.svg_widget_housetouch_temp_sat_3_clicked;
                        break;
                    case 4:
                        result = Resource.Drawable.svg_widget_housetouch_temp_sat_4_clicked;
                        break;
                    default:
                        result = Resource.Drawable.svg_widget_housetouch_phone;
                        break;
                }
            }
            else if (Item.SensorMode == 5)
            {
                switch (level)
                {
                    case 0:
                        result = Resource.Drawable.svg_widget_housetouch_tm_clicked;
                        break;
                    case 1:
                        result = Resource.Drawable.svg_widget_housetouch_tm_sat_1_clicked;
                        break;
                    case 2:
                        result = Resource.Drawable.svg_widget_housetouch_tm_sat_2_clicked;
                        break;
                    case 3:
                        result = Resource.Drawable.svg_widget_housetouch_tm_sat_3_clicked;
                        break;
                    case 4:
                        result = Resource.Drawable.svg_widget_housetouch_tm_sat_4_clicked;
                        break;
                    default:
                        result = Resource.Drawable.svg_widget_housetouch_phone;
                        break;
                }
            }
            else
            {
                result = base.GetIcon();
            }
            return result;
        }
        /// <summary>
        /// SetIcon and SetClickIcon both go through the level-based lookups, so they reflect the
        /// last level stored by OnExtStatus.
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
        /// In a widget menu only mode 1 reacts, and only on a Neo64 connection, by opening
        /// SensorsActivity with the item id, site id and type 5. In a settings host a tap calls
        /// ChangeIcons instead.
        /// </summary>
        protected override void OnClick()
        {
            if (Ctx is IWidgetMenu)
            {
                if (Item.SensorMode == 1)
                {
                    if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
                    {
                        Intent intent = new Intent(Ctx, typeof(SensorsActivity));
                        intent.PutExtra("menuItemId", Item.Id);
                        intent.PutExtra("siteId", Item.Site);
                        intent.PutExtra("type", 5);
                        Ctx.StartActivity(intent);
                    }
                }
            }
            else if (Ctx is IWidgetSettings)
            {
                ChangeIcons();
            }
        }

        /// <summary>
        /// Every view change is posted through RunOnUiThread, and the level is updated inside the
        /// same posted block so SetIcon sees the new value.
        /// </summary>
        public override void OnExtStatus(Site site, NeoModelExt model)
        {
            // The edit preview shows a fixed sample: level 0 and "400 ppb" in dark green for modes
            // 0 and 2, and blank text otherwise.
            if (Context is WidgetEditActivity)
            {
                (Context as Android.App.Activity).RunOnUiThread(() =>
                {
                    if (Item.SensorMode == 0 || Item.SensorMode == 2)
                    {
                        level = 0;
                        if (hvoc != null)
                        {
                            hvoc.SetPaddingRelative(0, 0, 0, 0);
                            hvoc.Text = "400 ppb";
                            SetTextSize();
                            hvoc.SetTextColor(Color.DarkGreen);
                        }
                        SetIcon();
                    }
                    else
                    {
                        if (hvoc != null)
                        {
                            hvoc.Text = "";
                        }
                    }
                });
                return;
            }
            // A negative HvocSensorNo skips all updates, so the widget keeps its last text and
            // icon.
            if (Item.HvocSensorNo >= 0)
            {
                // The index must exist in HvocSensors; otherwise modes 0 and 2 show the sensor as
                // absent.
                if(model.HvocSensors != null && model.HvocSensors.Length > Item.HvocSensorNo)
                {
                    Activity.RunOnUiThread(() =>
                    {
                        Sensor stemp;
                        stemp = model.HvocSensors[Item.HvocSensorNo];
                        // State 0 is a valid reading. State 1 shows the problem-detected message
                        // in dark orange, and any other state shows the absent message in gray.
                        // Both non-zero states set level 5.
                        if (stemp.State == 0)
                        {
                            if (Item.SensorMode == 0 || Item.SensorMode == 2)
                            {
                                if (hvoc != null)
                                {
                                    hvoc.SetPaddingRelative(0, 0, 0, 0);
                                    // NoOfDecimalPlaces is spliced into the format string; for
                                    // example, 1 gives "{0:N1} ppb", so 1234.56 prints as "1,234.6
                                    // ppb" in an en-US culture.
                                    hvoc.Text = string.Format("{0:N" + Item.NoOfDecimalPlaces.ToString() + "} ppb", stemp.Value);
                                    SetTextSize();
                                    // Thresholds are tested from the top down and the first match
                                    // wins. For example, 300 is below 660 but at least 220, giving
                                    // level 2 and yellow text; anything below 65 gives level 0 in
                                    // dark green.
                                    if (stemp.Value >= 2200)
                                    {
                                        level = 4;
                                        hvoc.SetTextColor(Color.Red);
                                    }
                                    else if (stemp.Value >= 660)
                                    {
                                        level = 3;
                                        hvoc.SetTextColor(Color.Orange);
                                    }
                                    else if (stemp.Value >= 220)
                                    {
                                        level = 2;
                                        hvoc.SetTextColor(Color.Yellow);
                                    }
                                    else if (stemp.Value >= 65)
                                    {
                                        level = 1;
                                        hvoc.SetTextColor(Color.Rgb(118, 183, 177));
                                    }
                                    else
                                    {
                                        level = 0;
                                        hvoc.SetTextColor(Color.DarkGreen);
                                    }
                                    SetTextSize();
                                }
                            }
                            else
                            {
                                // Modes without a text view still compute the level with the same
                                // thresholds, so the icon changes even though no text is shown.
                                level = stemp.Value >= 2200 ? 4 : stemp.Value >= 660 ? 3 : stemp.Value >= 220 ? 2 : stemp.Value >= 65 ? 1 : 0;
                                if (hvoc != null)
                                {
                                    hvoc.Text = "";
                                }
                            }
                        }
                        else
                        {
                            if (stemp.State == 1)
                            {
                                level = 5;
                                if (hvoc != null)
                                {
                                    hvoc.SetPaddingRelative(0, 0, 0, 0);
                                    hvoc.Text = Ctx.GetString(Resource.String.status_sensor_problemdetected);
                                    hvoc.SetTextColor(Color.DarkOrange);
                                    SetTextSize();
                                }
                            }
                            else
                            {
                                level = 5;
                                if (hvoc != null)
                                {
                                    hvoc.SetPaddingRelative(0, 0, 0, 0);
                                    hvoc.Text = Ctx.GetString(Resource.String.status_sensor_absent);
                                    hvoc.SetTextColor(Color.Gray);
                                    SetTextSize();
                                }
                            }
                        }
                        // Runs for every state so the icon always matches the level just stored.
                        SetIcon();
                    });
                } else
                {
                    // When the sensor index is missing, modes other than 0 and 2 are left
                    // unchanged.
                    Activity.RunOnUiThread(() =>
                    {
                        if (Item.SensorMode == 0 || Item.SensorMode == 2)
                        {
                            if (hvoc != null)
                            {
                                hvoc.SetPaddingRelative(0, 0, 0, 0);
                                hvoc.Text = Ctx.GetString(Resource.String.status_sensor_absent);
                                hvoc.SetTextColor(Color.Gray);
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
