/*
 * Sets up an OutputWidget for a pump output. It supplies the menu_crpalka type name and single-row
 * on and off drawable sets.
 */
using DraviNor.Model.Beans;
using System;
using System.Text;

namespace DraviNor.Droid.Widgets
{
    public class PumpWidget : OutputWidget
    {
        public override string TypeName => this.Resources.GetString(Resource.String.menu_crpalka);

        public override (int, int, int)[] Icons => new (int normalIc, int clickIc, int nichtVeridburIc)[]
        {
            (Resource.Drawable.btn_crpalka, Resource.Drawable.btn_crpalka1, Resource.Drawable.btn_crpalka2)
        };

        /// <summary>
        /// One row, matching Icons row for row, so the on and off images share an index.
        /// </summary>
        public override (int, int, int)[] IconsOff => new (int normalIc, int clickIc, int nichtVeridburIc)[]
        {
            (Resource.Drawable.btn_crpalka_off, Resource.Drawable.btn_crpalka_off1, Resource.Drawable.btn_crpalka_off2)
        };

        /// <summary>
        /// TraceOutput is off for pumps.
        /// </summary>
        public override bool TraceOutput => false;

        public PumpWidget(Android.Content.Context context, MenuItem item) : base(context, item)
        {
        }
    }
}
