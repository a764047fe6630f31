/*
 * Sensor tile that, when clicked from a context implementing IWidgetMenu, opens
 * WirelessSensorsActivity for this menu item and its site.
 */
using Android.Content;
using DraviNor.Droid.Views;

namespace DraviNor.Droid.Widgets
{
    public class WirelessSensorsWidget : ButtonWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.WIRELESS_SENSOR);

        public override (int, int, int)[] Icons
        {
            get
            {
                return new (int, int, int)[] { (Resource.Drawable.sensor_wireless, Resource.Drawable.sensor_wireless_click, Resource.Drawable.sensor_wireless_with) };
            }
        }

        public WirelessSensorsWidget(Context context, Model.Beans.MenuItem item) : base(context, item)
        {
        }

        /// <summary>
        /// Passes the item's Id and Site as the menuItemId and siteId extras; from any other
        /// context, the click does nothing.
        /// </summary>
        protected override void OnClick()
        {
            if (this.Ctx is IWidgetMenu)
            {
                Intent intent = new Intent(Ctx, typeof(WirelessSensorsActivity));
                intent.PutExtra("menuItemId", Item.Id);
                intent.PutExtra("siteId", Item.Site);
                Ctx.StartActivity(intent);
            }
        }
    }
}
