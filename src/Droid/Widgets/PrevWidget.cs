/*
 * Navigation button: in a widget menu it moves to the previous page, and on a settings screen it
 * steps to the previous widget.
 */
using System;
using Android.Content;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public class PrevWidget : ButtonWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.WidgetTypePrev);

        public override (int, int, int)[] Icons => new (int, int, int)[] { (Resource.Drawable.prev_blue, Resource.Drawable.prev_white, Resource.Drawable.prev_yellow) };

        public PrevWidget(Context context, MenuItem item) : base(context, item)
        {

        }

        /// <summary>
        /// The settings action runs only for an item whose Place is -1; in any other context the
        /// tap does nothing.
        /// </summary>
        protected override void OnClick()
        {
            if(Ctx is IWidgetMenu)
            {
                (Ctx as IWidgetMenu).PrevPage();
            }
            else if(Ctx is IWidgetSettings && Item.Place == -1)
            {
                (Ctx as IWidgetSettings).PrevWidget();
            }
        }
    }
}
