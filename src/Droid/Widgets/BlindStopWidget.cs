/*
 * Output widget that stops a blind. It supplies only its type name and one Icons tuple, whose
 * third drawable is a select image, and inherits all of its behaviour.
 */
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public class BlindStopWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.BlindStopWidget);

        public override (int, int, int)[] Icons =>
            new (int, int, int)[]
            {
                (Resource.Drawable.output_blind_stop_state_0, Resource.Drawable.output_blind_stop_click_state_0, Resource.Drawable.output_blind_stop_select),
            };

        public BlindStopWidget(Android.Content.Context context, MenuItem item) : base(context, item)
        {
        }
    }
}
