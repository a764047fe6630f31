using Android.App;
using Android.OS;

namespace DraviNor.Droid
{
    /// <summary>
    /// Lists the failures in the last status.
    /// </summary>
    [Activity(Label = "FailuresActivity")]
    public class FailuresActivity : NeoActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
    }
}
