/*
 * Sets up an OutputWidget for a radiator output. It supplies the menu_radiator type name and
 * single-row on and off drawable sets.
 */
using DraviNor.Model.Beans;
using System;
using System.Text;

namespace DraviNor.Droid.Widgets
{
    public class RadiatorWidget : OutputWidget
    {
        public override string TypeName => this.Resources.GetString(Resource.String.menu_radiator);

        public override (int, int, int)[] Icons => new (int normalIc, int clickIc, int nichtVeridburIc)[]
        {
            (Resource.Drawable.btn_radiator, Resource.Drawable.btn_radiator1, Resource.Drawable.btn_radiator2)
        };

        /// <summary>
        /// The off set mirrors the single row in Icons, so both states use the same index.
        /// </summary>
        public override (int, int, int)[] IconsOff => new (int normalIc, int clickIc, int nichtVeridburIc)[]
        {
            (Resource.Drawable.btn_radiator_off, Resource.Drawable.btn_radiator_off1, Resource.Drawable.btn_radiator_off2)
        };

        /// <summary>
        /// TraceOutput is off for radiators.
        /// </summary>
        public override bool TraceOutput => false;

        public RadiatorWidget(Android.Content.Context context, MenuItem item) : base(context, item)
        {
        }
    }
}
