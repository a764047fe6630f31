/*
 * Sets up an OutputWidget for a power on/off output. It supplies the type name from menu_odvod and
 * one row of drawables for each state.
 */
using Android.Content;
using DraviNor.Model.Beans;
using System;
using System.Text;

namespace DraviNor.Droid.Widgets
{
    public class PowerOnOffWidget : OutputWidget
    {
        public override string TypeName => this.Resources.GetString(Resource.String.menu_odvod);

        public override (int, int, int)[] Icons => new (int normalIc, int clickIc, int nichtVeridburIc)[]
        {
            (Resource.Drawable.btn_odvod, Resource.Drawable.btn_odvod1, Resource.Drawable.btn_odvod2)
        };

        /// <summary>
        /// IconsOff has the same single row as Icons, so both states index the same row.
        /// </summary>
        public override (int, int, int)[] IconsOff => new (int normalIc, int clickIc, int nichtVeridburIc)[]
        {
            (Resource.Drawable.btn_odvod_off, Resource.Drawable.btn_odvod_off1, Resource.Drawable.btn_odvod_off2)
        };

        /// <summary>
        /// Turns off the base class's TraceOutput behaviour for this output type.
        /// </summary>
        public override bool TraceOutput => false;

        public PowerOnOffWidget(Context context, MenuItem item) : base(context, item)
        {
        }
    }
}
