/*
 * Declares an output widget that relies entirely on the base class, supplying only its type name
 * resource and a single default icon tuple.
 */
using Android.Content;
using Android.Widget;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{

    public class StopWidget : OutputWidget
    {

        public override string TypeName => Resources.GetString(2131821514);

        public override (int, int, int)[] Icons => new (int, int, int)[]
        {
            (2131231397,2131231398,2131231399),//default
        };

        public StopWidget(Context context, MenuItem item) : base(context, item)
        {

        }

    }

}
