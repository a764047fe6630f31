namespace DraviNor.Model
{
    /// <summary>
    /// MenuItem.SensorMode: how a sensor tile shows its reading. THERMOSTAT shows a set of
    /// sensors; REMOTE, WIND and WIRELESS show a reading under an icon; DIGITAL (also a plain
    /// temperature) shows the number alone.
    /// </summary>
    public enum SensorMode : byte
    {
        DIGITAL = 0,
        TEMPERATURE = DIGITAL,
        THERMOSTAT = 1,
        REMOTE = 2,
        WIND = 3,
        WIRELESS = 4,
        ANALOG = 6
    }
}
