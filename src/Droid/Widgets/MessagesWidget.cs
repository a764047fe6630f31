/*
 * Messages button widget that supplies its label and icon and, when tapped inside a widget menu,
 * opens the messages screen for the item's site.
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
    public class MessagesWidget : ButtonWidget
    {
        public MessagesWidget(Context context, MenuItem item) : base(context, item)
        {
        }

        public override (int, int, int)[] Icons => new(int, int, int)[]
        {
            (Resource.Drawable.svg_widget_messages_phone, 2131231166, 2131231167)
        };

        public override string TypeName => Resources.GetString(Resource.String.widget_messages);

        protected override void OnClick()
        {
            // Only an IWidgetMenu host reacts, starting MessagesActivity with the item's Site
            // passed as siteId. In any other host the tap does nothing here.
            if (Ctx is IWidgetMenu menu)
            {
                Intent intent = new Intent(Ctx, typeof(MessagesActivity));
                intent.PutExtra("siteId", Item.Site);
                Ctx.StartActivity(intent);
            }
        }
    }
}
