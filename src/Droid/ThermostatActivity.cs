using Android.App;
using Android.OS;

namespace DraviNor.Droid
{
    /// <summary>
    /// Shows one thermostat. Extras: itemId, thermostatId, innerSensorNo, outerSensorNo.
    /// </summary>
    [Activity(Label = "ThermostatActivity")]
    public class ThermostatActivity : NeoActivity
    {
        /// <summary>
        /// The range a set point may take, in degrees.
        /// </summary>
        public static float MaxTemp = 35f;
        public static float MinTemp = 5f;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
    }
}
