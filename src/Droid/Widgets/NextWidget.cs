/*
 * Navigation button: in a widget menu it moves to the next page, and on a settings screen it steps
 * to the next widget.
 */
using System;
using Android.Content;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public class NextWidget : ButtonWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.WidgetTypeNext);

        public override (int, int, int)[] Icons => new (int, int, int)[] { (Resource.Drawable.next_blue, Resource.Drawable.next_white, Resource.Drawable.next_yellow) };

        public NextWidget(Context context, MenuItem item) : base(context, item)
        {
           
        }

        /// <summary>
        /// The settings action runs only for an item whose Place is -1; in any other context the
        /// tap does nothing.
        /// </summary>
        protected override void OnClick()
        {
            if (Ctx is IWidgetMenu)
            {
                (Ctx as IWidgetMenu).NextPage();
            }
            else if(Ctx is IWidgetSettings && Item.Place == -1)
            {
                (Ctx as IWidgetSettings).NextWidget();
            }
        }
    }
}
