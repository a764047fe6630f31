/*
 * Logs button widget that supplies its label and icon and, when tapped inside a widget menu, opens
 * the logs screen.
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
    public class LogsWidget : ButtonWidget
    {
        public LogsWidget(Context context, MenuItem item) : base(context, item)
        {
        }

        public override (int, int, int)[] Icons => new(int, int, int)[]
        {
            (Resource.Drawable.svg_widget_logs_phone, 2131231149, 2131231150)
        };

        public override string TypeName => Resources.GetString(Resource.String.widget_logs);

        protected override void OnClick()
        {
            // Only an IWidgetMenu host reacts: it starts LogsActivity with place set to 1. In any
            // other host the tap does nothing here.
            if (Ctx is IWidgetMenu menu)
            {
                Intent intent = new Intent(Ctx, typeof(LogsActivity));
                intent.PutExtra("place", 1);
                Ctx.StartActivity(intent);
            }
        }
    }
}
