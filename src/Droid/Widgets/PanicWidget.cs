/*
 * Panic button widget. In an IWidgetMenu context a click calls Con.Panic, and any exception from
 * that call is saved to the log database instead of propagating. In other contexts the click is
 * ignored.
 */
using Android.Content;
using DraviNor.Droid.Views;
using DraviNor.Model;
using DraviNor.Model.Beans;
using System;

namespace DraviNor.Droid.Widgets
{
    public class PanicWidget : ButtonWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_typename_panic);
        public override (int, int, int)[] Icons => new (int, int, int)[]
            {
                (Resource.Drawable.panic_normal, Resource.Drawable.panic_click, 2131230844)
            };
        public PanicWidget(Context context, MenuItem item) : base(context, item)
        {

        }
        
        protected override void OnClick()
        {
            if (Ctx is IWidgetMenu)
            {
                try
                {
                    Con.Panic();
                }
                catch (Exception e)
                {
                    // The log entry records the place, the exception message, an error type and
                    // the local time.
                    Database.Instance.SaveLogItem(new LogItem
                    {
                        Place = "PanicWidget.OnClick",
                        Message = e.Message,
                        Type = LogItem.TYPE_ERROR,
                        Time = DateTime.Now
                    });
                }
            }
        }
    }
}
