/*
 * Output widget whose icon switches between the power on and power off pairs as IsOn changes in
 * OutputWidget.
 */
using Android.Content;
using DraviNor.Droid.Views;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public class PlugWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_typename_plug);
        public override (int, int, int)[] Icons => new (int, int, int)[]
            {
                (Resource.Drawable.power_on, Resource.Drawable.power_on_click, 2131231530)
            };
        public override (int, int, int)[] IconsOff => new (int, int, int)[]
            {
                (Resource.Drawable.power_off, Resource.Drawable.power_off_click, 2131231524)
            };

        /// <summary>
        /// No output dot is created, so only the icon shows the output state. An input dot is still
        /// added when an input is linked.
        /// </summary>
        public override bool TraceOutput => false;
        public PlugWidget(Context context, MenuItem item) : base(context, item)
        {
            
        }
    }
}
