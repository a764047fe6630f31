using SQLite;

namespace DraviNor.Model.Beans
{
    /// <summary>
    /// An analog input: its stored name, and in a status its reading.
    /// </summary>
    public class AnalogInput
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Site { get; set; }
        public byte No { get; set; }
        public string Name { get; set; }
        [Ignore]
        public bool Selected { get; set; }
        [Ignore]
        public float Value { get; set; }
        [Ignore]
        public string Unit { get; set; }

        /// <summary>
        /// The reading with one decimal and its unit, as "12.3 V".
        /// </summary>
        [Ignore]
        public string ValueAndUnit => string.Format("{0:0.0} {1}", Value, Unit);
    }
}
