/*
 * Output widget for a combined curtain open/close action. It supplies only its type name and one
 * Icons tuple, and leaves icon selection and click handling to the inherited OutputWidget code.
 */
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public class CurtainOpenCloseWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.CurtainOpenCloseWidget);

        public override (int, int, int)[] Icons =>
            new (int, int, int)[]
            {
                (Resource.Drawable.output_curtain_openclose_state_0, Resource.Drawable.output_curtain_openclose_click_state_0, Resource.Drawable.output_curtain_openclose_disabled),
            };


        public CurtainOpenCloseWidget(Android.Content.Context context, MenuItem item) : base(context, item)
        {
        }
    }
}
