/*
 * Exit button that, for place 0, closes the site connection. It either logs out and leaves the
 * activity open, or exits, pauses 300 ms and finishes the activity. For other places it only
 * pauses and finishes the activity.
 */
using System.Threading;
using DraviNor.Model.Beans;
using Android.Content;
using DraviNor.Model;

namespace DraviNor.Droid.Widgets
{
    public class ExitWidget : ButtonWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_exit);
        
        public override (int, int, int)[] Icons => new[]
        {
            (Resource.Drawable.icon, Resource.Drawable.small_round_shape_green, Resource.Drawable.small_round_shape_green_off)
        };

        public ExitWidget(Context context, MenuItem item) : base(context, item) { }

        protected override void OnClick()
        {
            if (Ctx is IWidgetMenu)
            {
                if (Item.Place == 0)
                {
                    // Logout only closes the connection; the activity is not finished here.
                    if (Item.ExitLogout)
                    {
                        // close GPRS connection
                        if (Con != null) Con.Close(SiteConnection.CloseTypes.Logout);
                    }
                    else
                    {
                        // close GPRS connection
                        if (Con != null) Con.Close(SiteConnection.CloseTypes.Exit);
                        // The pause blocks the calling thread before the activity finishes.
                        Thread.Sleep(300);
                        Activity.Finish();
                    }
                }
                else
                {
                    Thread.Sleep(300);
                    Activity.Finish();
                }
            }
        }
    }
}
