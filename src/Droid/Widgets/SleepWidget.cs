/*
 * Defines a button widget with one default icon tuple and an empty click handler, so tapping it
 * triggers no action of its own.
 */
using Android.Content;
using Android.Widget;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{

    public class SleepWidget : ButtonWidget
    {

        public override string TypeName => Resources.GetString(2131821486);

        public override (int, int, int)[] Icons => new (int, int, int)[]
        {
            (2131231089,2131231090,2131231091),//default
        };

        public SleepWidget(Context context, MenuItem item) : base(context, item)
        {

        }

        protected override void OnClick() { }

    }

}
