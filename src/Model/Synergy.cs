namespace DraviNor.Model
{
    /// <summary>
    /// Event classes of the panel. They are the Type of an Event and of a Message sent by the
    /// panel.
    /// </summary>
    public static class Synergy
    {
        public enum SynGSM3EventClasses : byte
        {
            ARM_ON = 2,
            ARMED_MODE_CHANGE = 3,
            ZONE_RESTORE = 5,
            ALARM_MEMORY = 6,
            NOISE_ENERGY_DETECTION = 7,
            BEEP = 8,
            /// <summary>
            /// The extended status, the phone book or the configuration changed: fetch it again.
            /// </summary>
            EXT_STATUS_CHANGE = 20,
            PHONES_CHANGE = 21,
            DEVICE_CONFIG_CHANGE = 22
        }
    }
}
