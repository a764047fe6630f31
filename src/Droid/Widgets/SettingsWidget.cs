/*
 * Opens SettingsActivity on tap, without extras. The tap is acted on only when the host context
 * implements IWidgetMenu; any other host ignores it.
 */
using Android.Content;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    /// <summary>
    /// Настройки
    /// </summary>
    public class SettingsWidget : ButtonWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_type_settings);
        public override (int, int, int)[] Icons => new[]
        {
            (Resource.Drawable.button_settings, Resource.Drawable.button_settings_informer, Resource.Drawable.button_settings_settings)
        };

        public SettingsWidget(Context context, Model.Beans.MenuItem item) : base(context, item)
        {
        }

        /// <summary>
        /// Нажатие кнопки
        /// </summary>
        protected override void OnClick()
        {
            if (Ctx is IWidgetMenu)
            {
                var intent = new Intent(Ctx, typeof(SettingsActivity));
                
                Ctx.StartActivity(intent);
            }
        }
    }
}
