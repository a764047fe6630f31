/*
 * Output widget for the blind up/down action. It supplies only its type name and one Icons tuple,
 * whose third drawable is a select image, and inherits all of its behaviour.
 */
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public class BlindUpDownWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.BlindUpDownWidget);

        public override (int, int, int)[] Icons =>
            new (int, int, int)[]
            {
                (Resource.Drawable.output_blind_up_down_state_0, Resource.Drawable.output_blind_up_down_click_state_0, Resource.Drawable.output_blind_up_down_select),
            };

        public BlindUpDownWidget(Android.Content.Context context, MenuItem item) : base(context, item)
        {
        }
    }
}
