/*
 * Defines the garden-light output widget with a localized label, one tuple each of on and off
 * drawables, and TraceOutput forced to false. Unlike the curtain and garage widgets, it overrides
 * neither SetIcon nor SetClickIcon, so its icon choice follows OutputWidget's own rules.
 */
using Android.Content;
using Android.Graphics;
using DraviNor.Model.Beans;
using static Android.Icu.Text.CaseMap;

namespace DraviNor.Droid.Widgets
{
    public class GardenLightWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.lbl_widget_garden_light);

        public override (int, int, int)[] Icons => new[] {
            (Resource.Drawable.ui_button_garden_light_on, Resource.Drawable.ui_button_garden_light_on_tap, Resource.Drawable.ui_button_garden_light_transition)
        };

        public override (int, int, int)[] IconsOff => new[] {
            (Resource.Drawable.ui_button_garden_light_off, Resource.Drawable.ui_button_garden_light_off_tap, Resource.Drawable.ui_button_garden_light_transition)
        };

        public override bool TraceOutput => false;

        public GardenLightWidget(Context context, MenuItem item)
            : base(context, item)
        {
        }
    }
}
