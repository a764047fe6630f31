/*
 * Declares an output widget whose behaviour comes from the base class, giving it one default icon
 * tuple for the normal set, one for the off set, and TraceOutput returning false.
 */
using Android.Content;
using Android.Widget;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{

    public class SprinklerWidget : OutputWidget
    {

        public override string TypeName => Resources.GetString(2131821494);

        public override (int, int, int)[] Icons => new (int, int, int)[]
        {
            (2131231624,2131231625,2131231626),//default
        };

        public override (int, int, int)[] IconsOff => new (int, int, int)[]
        {
            (2131231621,2131231622,2131231623),//default
        };

        public override bool TraceOutput => false;

        public SprinklerWidget(Context context, MenuItem item) : base(context, item)
        {

        }

    }

}
