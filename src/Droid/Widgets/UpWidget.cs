/*
 * Output button that differs from OutputWidget only in its type name and its up-arrow icons; all
 * its behaviour comes from that base class.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public class UpWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.WidgetTypeUp);

        public override (int, int, int)[] Icons => new (int, int, int)[]
        {
            (Resource.Drawable.out_up, Resource.Drawable.out_up_wht, Resource.Drawable.out_up_yel),
        };

        public UpWidget(Context context, MenuItem item) : base(context, item)
        {
        }        
    }
}
