/*
 * Defines the fan output widget: a localized label, one tuple each of on and off drawables, and
 * TraceOutput set to false. Icon selection and click handling are inherited unchanged from
 * OutputWidget, because neither SetIcon nor SetClickIcon is overridden here.
 */
using Android.Content;
using Android.Views;
using DraviNor.Model;
using DraviNor.Model.Beans;
using System;

namespace DraviNor.Droid.Widgets
{
    public class FanWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.lbl_widget_fan);

        public override (int, int, int)[] Icons => new[] {
            (Resource.Drawable.ui_button_fan_on, Resource.Drawable.ui_button_fan_on_tap, Resource.Drawable.ui_button_fan_on_transition)
        };

        public override (int, int, int)[] IconsOff => new[] {
            (Resource.Drawable.ui_button_fan_off, Resource.Drawable.ui_button_fan_off_tap, Resource.Drawable.ui_button_fan_off_transition)
        };

        public override bool TraceOutput => false;

        public FanWidget(Context context, MenuItem item)
            : base(context, item)
        {
        }
    }
}
