/*
 * Down output widget that provides only its type label and a single Icons tuple; all behaviour
 * comes from OutputWidget.
 */
using System;
using Android.Content;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;
using ImageButton = Android.Widget.ImageButton;
using MenuItem = DraviNor.Model.Beans.MenuItem;

namespace DraviNor.Droid.Widgets
{
    public class DownWidget : OutputWidget
    {
        public DownWidget(Context context, MenuItem item) : base(context, item)
        {
        }

        public override string TypeName => Resources.GetString(Resource.String.widget_down);

        public override (int, int, int)[] Icons => new(int, int, int)[]
        {
            (Resource.Drawable.svg_widget_locomotive_forward_red, 2131230981, 2131230982)
        };
    }
}
