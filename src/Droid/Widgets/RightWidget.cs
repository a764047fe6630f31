/*
 * Sets up an OutputWidget labelled by menu_right with a single icon row. It does not override
 * IconsOff or TraceOutput, so both come from OutputWidget.
 */
using Android.Content;
using DraviNor.Model.Beans;
using System;
using System.Text;

namespace DraviNor.Droid.Widgets
{
    public class RightWidget : OutputWidget
    {
        public override string TypeName => this.Resources.GetString(Resource.String.menu_right);

        public override (int, int, int)[] Icons => new (int normalIc, int clickIc, int nichtVeridburIc)[]
        {
            (Resource.Drawable.btn_right, Resource.Drawable.btn_right1, Resource.Drawable.btn_right2)
        };

        public RightWidget(Context context, MenuItem item) : base(context, item)
        {
        }
    }
}
