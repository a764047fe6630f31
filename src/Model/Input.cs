using System;
using SQLite;

namespace DraviNor.Model
{
    /// <summary>
    /// A panel input: its stored name, and in a status its state. State codes: 0 armed, 1 open,
    /// 2 part-set, 3 closed, 4 locked, 5 open with alert, 6 armed with alert, 7 open with tamper,
    /// 8 armed, 9 open, 10 no sensor, 11 and 12 unused.
    /// </summary>
    public class Input
    {
        /// <summary>
        /// The open ("on") states of State.
        /// </summary>
        public enum InputModes
        {
            On = 1,
            ContactBOn = 5,
            VariableOn = 9
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Site { get; set; }
        /// <summary>
        /// Input number from 0.
        /// </summary>
        public byte No { get; set; }
        public string Name { get; set; }
        [Ignore]
        public int State { get; set; }
        [Ignore]
        public bool Selected { get; set; }
        /// <summary>
        /// Until this time the screen shows the requested lock state, not the reported one.
        /// </summary>
        [Ignore]
        public DateTime ChangeAfter { get; set; }
    }
}
