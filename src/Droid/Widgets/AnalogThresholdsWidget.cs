/*
 * Defines a button widget that opens the analog-thresholds screen for its menu item. It provides a
 * localized title and a single icon triple, and on click packs the item's site, threshold number
 * and decimal-place count into an Intent and starts AnalogThresholdsActivity from the widget's
 * context.
 */
using Android.Content;
using DraviNor.Model.Beans;
using System;

namespace DraviNor.Droid.Widgets
{
    public class AnalogThresholdsWidget : ButtonWidget
    {
        public override string TypeName
        {
            get
            {
                return Resources.GetString(Resource.String.title_analog_threshold);
            }
        }

        public override ValueTuple<int, int, int>[] Icons
        {
            get
            {
                return new ValueTuple<int, int, int>[]
                {
                    new ValueTuple<int, int, int>(Resource.Drawable.analog_holdings, Resource.Drawable.analog_holdings2, Resource.Drawable.analog_holdings3),
                };
            }
        }

        public AnalogThresholdsWidget(Context context, MenuItem item) : base(context, item)
        {
        }

        protected override void OnClick()
        {
            // Only a context implementing IWidgetMenu launches the screen; in any other context a
            // click does nothing.
            if (Ctx is IWidgetMenu)
            {
                Intent intent = new Intent(Ctx, typeof(AnalogThresholdsActivity));
                intent.PutExtra("siteId", Item.Site);
                intent.PutExtra("thresholdNo", Item.ThresholdNo);
                // The cast makes this an int extra, so the receiving activity has to read it with
                // an int getter.
                intent.PutExtra("noOfDecimalPlaces", (int)Item.NoOfDecimalPlaces);

                Ctx.StartActivity(intent);
            }
        }
    }
}
