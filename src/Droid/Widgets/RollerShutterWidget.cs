/*
 * Builds a button widget for roller shutters, adding up to three small satellite images around the
 * main image and, when it controls exactly one shutter, a text label for that shutter's reported
 * value. A click either opens RollerShuttersActivity or sends a SetRollerShutter command through
 * Con, and RollerShutterControlType picks the form: 0 composed mask, 1 per group, 2 common.
 * OnStatus reads the model and lights the input satellite from the input state. It lights the up
 * and down satellites when any tracked shutter or group is moving, and writes the value text,
 * posting every view change through Activity.RunOnUiThread. When Image is "3" and the action is 3,
 * the icon follows RollerShutterValue in ten-point bands instead of the base icon choice.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;
using System.Linq;

namespace DraviNor.Droid.Widgets
{

    public class RollerShutterWidget : ButtonWidget
    {

        /// <summary>
        /// Created only when Item.InputNo is greater than -1; OnStatus checks the same condition
        /// before touching it, so it is never used while null.
        /// </summary>
        protected ImageView inputSatellite;

        protected ImageView upSatellite;

        protected ImageView downSatellite;

        /// <summary>
        /// Readonly and assigned only in the constructor; it stays null unless control type is 0
        /// with exactly one shutter in RollerShutterSet, which is why SetTextSize and OnStatus
        /// check it for null.
        /// </summary>
        protected readonly TextView val;

        public override string TypeName => Resources.GetString(2131821068);

        /// <summary>
        /// Satellite side is 15% of ImageSize, truncated to int: an ImageSize of 200 gives 30, and
        /// 105 gives 15 (15.75 truncated).
        /// </summary>
        protected int SatelliteSize => (int)(ImageSize * 0.15);

        /// <summary>
        /// Each tuple holds three drawable resource ids for one icon choice, with the first entry
        /// marked as the default; the expression-bodied property builds a new array on every read.
        /// </summary>
        public override (int, int, int)[] Icons => new (int, int, int)[]
        {
            (2131231595,2131231596,2131231597),//default
            (2131231607,2131231608,2131231609),
            (2131231604,2131231605,2131231606),
            (2131231576,2131231578,2131231579),
            (2131231427,2131231428,2131231429),
            (2131231424,2131231425,2131231426),
            (2131231281,2131231289,2131231296),
            (2131231265,2131231272,2131231279),
            (2131231613,2131231614,2131231618),
            (2131231610,2131231611,2131231612),
            (2131230980,2131230981,2131230982),
            (2131231471,2131231472,2131231473),
            (2131231137,2131231138,2131231139),
            (2131231355,2131231356,2131231357),
            (2131231030,2131231031,2131231038),
            (2131230910,2131230911,2131230912),
            (2131231023,2131231024,2131231025),
            (2131231020,2131231021,2131231022),
            (2131231528,2131231529,2131231530),
            (2131231519,2131231520,2131231521),
            (2131231056,2131231057,2131231058),
            (2131231053,2131231054,2131231055),
            (2131231624,2131231625,2131231626),
            (2131231621,2131231622,2131231623),
            (2131231418,2131231419,2131231420),
            (2131231415,2131231416,2131231417),
            (2131231285,2131231286,2131231287),
            (2131231268,2131231269,2131231270),
            (2131231598,2131231599,2131231600),
            (2131231095,2131231096,2131231097),
            (2131231092,2131231093,2131231094),
            (2131231421,2131231422,2131231423),
            (2131231412,2131231413,2131231414),
            (2131231322,2131231323,2131231324),
            (2131231319,2131231320,2131231321),
            (2131231435,2131231436,2131231437),
            (2131231430,2131231431,2131231432),
            (2131231433,2131231434,2131231438),
            (2131230904,2131230905,2131230906),
            (2131230899,2131230900,2131230901),
            (2131230902,2131230903,2131230907),
            (2131231173,2131231174,2131231175),
            (2131231168,2131231169,2131231170),
            (2131231171,2131231172,2131231176),
            (2131230896,2131230897,2131230898),
            (2131230908,2131230909,2131230913),
            (2131231032,2131231033,2131231034),
            (2131231035,2131231036,2131231037),
            (2131231129,2131231130,2131231131),
            (2131231127,2131231128,2131231132),
            (2131231133,2131231134,2131231135),
        };

        /// <summary>
        /// Children are placed by top-left margins relative to a centred image square of side
        /// ImageSize inside a WidgetWidth by WidgetHeight frame; with 300 by 300, ImageSize 200 and
        /// SatelliteSize 30, the square spans 50 to 250 on each axis.
        /// </summary>
        public RollerShutterWidget(Context context, MenuItem item) : base(context, item)
        {

            if (item.InputNo > -1)
            {
                var satelliteParams = new FrameLayout.LayoutParams(SatelliteSize, SatelliteSize);
                // Bottom-left corner of the image square: left (300 - 200) / 2 = 50, top (300 +
                // 200) / 2 - 30 = 220 with the numbers above.
                satelliteParams.SetMargins((item.WidgetWidth - ImageSize) / 2, (item.WidgetHeight + ImageSize) / 2 - SatelliteSize, 0, 0);
                inputSatellite = new ImageView(context)
                {
                    LayoutParameters = satelliteParams,
                    Visibility = ViewStates.Visible
                };
                // Every satellite starts with the same background that OnStatus later uses for the
                // inactive state.
                inputSatellite.SetBackgroundResource(2131230954);
                AddView(inputSatellite);
            }

            var downSatelliteParams = new FrameLayout.LayoutParams(SatelliteSize, SatelliteSize);
            // Bottom-right corner: left (300 + 200) / 2 - 30 = 220, top 220.
            downSatelliteParams.SetMargins((item.WidgetWidth + ImageSize) / 2 - SatelliteSize, (item.WidgetHeight + ImageSize) / 2 - SatelliteSize, 0, 0);
            downSatellite = new ImageView(context)
            {
                LayoutParameters = downSatelliteParams,
                Visibility = ViewStates.Visible
            };
            downSatellite.SetBackgroundResource(2131230954);
            AddView(downSatellite);

            var upSatelliteParams = new FrameLayout.LayoutParams(SatelliteSize, SatelliteSize);
            // Top-right corner: left 220, top (300 - 200) / 2 = 50.
            upSatelliteParams.SetMargins((item.WidgetWidth + ImageSize) / 2 - SatelliteSize, (item.WidgetHeight - ImageSize) / 2, 0, 0);
            upSatellite = new ImageView(context)
            {
                LayoutParameters = upSatelliteParams,
                Visibility = ViewStates.Visible
            };
            upSatellite.SetBackgroundResource(2131230954);
            AddView(upSatellite);

            // The value label is only created for composed control with exactly one shutter in the
            // set, so there is a single value to show.
            if (Item.RollerShutterControlType == 0 && Item.RollerShutterSet != null && Item.RollerShutterSet.GetList().Count == 1)
            {
                val = new TextView(context)
                {
                    Visibility = ViewStates.Visible,
                    Text = ""
                };
                // SetTextSize must run before the bounds are measured below, because the measured
                // height depends on the paint's current text size.
                SetTextSize();
                val.SetTypeface(null, TypefaceStyle.Bold);
                val.SetTextColor(Color.White);
                val.SetMaxLines(1);
                val.Gravity = GravityFlags.CenterHorizontal;
                AddView(val);
                var bounds = new Rect();
                // Measures the sample text "100" to get a glyph height; the label sits at the
                // image square's top-left corner, lifted by a third of that height.
                val.Paint.GetTextBounds("100", 0, 3, bounds);
                var height = bounds.Height();
                var valLayoutParams = new FrameLayout.LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
                valLayoutParams.SetMargins((item.WidgetWidth - ImageSize) / 2, (item.WidgetHeight - ImageSize) / 2 - (height / 3), 0, 0);
                val.LayoutParameters = valLayoutParams;
            }
        }

        /// <summary>
        /// For image "3" with action 3, picks a drawable by RollerShutterValue in bands: above 95,
        /// then above 85, 75 and so on down to above 5, with 5 or less (negatives included) as the
        /// last. A value of 50 fails &gt; 55 and passes &gt; 45; any other image or action defers
        /// to the base icon.
        /// </summary>
        public override int GetIcon()
        {
            if ("3".Equals(Item.Image) && Item.RollerShutterAction == 3)
            {
                if (Item.RollerShutterValue > 95)
                    return 2131231562;
                if (Item.RollerShutterValue > 85)
                    return 2131231589;
                if (Item.RollerShutterValue > 75)
                    return 2131231586;
                if (Item.RollerShutterValue > 65)
                    return 2131231583;
                if (Item.RollerShutterValue > 55)
                    return 2131231580;
                if (Item.RollerShutterValue > 45)
                    return 2131231576;
                if (Item.RollerShutterValue > 35)
                    return 2131231573;
                if (Item.RollerShutterValue > 25)
                    return 2131231570;
                if (Item.RollerShutterValue > 15)
                    return 2131231567;
                if (Item.RollerShutterValue > 5)
                    return 2131231561;
                return 2131231558;
            }
            return base.GetIcon();
        }

        /// <summary>
        /// Same bands as GetIcon but with the pressed-state drawables; outside the "3" and action 3
        /// case it returns one fixed drawable instead of deferring to the base.
        /// </summary>
        public int GetClickIcon()
        {
            if ("3".Equals(Item.Image) && Item.RollerShutterAction == 3)
            {
                if (Item.RollerShutterValue > 95)
                    return 2131231563;
                if (Item.RollerShutterValue > 85)
                    return 2131231590;
                if (Item.RollerShutterValue > 75)
                    return 2131231587;
                if (Item.RollerShutterValue > 65)
                    return 2131231584;
                if (Item.RollerShutterValue > 55)
                    return 2131231581;
                if (Item.RollerShutterValue > 45)
                    return 2131231578;
                if (Item.RollerShutterValue > 35)
                    return 2131231574;
                if (Item.RollerShutterValue > 25)
                    return 2131231571;
                if (Item.RollerShutterValue > 15)
                    return 2131231568;
                if (Item.RollerShutterValue > 5)
                    return 2131231565;
                return 2131231559;
            }
            return 2131231559;
        }

        protected override void SetIcon()
        {
            if ("3".Equals(Item.Image) && Item.RollerShutterAction == 3)
                button.SetBackgroundResource(GetIcon());
            else
                base.SetIcon();
        }

        protected override void SetClickIcon()
        {
            if ("3".Equals(Item.Image) && Item.RollerShutterAction == 3)
                button.SetBackgroundResource(GetClickIcon());
            else
                base.SetClickIcon();
        }

        /// <summary>
        /// Long press opens WidgetEditActivity, passing the widget id and its placement (place,
        /// page, column, row) as extras.
        /// </summary>
        protected override void OnLongClick()
        {
            var intent = new Intent(Context, typeof(WidgetEditActivity));
            intent.PutExtra("widgetId", Item.Id);
            intent.PutExtra("place", Item.Place);
            intent.PutExtra("pageNo", Item.PageNo);
            intent.PutExtra("column", Item.Column);
            intent.PutExtra("row", Item.Row);
            Context.StartActivity(intent);
        }

        /// <summary>
        /// The hosting context decides: an IWidgetMenu controls shutters, an IWidgetSettings calls
        /// ChangeIcons, and any other context ignores the click.
        /// </summary>
        protected override void OnClick()
        {
            if (Ctx is IWidgetMenu)
            {
                // With ShowRollerShutterScreen set, the click opens RollerShuttersActivity for
                // this site and item and sends no command.
                if (Item.ShowRollerShutterScreen)
                {
                    var intent = new Intent(Context, typeof(RollerShuttersActivity));
                    intent.PutExtra("siteId", Item.Site);
                    intent.PutExtra("itemId", Item.Id);
                    Ctx.StartActivity(intent);
                }
                else
                {
                    if (Item.RollerShutterControlType == 0)
                    {
                        // Composed control sends one command covering every shutter in the set
                        // through its mask; with no set, nothing is sent.
                        if (Item.RollerShutterSet != null)
                            Con.SetRollerShutter(NeoModel.RollerShutterControlType.Composed, Item.RollerShutterAction, 0, Item.RollerShutterValue, Item.RollerShutterSet.GetMask());
                    }
                    else if (Item.RollerShutterControlType == 1)
                    {
                        // Group control sends a separate command for each selected group index
                        // from 0 to 3; with groups 1 and 3 selected, two commands go out carrying
                        // 1 and 3.
                        for (var i = 0; i < 4; i++)
                            if (Item.RollerShutterGroupSet != null && Item.RollerShutterGroupSet.Get(i))
                                Con.SetRollerShutter(NeoModel.RollerShutterControlType.Group, Item.RollerShutterAction, (byte)i, Item.RollerShutterValue);
                    }
                    else if (Item.RollerShutterControlType == 2)
                    {
                        // Common control sends a single command with target number 0.
                        Con.SetRollerShutter(NeoModel.RollerShutterControlType.Common, Item.RollerShutterAction, 0, Item.RollerShutterValue);
                    }

                }
            }
            else if (Ctx is IWidgetSettings)
            {
                ChangeIcons();
            }

        }

        public override void OnStatus(Site site, NeoModel model)
        {
            if (Item.InputNo > -1)
            {
                // An input number past the end of the model's input list hides the satellite
                // instead of showing the inactive image.
                if (model.Inputs.Count > Item.InputNo && Item.InputNo > -1)
                {
                    var variable = model.Inputs[Item.InputNo].State;
                    // The raw state is cast to Input.InputModes: On, ContactBOn and VariableOn
                    // show the active image, and every other mode shows the inactive one.
                    switch ((Input.InputModes)variable)
                    {
                        case Input.InputModes.On:
                        case Input.InputModes.ContactBOn:
                        case Input.InputModes.VariableOn:
                            {
                                Activity.RunOnUiThread(() =>
                                {
                                    inputSatellite.SetBackgroundResource(2131231515);
                                });
                                break;
                            }
                        default:
                            {
                                Activity.RunOnUiThread(() =>
                                {
                                    inputSatellite.SetBackgroundResource(2131230954);
                                });
                                break;
                            }
                    }
                }
                else
                {
                    Activity.RunOnUiThread(() =>
                    {
                        inputSatellite.Visibility = ViewStates.Invisible;
                    });
                }
            }

            // moveUp and moveDown are ORed across all tracked shutters or groups, so one moving
            // unit is enough to light its satellite; both stay false when the model has no shutter
            // list.
            bool moveUp = false;
            bool moveDown = false;

            if (model.RollerShutters != null)
            {
                if (Item.RollerShutterControlType == 0)
                {
                    if (model.RollerShutters != null && Item.RollerShutterSet != null)
                    {
                        var list = Item.RollerShutterSet.GetList();
                        for (var i = 0; i < list.Count; i++)
                        {
                            var no = list.ElementAt(i);
                            var rs = model.RollerShutters.Where(x => x.No == no).FirstOrDefault();
                            // Shutters missing from the model or with ShowInfo false are skipped,
                            // so they neither light satellites nor change the value text.
                            if (rs != null && rs.ShowInfo)
                            {
                                if (rs.Up) moveUp = true;
                                if (rs.Down) moveDown = true;
                                if (val != null)
                                {
                                    string text;
                                    // Label text is "<<>>" during calibration, the number when Val
                                    // is 0 or more, and empty otherwise: Val 42 shows "42", and
                                    // Val -1 shows nothing.
                                    if (rs.Calibration)
                                        text = "<<>>";
                                    else if (rs.Val >= 0)
                                        text = rs.Val + "";
                                    else
                                        text = "";
                                    // text is declared inside the loop, so each posted lambda
                                    // captures the value from its own iteration.
                                    Activity.RunOnUiThread(() =>
                                    {
                                        val.Text = text;
                                    });
                                }
                            }
                        }
                    }
                }
                else if (Item.RollerShutterControlType == 1)
                {
                    // Groups are looked up in RollerShuttersGroups and have no ShowInfo filter,
                    // yet this branch still needs model.RollerShutters to be non-null because of
                    // the outer check.
                    if (model.RollerShuttersGroups != null && Item.RollerShutterGroupSet != null)
                    {
                        var list = Item.RollerShutterGroupSet.GetList();
                        for (var i = 0; i < list.Count; i++)
                        {
                            var no = list.ElementAt(i);
                            var rs = model.RollerShuttersGroups.Where(x => x.No == no).FirstOrDefault();
                            if (rs != null)
                            {
                                if (rs.Up) moveUp = true;
                                if (rs.Down) moveDown = true;
                            }
                        }
                    }
                }
                else if (Item.RollerShutterControlType == 2)
                {
                    // Common control scans every shutter in the model that has ShowInfo set.
                    if (model.RollerShutters != null)
                    {
                        for (var i = 0; i < model.RollerShutters.Count; i++)
                        {
                            var rs = model.RollerShutters[i];
                            if (rs != null && rs.ShowInfo)
                            {
                                if (rs.Up) moveUp = true;
                                if (rs.Down) moveDown = true;
                            }
                        }
                    }
                }
            }

            // Both direction satellites are refreshed on every status, switching between the
            // active and inactive images.
            Activity.RunOnUiThread(() =>
            {
                upSatellite.SetBackgroundResource(moveUp ? 2131231515 : 2131230954);
                downSatellite.SetBackgroundResource(moveDown ? 2131231515 : 2131230954);
            });

        }

        /// <summary>
        /// Text size is ImageSize / 20 in integer division, so an ImageSize of 210 gives 10; it
        /// does nothing when there is no label.
        /// </summary>
        public void SetTextSize()
        {
            if (val != null)
                val.TextSize = ImageSize / 20;
        }

    }

}
