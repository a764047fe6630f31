using SQLite;

namespace DraviNor.Model
{
    /// <summary>
    /// A panel zone: its stored name, and in a status its live state. Only Id, Site, No and Name
    /// are kept in the table.
    /// </summary>
    public class Zone
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Site { get; set; }
        /// <summary>
        /// Zone number from 0.
        /// </summary>
        public byte No { get; set; }
        public string Name { get; set; }
        [Ignore]
        public bool Selected { get; set; }
        [Ignore]
        public bool IsArmed { get; set; }
        [Ignore]
        public bool IsNightArmed { get; set; }
        [Ignore]
        public bool IsReady { get; set; }
        [Ignore]
        public bool IsAlarm { get; set; }
        [Ignore]
        public bool IsTamper { get; set; }
        /// <summary>
        /// Exit delay running; Timer holds the seconds left.
        /// </summary>
        [Ignore]
        public bool OnDeparture { get; set; }
        /// <summary>
        /// Entry delay running; Timer holds the seconds left.
        /// </summary>
        [Ignore]
        public bool OnEntrance { get; set; }
        [Ignore]
        public ushort Timer { get; set; }
    }
}
