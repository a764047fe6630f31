using System;
using SQLite;

namespace DraviNor.Model
{
    /// <summary>
    /// A panel output: its stored name, and in a status its state. State codes: 0 off, 1 on,
    /// 2 switching on, 3 switching off, 4 on without control, 5 off without control, 6-8 Neo64
    /// states.
    /// </summary>
    public class Output
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Site { get; set; }
        /// <summary>
        /// Output number from 0.
        /// </summary>
        public byte No { get; set; }
        public string Name { get; set; }
        [Ignore]
        public int State { get; set; }
        [Ignore]
        public bool IsOn { get; set; }
        /// <summary>
        /// The app may not switch this output.
        /// </summary>
        [Ignore]
        public bool NoControl { get; set; }
        [Ignore]
        public bool Selected { get; set; }
        /// <summary>
        /// Until this time the screen shows the requested state, not the reported one.
        /// </summary>
        [Ignore]
        public DateTime ChangeAfter { get; set; }
    }
}
