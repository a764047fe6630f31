/*
 * Shows one analog input's value and unit as bold white text centred over the button image,
 * refreshed from device status. OnStatus chooses one of three displays and posts it to the UI
 * thread. With an input at the item's AnalogNo it shows the formatted reading. Inside the widget
 * editor it shows a fixed sample. Otherwise the text is cleared. The reading and the sample are
 * then resized through SetTextSize.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    /// <summary>
    /// Кнопка с аналоговым входом
    /// </summary>
    public class AnalogWidget : ButtonWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_type_analog);
        public override (int, int, int)[] Icons => new[]
        {
            (Resource.Drawable.button_analog, Resource.Drawable.button_analog_informer, Resource.Drawable.button_analog_settings)
        };
        /// <summary>
        /// Text view laid over the base button; it holds every text this widget shows.
        /// </summary>
        private readonly TextView analog;

        public AnalogWidget(Context context, Model.Beans.MenuItem item) : base(context, item)
        {
            FrameLayout.LayoutParams lpImg = new FrameLayout.LayoutParams(
                                   FrameLayout.LayoutParams.MatchParent, FrameLayout.LayoutParams.WrapContent)
            {
                Gravity = GravityFlags.Center
            };

            analog = new TextView(context)
            {
                LayoutParameters = lpImg,
                Visibility = ViewStates.Visible,
                Text = "",
                TextSize = 19
            };
            analog.SetTypeface(null, TypefaceStyle.Bold);
            analog.SetMaxWidth(200);
            analog.Gravity = GravityFlags.Center;
            analog.SetTextColor(Color.White);

            AddView(analog);
        }

        public void SetTextSize()
        {
            // Takes the size from the base-class GetFitTextSize for the current text and three
            // quarters of ImageSize, so it must run after Text is set; ImageSize 200 gives a
            // target of 150.
            analog.TextSize = (float) GetFitTextSize(paint, ImageSize * 0.75, analog.Text);
        }

        /// <summary>
        /// Tapping this widget does nothing.
        /// </summary>
        protected override void OnClick()
        {
        }

        public override void OnStatus(Model.Site site, Model.NeoModel model)
        {
            // AnalogNo is a zero-based index, so with 4 inputs only AnalogNo 0 to 3 take this
            // branch.
            if (model.AnalogInputs.Count > Item.AnalogNo)
            {
                Activity.RunOnUiThread(() =>
                {
                    // Builds a format such as "{0:N2} {1}"; with 2 decimal places, value 3.14159
                    // and unit "V" the text is "3.14 V", with separators from the current culture.
                    analog.Text = string.Format("{0:N" + Item.NoOfDecimalPlaces.ToString() + "} {1}", model.AnalogInputs[Item.AnalogNo].Value, model.AnalogInputs[Item.AnalogNo].Unit);
                    SetTextSize();
                });
            }
            else if (Context is WidgetEditActivity)
            {
                {
                    ((Activity)Context).RunOnUiThread(() =>
                    {
                        analog.SetPaddingRelative(0, 0, 0, 0);
                        // Sample reading so the tile can be previewed in the editor without live
                        // data.
                        analog.Text = "20.0";
                        SetTextSize();
                        analog.SetTextColor(Color.White);
                    });
                }
            }
            else
            {
                Activity.RunOnUiThread(() =>
                {
                    // No input at this index, so any earlier reading is removed.
                    analog.Text = "";
                });
            }
        }
    }
}
