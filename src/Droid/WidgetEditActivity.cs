using Android.App;
using Android.OS;
using DraviNor.Droid.Widgets;

namespace DraviNor.Droid
{
    /// <summary>
    /// Edits one tile. Extras: widgetId (0 = new), place, pageNo, column, row, desktopWidgetId.
    /// </summary>
    [Activity(Label = "WidgetEditActivity")]
    public class WidgetEditActivity : NeoActivity, IWidgetSettings
    {
        public int column, row, pageNo, place;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public void NextWidget()
        {
        }

        public void PrevWidget()
        {
        }
    }
}
