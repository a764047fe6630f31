/*
 * Configures an output widget for air conditioning: it supplies a localized title, one on-state
 * icon triple and one off-state icon triple (gray, orange and white drawables each), and reports
 * output tracing as off. Every other behaviour comes from the OutputWidget base.
 */
using Android.Content;
using DraviNor.Model.Beans;
using System;

namespace DraviNor.Droid.Widgets
{
    public class AirConditioningWidget : OutputWidget
    {
        public override string TypeName
        {
            get
            {
                return Resources.GetString(Resource.String.title_aircond);
            }
        }

        public override ValueTuple<int, int, int>[] Icons
        {
            get
            {
                return new ValueTuple<int, int, int>[]
                {
                    new ValueTuple<int, int, int>(Resource.Drawable.ac1_gray, Resource.Drawable.ac1_orange, Resource.Drawable.ac1_white)
                };
            }
        }

        public override ValueTuple<int, int, int>[] IconsOff
        {
            get
            {
                return new ValueTuple<int, int, int>[]
                {
                    new ValueTuple<int, int, int>(Resource.Drawable.ac1_gray_off, Resource.Drawable.ac1_orange_off, Resource.Drawable.ac1_white_off)
                };
            }
        }

        /// <summary>
        /// Returns false for every instance; what the flag switches is decided by the OutputWidget
        /// base.
        /// </summary>
        public override bool TraceOutput
        {
            get
            {
                return false;
            }
        }

        public AirConditioningWidget(Context context, MenuItem item) : base(context, item)
        {
        }
    }
}
