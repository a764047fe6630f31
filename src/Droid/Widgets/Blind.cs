/*
 * Defines several small button widgets, each giving its base class a type name and icon tuples.
 * The widgets that derive directly from ButtonWidget either ignore clicks or open an activity, and
 * they react only when hosted in an IWidgetMenu context. The OutputWidget subclasses inherit its
 * click handling, which toggles an output. BlindUpWidget picks its icon from the linked input's
 * state instead of the output's. OnOffWidget keeps a fixed button icon and lays a centred image on
 * top that shows the output state, dimmed when the output is not controllable or not in any of the
 * user's zones.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using DraviNor.Droid.Views;
using DraviNor.Model;
using DraviNor.Model.Beans;
using System;

namespace DraviNor.Droid.Widgets
{
    /// <summary>
    /// Placeholder widget with an empty type name, a blank label and a click that does nothing.
    /// </summary>
    public class EmptyWidget : ButtonWidget
    {
        public override string TypeName => "";

        public override (int, int, int)[] Icons
        {
            get
            {
                // While the hosting widget menu is in defining mode the slot shows the add icon
                // pair. Otherwise every id in the tuple is 0, so no drawable is named.
                if (Ctx is IWidgetMenu w && w.MenuDefining)
                    return new (int, int, int)[]
                    {
                        (Resource.Drawable.add, Resource.Drawable.add_click, 2131231342)
                    };
                else
                    return new (int, int, int)[]
                    {
                        (0, 0, 0)
                    };
            }
        }

        public EmptyWidget(Context context, MenuItem item) : base(context, item)
        {
            // The label is cleared through RunOnUiThread, so the change is posted to the
            // activity's UI thread like the other view updates in these widgets.
            Activity.RunOnUiThread(() =>
            {
                name.Text = "";
            });
        }

        protected override void OnClick()
        {
        }
    }
    /// <summary>
    /// Opens EventsActivity on click, but only when the context is an IWidgetMenu. In any other
    /// context the click is ignored.
    /// </summary>
    public class EventsWidget : ButtonWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_typename_event);
        public override (int, int, int)[] Icons => new (int, int, int)[]
            {
                (Resource.Drawable.events, Resource.Drawable.events_click, 2131231153)
            };
        public EventsWidget(Context context, MenuItem item) : base(context, item)
        {

        }
        protected override void OnClick()
        {
            if (Ctx is IWidgetMenu)
            {
                var intent = new Intent(Ctx, typeof(EventsActivity));
                Ctx.StartActivity(intent);
            }
        }
    }
    /// <summary>
    /// Output widget whose icon follows the state of its linked input rather than its output.
    /// </summary>
    public class BlindUpWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_typename_blind_up);
        public override (int, int, int)[] Icons => new (int, int, int)[]
            {
                (Resource.Drawable.blind_up_on, Resource.Drawable.blind_up_on_click, 2131231603)
            };
        public override (int, int, int)[] IconsOff => new (int, int, int)[]
            {
                (Resource.Drawable.blind_up_off, Resource.Drawable.blind_up_off_click, 2131231597)
            };

        protected override void SetIcon()
        {
            // When no valid input is linked, the Icons tuple is always used. Item.Image is
            // converted to an index into the icon arrays, and both arrays here hold one tuple, so
            // only index 0 is in range.
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
                    var n = Convert.ToInt32(Item.Image);
                    button.SetBackgroundResource(Icons[n].Item1);
                }
                else
                    button.SetBackgroundResource(Icons[0].Item1);
            }
            else if (Item.Image != null)
            {
                var n = Convert.ToInt32(Item.Image);
                // An active input (IsInputOn 1) selects the IconsOff pair and an inactive one (0)
                // selects the Icons pair. For example, input on with Image null draws
                // IconsOff[0].Item1.
                if (IsInputOn == 1 || IconsOff.Length == 0)
                    button.SetBackgroundResource(IconsOff[n].Item1);
                else
                    button.SetBackgroundResource(Icons[n].Item1);
            }
            else
            {
                if (IsInputOn == 1 || IconsOff.Length == 0)
                    button.SetBackgroundResource(IconsOff[0].Item1);
                else
                    button.SetBackgroundResource(Icons[0].Item1);
            }
        }

        /// <summary>
        /// Makes the same choice as SetIcon but takes Item2 of the selected tuple.
        /// </summary>
        protected override void SetClickIcon()
        {
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
                    var n = Convert.ToInt32(Item.Image);
                    button.SetBackgroundResource(Icons[n].Item2);
                }
                else
                    button.SetBackgroundResource(Icons[0].Item2);
            }
            else if (Item.Image != null)
            {
                var n = Convert.ToInt32(Item.Image);
                if (IsInputOn == 1 || IconsOff.Length == 0)
                    button.SetBackgroundResource(IconsOff[n].Item2);
                else
                    button.SetBackgroundResource(Icons[n].Item2);
            }
            else
            {
                if (IsInputOn == 1 || IconsOff.Length == 0)
                    button.SetBackgroundResource(IconsOff[0].Item2);
                else
                    button.SetBackgroundResource(Icons[0].Item2);
            }
        }

        public BlindUpWidget(Context context, MenuItem item) : base(context, item)
        {

        }
    }
    /// <summary>
    /// Opens FailuresActivity on click, but only inside an IWidgetMenu context. Other contexts
    /// ignore the click.
    /// </summary>
    public class FailuresWidget : ButtonWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_typename_failures);
        public override (int, int, int)[] Icons => new (int, int, int)[]
            {
                (Resource.Drawable.failures_stat, Resource.Drawable.failures_stat_click, 2131231493)
            };
        public FailuresWidget(Context context, MenuItem item) : base(context, item)
        {

        }
        protected override void OnClick()
        {
            if (Ctx is IWidgetMenu)
            {
                var intent = new Intent(Ctx, typeof(FailuresActivity));
                Ctx.StartActivity(intent);
            }
        }
    }
    /// <summary>
    /// Supplies only a type name and an icon. Clicks, status and satellites come from OutputWidget.
    /// IconsOff stays empty, so the icon does not change with the output state.
    /// </summary>
    public class LeftWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_typename_left);
        public override (int, int, int)[] Icons => new (int, int, int)[]
            {
                (Resource.Drawable.left_arrow, Resource.Drawable.left_arrow_click, 2131231139) 
            };
        public LeftWidget(Context context, MenuItem item) : base(context, item)
        {

        }
    }
    /// <summary>
    /// OutputWidget's SetIcon uses Icons while IsOn is true and IconsOff otherwise. TraceOutput is
    /// false, so no output satellite is created.
    /// </summary>
    public class OneZeroWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_typename_one_zero);
        public override (int, int, int)[] Icons => new (int, int, int)[]
            {
                (Resource.Drawable.one_zero_n, Resource.Drawable.one_zero, Resource.Drawable.one_zero_f) 
            };
        public override (int, int, int)[] IconsOff => new (int, int, int)[]
            {
                (Resource.Drawable.one_zero_6n, Resource.Drawable.one_zero_6, Resource.Drawable.one_zero_6f)
            };
        public override bool TraceOutput => false;
        public OneZeroWidget(Context context, MenuItem item) : base(context, item)
        {

        }
    }
    /// <summary>
    /// The button's own icon stays fixed because there is no IconsOff. The output state is shown
    /// instead through an extra image laid over the button.
    /// </summary>
    public class OnOffWidget : OutputWidget
    {
        private readonly int imageOn = Resource.Drawable.one_zero_generator;
        private readonly int imageOff = Resource.Drawable.one_zero_off_generator;
        /// <summary>
        /// Overlay image, created in the constructor and changed only inside RunOnUiThread
        /// callbacks in OnStatus.
        /// </summary>
        private readonly Android.Widget.ImageView image;

        public override string TypeName => Resources.GetString(Resource.String.widget_typename_on_off);
        public override (int, int, int)[] Icons => new (int, int, int)[]
            {
                (Resource.Drawable.one_zero_immo_on, Resource.Drawable.one_zero_immo, 2131231339)
            };
        /// <summary>
        /// The overlay is 60% of ImageSize. For example, an ImageSize of 100 gives a 60 by 60
        /// image, cast down to an int.
        /// </summary>
        protected override int ImageInnerSize => (int)(ImageSize * 0.6);
        public override bool TraceOutput => false;
        public OnOffWidget(Context context, MenuItem item) : base(context, item)
        {
            // The overlay starts invisible with the off picture and only becomes visible once
            // OnStatus maps it to an output.
            var imageLayout = new Android.Widget.FrameLayout.LayoutParams(ImageInnerSize, ImageInnerSize)
            {
                Gravity = GravityFlags.Center
            };
            image = new Android.Widget.ImageView(context)
            {
                LayoutParameters = imageLayout,
                Visibility = ViewStates.Invisible
            };
            image.SetBackgroundResource(imageOff);
            this.AddView(image);
        }
        /// <summary>
        /// Replaces OutputWidget.OnStatus without calling the base version. For this widget, IsOn,
        /// IsInputOn, the button dimming and the satellites are therefore not updated; only the
        /// overlay changes.
        /// </summary>
        public override void OnStatus(Site site, Model.NeoModel model)
        {
            // On the edit screen the overlay always previews the on picture with no dimming.
            if (Context is WidgetEditActivity)
            {
                (Context as Android.App.Activity).RunOnUiThread(() =>
                {
                    image.SetBackgroundResource(imageOn);
                    image.Visibility = ViewStates.Visible;
                    image.Background.ClearColorFilter();
                    image.Invalidate();
                });
            }
            else
            {
                // The output number must be set and must fall within model.Outputs. Otherwise the
                // overlay is hidden.
                if (Item.OutputNo > -1 && model.Outputs.Count > Item.OutputNo)
                {
                    var noControl = model.Outputs[Item.OutputNo].NoControl;
                    // noAccess is true when no config has been received yet, or when no zone that
                    // lists this output is granted by Con.Access. For example, an output listed
                    // only in Zone2Outputs with IsZone2 false is treated as inaccessible.
                    var noAccess = Con.LastConfig != null
                        ? !(Con.LastConfig.Zone1Outputs[Item.OutputNo] && Con.Access.IsZone1 ||
                        Con.LastConfig.Zone2Outputs[Item.OutputNo] && Con.Access.IsZone2 ||
                        Con.LastConfig.Zone3Outputs[Item.OutputNo] && Con.Access.IsZone3 ||
                        Con.LastConfig.Zone4Outputs[Item.OutputNo] && Con.Access.IsZone4)
                        : true;
                    var isOn = model.Outputs[Item.OutputNo].IsOn;

                    // noControl, noAccess and isOn are read before posting, so the UI callback
                    // works on these captured values.
                    Activity.RunOnUiThread(() =>
                    {
                        if (noControl || noAccess)
                        {
                            image.SetBackgroundResource(imageOff);
                            image.Visibility = ViewStates.Visible;
                            // Dims the off picture with translucent black (alpha 150 of 255).
                            // SrcAtop limits the tint to the drawable's own pixels.
                            image.Background.SetColorFilter(new Color(0, 0, 0, 150), PorterDuff.Mode.SrcAtop);
                            image.Invalidate();
                        }
                        else
                        {
                            // ClearColorFilter in both branches removes any dimming left over from
                            // an earlier status in which the output was not controllable.
                            if (isOn)
                            {
                                image.SetBackgroundResource(imageOn);
                                image.Visibility = ViewStates.Visible;
                                image.Background.ClearColorFilter();
                                image.Invalidate();
                            }
                            else
                            {
                                image.SetBackgroundResource(imageOff);
                                image.Visibility = ViewStates.Visible;
                                image.Background.ClearColorFilter();
                                image.Invalidate();
                            }
                        }
                    });
                }
                else
                {
                    // The output is unmapped or missing from the model, so the overlay is hidden
                    // entirely.
                    Activity.RunOnUiThread(() =>
                    {
                        image.Visibility = ViewStates.Invisible;
                    });
                }
            }
        }
    }
}
