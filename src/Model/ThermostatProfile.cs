namespace DraviNor.Model
{
    /// <summary>
    /// The five set points of a thermostat: high, middle, night, away and anti-freeze.
    /// </summary>
    public class ThermostatProfile
    {
        public float[] Presents { get; set; } = new float[5];
    }
}
