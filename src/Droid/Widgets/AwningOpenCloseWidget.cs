/*
 * Output widget for a combined awning open/close button; it supplies only its type name and one
 * icon tuple, so icon selection and click handling come from OutputWidget.
 */
using System;
using Android.Content;
using DraviNor.Model;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public class AwningOpenCloseWidget : OutputWidget
    {
        public override string TypeName => this.Resources.GetString(Resource.String.types_AwningOpenClose);

        public override (int, int, int)[] Icons => new(int, int, int)[] { (Resource.Drawable.widget_awning_open_close_on, Resource.Drawable.widget_awning_open_close_on_sel, Resource.Drawable.widget_awning_open_close_sel) };

        public AwningOpenCloseWidget(Context context, MenuItem item) : base(context, item) { }
    }
}
