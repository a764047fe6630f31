/*
 * Inputs button that, inside a widget menu host, opens InputsActivity; other hosts ignore the
 * click.
 */
using DraviNor.Model.Beans;
using Android.Content;

namespace DraviNor.Droid.Widgets
{
    public class InputsWidget : ButtonWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_inputs);
        
        public override (int, int, int)[] Icons => new[]
        {
            (Resource.Drawable.input, Resource.Drawable.round_shape_teal, Resource.Drawable.round_shape_teal_off)
        };

        public InputsWidget(Context context, MenuItem item) : base(context, item) { }

        protected override void OnClick()
        {
            if (Ctx is IWidgetMenu)
            {
                // The activity receives the item and its site through the "menuItemId" and
                // "siteId" extras.
                var intent = new Intent(Ctx, typeof(InputsActivity));
                intent.PutExtra("menuItemId", Item.Id);
                intent.PutExtra("siteId", Item.Site);
                Ctx.StartActivity(intent);
            }
        }
    }
}
