/*
 * Makes a menu button that opens PrepaidActivity once the site has a code. In widget settings it
 * cycles through three selectable icon sets instead.
 */
using Android.Content;
using DraviNor.Model.Beans;
using System;
using System.Text;

namespace DraviNor.Droid.Widgets
{
    public class PrepaidWidget : ButtonWidget
    {
        public override string TypeName => this.Resources.GetString(Resource.String.menu_prepaid);

        /// <summary>
        /// The three rows are the icon choices that ChangeIcons steps through in settings.
        /// </summary>
        public override (int, int, int)[] Icons => new (int normalIc, int clickIc, int nichtVeridburIc)[]
        {
            (Resource.Drawable.btn_prepaid, Resource.Drawable.btn_prepaid1, Resource.Drawable.btn_prepaid2),
            (Resource.Drawable.btn_saldo, Resource.Drawable.btn_saldo1, Resource.Drawable.btn_saldo2),
            (Resource.Drawable.btn_fixnum, Resource.Drawable.btn_fixnum1, Resource.Drawable.btn_fixnum2)
        };

        public PrepaidWidget(Context context, MenuItem item) : base(context, item)
        {
        }

        protected override void OnClick()
        {
            if (Ctx is IWidgetMenu)
            {
                // Clicks are ignored until Site and its Code are set, so the prepaid screen never
                // opens without a site code.
                if (this.Site != null && this.Site.Code != null)
                {
                    var intent = new Intent(Ctx, typeof(PrepaidActivity));
                    Ctx.StartActivity(intent);
                }
            }
            else if (Ctx is IWidgetSettings)
            {
                this.ChangeIcons();
            }
        }
    }
}
