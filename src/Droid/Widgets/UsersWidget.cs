/*
 * Shows a single button that, from a widget menu, asks for the current user's code and opens user
 * management for the item's site. If the returned code number is above 31, it shows a
 * not-authorized alert instead.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using DraviNor.Droid.Views;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public class UsersWidget : ButtonWidget
    {
        public UsersWidget(Context context, MenuItem item) : base(context, item)
        {
        }

        public override string TypeName => Resources.GetString(Resource.String.display_type_users);

        public override (int, int, int)[] Icons => new[]
        {
            (Resource.Drawable.ic_macro_send_code,Resource.Drawable.ic_macro_send_code_active,Resource.Drawable.ic_macro_send_code_select)
        };

        /// <summary>
        /// Reacts only inside a widget menu; in any other context the click does nothing.
        /// </summary>
        protected override void OnClick()
        {
            if (Ctx is IWidgetMenu)
            {
                // A new dialog replaces codeDialog on each click.
                codeDialog = new CodeDialog(Context)
                {
                    OnlyCurrentUser = true,
                    OnSuccess = (codeNo, zone1, zone2, zone3, zone4, code) =>
                    {
                        // Passing the check starts UsersManagementActivity with the item's Site as
                        // the siteId extra; a number above 31 gets the alert instead.
                        if (codeNo <= 31)
                        {
                            var intent = new Intent(Ctx, typeof(UsersManagementActivity));
                            intent.PutExtra("siteId", Item.Site);
                            Ctx.StartActivity(intent);
                        }
                        else
                        {
                            new AlertDialog.Builder(Context)
                                .SetPositiveButton(Context.GetString(Resource.String.close), (s, a) => { })
                                .SetMessage(Context.GetString(Resource.String.not_authorized))
                                .SetTitle(Context.GetString(Resource.String.display_type_users))
                                .Show();
                        }
                    }
                };
                codeDialog.Show();
            }
        }
    }
}
