namespace DraviNor.Model.Beans
{
    /// <summary>
    /// Plain holder with no change notification, unlike the other beans, so assigning its members
    /// raises no event. Every new instance gets its own 24-byte histogram, one entry per hour, all
    /// zero.
    /// </summary>
    public class Thermostat
    {
        /// <summary>
        /// Czy termostat włączony
        /// </summary>
        public bool th_en { get; set; }
        /// <summary>
        /// Nazwa termostatu
        /// </summary>
        public string th_name { get; set; }
        /// <summary>
        /// numer sensora wew
        /// </summary>
        public int th_isens { get; set; }
        /// <summary>
        /// numer sensora zew
        /// </summary>
        public int th_esens { get; set; }

        /// <summary>
        /// Termostat włączony
        /// </summary>
        public bool ThermostatEnabled;
        /// <summary>
        /// Wartość zadana
        /// </summary>
        public float ThermostatSetPoint;
        /// <summary>
        /// 0 -off - termoterostat Off, 1 - slave - tylko woda, 2 till now - co 15 minut historia wykonana, 3 constant -stale wykonywana
        /// </summary>
        public byte ThermostatMode;
        /// <summary>
        /// Stan rzeczywisty wyjścia ( z histerezą GSM)
        /// </summary>
        public bool ThermostatRealState;
        /// <summary>
        /// Czy czujnik okienny otwarty dla ustawień nigttsetback
        /// </summary>
        public bool ThermostatWindowOpened;
        /// <summary>
        /// Histogram temperatur na godzine
        /// </summary>
        public byte[] ThermostatHistogram = new byte[24];


    }
}
