using Android.App;
using Android.OS;

namespace DraviNor.Droid
{
    /// <summary>
    /// Shows the app's log. Extras: place, itemId.
    /// </summary>
    [Activity(Label = "LogsActivity")]
    public class LogsActivity : NeoActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
    }
}
