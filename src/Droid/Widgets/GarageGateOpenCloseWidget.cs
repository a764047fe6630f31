/*
 * Garage-gate output widget that provides only its type label and a single Icons tuple; drawing,
 * state and click handling are inherited from OutputWidget.
 */
using System;
using Android.Content;
using Android.Widget;
using DraviNor.Model;
using DraviNor.Model.Beans;
using ImageButton = Android.Widget.ImageButton;

namespace DraviNor.Droid.Widgets
{
    public class GarageGateOpenCloseWidget : OutputWidget
    {
        public GarageGateOpenCloseWidget(Context context, Model.Beans.MenuItem item) : base(context, item)
        {
        }

        public override string TypeName => Resources.GetString(Resource.String.widget_garagegategraphic);

        public override (int, int, int)[] Icons => new(int, int, int)[]
        {
            (Resource.Drawable.svg_widget_garagegategraphic_red, Resource.Drawable.svg_widget_garagegategraphic_red_phone, 2131231038)
        };
    }
}
