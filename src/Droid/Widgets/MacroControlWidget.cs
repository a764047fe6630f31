/*
 * Macro control button that sends its configured macro command when tapped from a widget menu. It
 * shows a small state indicator in the lower-left corner of the icon. The constructor adds the
 * indicator after the base button is built. OnStatus reads the macro's state byte from each status
 * model and, on the UI thread, swaps the indicator image or hides it. Several rows of the Icons
 * table repeat tuples used by other widgets, such as the blind-down, bulb-off, down and
 * garage-gate ones.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using DraviNor.Model;
using ImageButton = Android.Widget.ImageButton;
using MenuItem = DraviNor.Model.Beans.MenuItem;

namespace DraviNor.Droid.Widgets
{
    public class MacroControlWidget : ButtonWidget
    {
        public MacroControlWidget(Context context, MenuItem item) : base(context, item)
        {
            FrameLayout.LayoutParams stateSatelliteLayoutParams = new FrameLayout.LayoutParams(
                SatelliteSize, SatelliteSize);

            // Aligns the indicator's left edge and bottom with those of the image. For ImageSize
            // 100 in a 200 × 200 widget, SatelliteSize is 15 and the margins are (200 − 100) / 2 =
            // 50 and (200 + 100) / 2 − 15 = 135.
            stateSatelliteLayoutParams.SetMargins(
                (item.WidgetWidth - ImageSize) / 2,
                (item.WidgetHeight + ImageSize) / 2 - SatelliteSize,
                0, 0);

            stateSatellite = new ImageView(context)
            {
                LayoutParameters = stateSatelliteLayoutParams,
                Visibility = ViewStates.Visible,
            };
            stateSatellite.SetBackgroundResource(Resource.Drawable.svg_widget_macrocontrol_default);
            AddView(stateSatellite);
        }

        /// <summary>
        /// 15% of ImageSize, truncated to an int.
        /// </summary>
        protected int SatelliteSize
        {
            get { return (int)(ImageSize * 0.15); }
        }

        /// <summary>
        /// Its null initializer runs before the constructor body, which then assigns the view, so
        /// the field is set once construction finishes.
        /// </summary>
        protected ImageView stateSatellite = null;

        public override string TypeName => Resources.GetString(Resource.String.widget_macrocontrol);

        public override (int, int, int)[] Icons => new(int, int, int)[]
        {
            (2131230993, 2131230994, 2131230995),
            (2131230996, 2131230997, 2131230998),
            (2131230999, 2131231000, 2131231001),
            (2131231002, 2131231003, 2131231004),
            (2131231005, 2131231006, 2131231007),
            (2131231008, 2131231009, 2131231010),
            (2131231011, 2131231012, 2131231013),
            (2131231014, 2131231015, 2131231016),
            (2131231017, 2131231018, 2131231019),
            (2131231355, 2131231356, 2131231357),
            (2131231310, 2131231311, 2131231312),
            (2131231397, 2131231398, 2131231399),
            (Resource.Drawable.svg_widget_blinddown_phone, Resource.Drawable.svg_widget_blinddown_phone_clicked, 2131231597),
            (2131231607, 2131231608, 2131231609),
            (2131231604, 2131231605, 2131231606),
            (2131231424, 2131231425, 2131231426),
            (2131231265, 2131231272, 2131231279),
            (Resource.Drawable.svg_widget_relaybulbhq_phone, Resource.Drawable.svg_widget_relaybulbhq_phone_clicked, 2131231612),
            (Resource.Drawable.svg_widget_locomotive_forward_red, 2131230981, 2131230982),
            (2131231471, 2131231472, 2131231473),
            (2131231137, 2131231138, 2131231139),
            (Resource.Drawable.svg_widget_garagegategraphic_red, Resource.Drawable.svg_widget_garagegategraphic_red_phone, 2131231038),
            (2131230910, 2131230911, 2131230912),
            (2131231020, 2131231021, 2131231022),
            (2131231519, 2131231520, 2131231521),
            (2131231053, 2131231054, 2131231055),
            (2131231621, 2131231622, 2131231623),
            (2131231415, 2131231416, 2131231417),
            (2131231268, 2131231269, 2131231270),
            (2131231598, 2131231599, 2131231600),
            (2131231095, 2131231096, 2131231097),
            (2131231092, 2131231093, 2131231094),
            (2131231421, 2131231422, 2131231423),
            (2131231412, 2131231413, 2131231414),
            (2131231322, 2131231323, 2131231324),
            (2131231319, 2131231320, 2131231321),
            (2131231435, 2131231436, 2131231437),
            (2131231430, 2131231431, 2131231432),
            (2131231433, 2131231434, 2131231438),
            (2131230904, 2131230905, 2131230906),
            (2131230899, 2131230900, 2131230901),
            (2131230902, 2131230903, 2131230907),
            (2131231173, 2131231174, 2131231175),
            (2131231168, 2131231169, 2131231170),
            (2131231171, 2131231172, 2131231176),
            (2131230896, 2131230897, 2131230898),
            (2131230908, 2131230909, 2131230913),
            (2131231032, 2131231033, 2131231034),
            (2131231035, 2131231036, 2131231037),
            (2131231129, 2131231130, 2131231131),
            (2131231127, 2131231128, 2131231132),
            (2131231133, 2131231134, 2131231135),
        };

        /// <summary>
        /// In a menu host the tap sends MacroControlNo with MacroControlCommand through Con. In a
        /// settings host it calls ChangeIcons, and in other hosts it does nothing.
        /// </summary>
        protected override void OnClick()
        {
            if (Ctx is IWidgetMenu menu)
            {
                Con.MacroControl(Item.MacroControlNo, Item.MacroControlCommand);
            }
            else if (Ctx is IWidgetSettings settings)
            {
                ChangeIcons();
            }
        }

        public override void OnStatus(Site site, NeoModel model)
        {
            // The state byte is read before posting to the UI thread, so the closure uses the
            // value from this particular model.
            byte state = model.MacroControlStates[Item.MacroControlNo];
            Activity.RunOnUiThread(() =>
            {
                // States 1, 2 and 4 show the forward indicator and state 3 the default one. Any
                // other value hides the indicator without changing its image.
                if (state == 2 || state == 1 || state == 4)
                {
                    stateSatellite.Visibility = ViewStates.Visible;
                    stateSatellite.SetBackgroundResource(Resource.Drawable.svg_widget_macrocontrol_forward);
                }
                else if (state == 3)
                {
                    stateSatellite.Visibility = ViewStates.Visible;
                    stateSatellite.SetBackgroundResource(Resource.Drawable.svg_widget_macrocontrol_default);
                }
                else
                {
                    stateSatellite.Visibility = ViewStates.Invisible;
                }
            });
        }
    
    }
}
