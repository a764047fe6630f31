/*
 * Output widget for a ceiling lamp. It supplies on drawables as Icons and off drawables as
 * IconsOff for the inherited OutputWidget code to choose between, and turns TraceOutput off. It
 * adds no icon or click logic of its own.
 */
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public class CeilLampWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.CeilLampWidget);

        public override (int, int, int)[] Icons =>
            new (int, int, int)[]
            {
                (Resource.Drawable.output_ceil_lamp_on_state_0, Resource.Drawable.output_ceil_lamp_on_click_state_0, Resource.Drawable.output_ceil_lamp_on_disabled),
            };

        public override (int, int, int)[] IconsOff =>
            new (int, int, int)[]
            {
                (Resource.Drawable.output_ceil_lamp_off_state_0, Resource.Drawable.output_ceil_lamp_off_click_state_0, Resource.Drawable.output_ceil_lamp_off_disabled),
            };

        public override bool TraceOutput => false;

        public CeilLampWidget(Android.Content.Context context, MenuItem item) : base(context, item)
        {
        }
    }
}
