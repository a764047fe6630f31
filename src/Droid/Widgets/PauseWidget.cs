/*
 * Output widget with a pause icon. With no IconsOff its icon stays the same whatever the output
 * state, while toggling, dimming and satellites come from OutputWidget.
 */
using Android.Content;
using Android.Views;
using DraviNor.Droid.Views;
using DraviNor.Model;
using DraviNor.Model.Beans;
using System;

namespace DraviNor.Droid.Widgets
{
    public class PauseWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_typename_pause);
        public override (int, int, int)[] Icons => new (int, int, int)[]
            {
                (Resource.Drawable.pause_normal, Resource.Drawable.pause_click, Resource.Drawable.pause_alt)
            };

        public PauseWidget(Context context, MenuItem item) : base(context, item)
        {

        }
    }
}
