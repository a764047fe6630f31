/*
 * Bulb output widget that supplies only its type label, one Icons tuple and one IconsOff tuple,
 * and turns TraceOutput off; all drawing and state handling is inherited from OutputWidget.
 */
using System;
using Android.Content;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;
using ImageButton = Android.Widget.ImageButton;

namespace DraviNor.Droid.Widgets
{
    public class BulbWidget : OutputWidget
    {
        public BulbWidget(Context context, Model.Beans.MenuItem item) : base(context, item)
        {
        }

        public override string TypeName => Resources.GetString(Resource.String.widget_bulb);

        public override (int, int, int)[] Icons => new(int, int, int)[]
        {
            (Resource.Drawable.svg_widget_relaybulbhq, Resource.Drawable.svg_widget_relaybulbhq_stateon, Resource.Drawable.svg_widget_relaybulbhq_pulseon),
        };

        public override (int, int, int)[] IconsOff => new(int, int, int)[]
        {
            (Resource.Drawable.svg_widget_relaybulbhq_phone,
                Resource.Drawable.svg_widget_relaybulbhq_phone_clicked,
                2131231612),
        };

        /// <summary>
        /// Always false, whatever the item's state, so this widget opts out of whatever TraceOutput
        /// enables.
        /// </summary>
        public override bool TraceOutput
        {
            get => false;
        }
    }
}
