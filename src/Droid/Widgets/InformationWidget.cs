/*
 * Opens the site information screen on tap and passes the item's Site as the "siteId" extra. The
 * tap is acted on only when the host context implements IWidgetMenu.
 */
using Android.Content;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    /// <summary>
    /// Информация
    /// </summary>
    public class InformationWidget : ButtonWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_type_info);
        public override (int, int, int)[] Icons => new[]
        {
            (Resource.Drawable.button_info, Resource.Drawable.button_info_informer, Resource.Drawable.button_info_settings)
        };

        public InformationWidget(Context context, Model.Beans.MenuItem item) : base(context, item)
        {
        }

        /// <summary>
        /// Нажатие кнопки
        /// </summary>
        protected override void OnClick()
        {
            // In any other host the tap is ignored.
            if (Ctx is IWidgetMenu)
            {
                var intent = new Intent(Ctx, typeof(InformationActivity));
                intent.PutExtra("siteId", Item.Site);

                Ctx.StartActivity(intent);
            }
        }
    }
}
