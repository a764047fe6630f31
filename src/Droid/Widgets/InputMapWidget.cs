/*
 * Input-map button widget that supplies its type label and one Icons tuple, and overrides OnClick
 * with an empty body, so this class adds no tap action of its own.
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
    public class InputMapWidget : ButtonWidget
    {
        public InputMapWidget(Context context, MenuItem item) : base(context, item)
        {
        }

        public override (int, int, int)[] Icons => new(int, int, int)[]
        {
            (Resource.Drawable.svg_widget_mapinputs_phone, 2131231317, 2131231318)
        };

        public override string TypeName => Resources.GetString(Resource.String.widget_mapinputs);

        protected override void OnClick()
        {
        }
    }
}
