/*
 * Wind gate open-close tile: an OutputWidget that supplies only its title string and one icon
 * triple, leaving icon selection and click handling to OutputWidget.
 */
using Android.Content;
using System;

namespace DraviNor.Droid.Widgets
{
    public class WindGateOpenCloseWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.WIND_GATE_OPEN_CLOSED);

        public override (int, int, int)[] Icons
        {
            get
            {
                return new (int, int, int)[] { (Resource.Drawable.W16_O_2, Resource.Drawable.W16_O_2_C, Resource.Drawable.W16_O_2_S) };
            }
        }

        public WindGateOpenCloseWidget(Context context, Model.Beans.MenuItem item) : base(context, item)
        {
        }
    }
}
