/*
 * Holds the on/off states of 32 numbered roller shutter outputs for one site, as a record that
 * SQLite can map and a view can bind to. Each output has its own bool field and property. Get and
 * Set map an index 0–31 onto those members through switch statements. GetMask and GetList read
 * through Get and turn the states into a 32-bit mask or a sorted list of the indices that are on.
 * CopyState pushes only the 32 states into another instance, while Clone makes a new instance that
 * also carries Id and Site. The property setters notify only on a real change, and Set bypasses
 * them entirely.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using SQLite;

namespace DraviNor.Model.Beans
{
    /// <summary>
    /// Instances map to rows through the sqlite-net attributes on Id. Every public property with a
    /// getter and a setter is a column, so Site and all 32 outputs are stored. PropertyChanged is
    /// not a property and is not mapped.
    /// </summary>
    public class RollerShutterSet : INotifyPropertyChanged
    {
        /// <summary>
        /// Stays 0 until assigned. Because of AutoIncrement on Id, sqlite-net fills it in when the
        /// object is inserted.
        /// </summary>
        private int id;
        /// <summary>
        /// Site number copied by Clone but deliberately not by CopyState, so a target keeps its own
        /// site.
        /// </summary>
        private int site;

        /// <summary>
        /// Backing fields for outputs 0 to 31. Index n in Get and Set, bit n in GetMask and entry n
        /// in GetList all address rollerShutterN, so the numbering must stay contiguous and match
        /// the switch cases.
        /// </summary>
        private bool rollerShutter0;
        private bool rollerShutter1;
        private bool rollerShutter2;
        private bool rollerShutter3;
        private bool rollerShutter4;
        private bool rollerShutter5;
        private bool rollerShutter6;
        private bool rollerShutter7;
        private bool rollerShutter8;
        private bool rollerShutter9;
        private bool rollerShutter10;
        private bool rollerShutter11;
        private bool rollerShutter12;
        private bool rollerShutter13;
        private bool rollerShutter14;
        private bool rollerShutter15;
        private bool rollerShutter16;
        private bool rollerShutter17;
        private bool rollerShutter18;
        private bool rollerShutter19;
        private bool rollerShutter20;
        private bool rollerShutter21;
        private bool rollerShutter22;
        private bool rollerShutter23;
        private bool rollerShutter24;
        private bool rollerShutter25;
        private bool rollerShutter26;
        private bool rollerShutter27;
        private bool rollerShutter28;
        private bool rollerShutter29;
        private bool rollerShutter30;
        /// <summary>
        /// Highest index. GetMask and GetList loop to exactly 32, and a uint mask has no bit beyond
        /// 31, so adding an output means changing the loops, the switches and the mask type
        /// together.
        /// </summary>
        private bool rollerShutter31;



        /// <summary> 
        /// Zdarzenie powodujące odświeżenie wyświetlanej wartości 
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Id z SQLite
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get => id; set { if (id != value) { id = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Id")); } } }
        /// <summary>
        /// Numer kompleksu
        /// </summary>
        public int Site { get => site; set { if (site != value) { site = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Site")); } } }

        /// <summary>
        /// Each output setter compares first and raises PropertyChanged with its own name only when
        /// the value differs. Assigning an unchanged state, as CopyState and Clone often do,
        /// triggers no refresh in bound views.
        /// </summary>
        public bool RollerShutter0 { get => rollerShutter0; set { if (rollerShutter0 != value) { rollerShutter0 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter0")); } } }
        public bool RollerShutter1 { get => rollerShutter1; set { if (rollerShutter1 != value) { rollerShutter1 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter1")); } } }
        public bool RollerShutter2 { get => rollerShutter2; set { if (rollerShutter2 != value) { rollerShutter2 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter2")); } } }
        public bool RollerShutter3 { get => rollerShutter3; set { if (rollerShutter3 != value) { rollerShutter3 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter3")); } } }
        public bool RollerShutter4 { get => rollerShutter4; set { if (rollerShutter4 != value) { rollerShutter4 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter4")); } } }
        public bool RollerShutter5 { get => rollerShutter5; set { if (rollerShutter5 != value) { rollerShutter5 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter5")); } } }
        public bool RollerShutter6 { get => rollerShutter6; set { if (rollerShutter6 != value) { rollerShutter6 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter6")); } } }
        public bool RollerShutter7 { get => rollerShutter7; set { if (rollerShutter7 != value) { rollerShutter7 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter7")); } } }
        public bool RollerShutter8 { get => rollerShutter8; set { if (rollerShutter8 != value) { rollerShutter8 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter8")); } } }
        public bool RollerShutter9 { get => rollerShutter9; set { if (rollerShutter9 != value) { rollerShutter9 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter9")); } } }
        public bool RollerShutter10 { get => rollerShutter10; set { if (rollerShutter10 != value) { rollerShutter10 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter10")); } } }
        public bool RollerShutter11 { get => rollerShutter11; set { if (rollerShutter11 != value) { rollerShutter11 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter11")); } } }
        public bool RollerShutter12 { get => rollerShutter12; set { if (rollerShutter12 != value) { rollerShutter12 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter12")); } } }
        public bool RollerShutter13 { get => rollerShutter13; set { if (rollerShutter13 != value) { rollerShutter13 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter13")); } } }
        public bool RollerShutter14 { get => rollerShutter14; set { if (rollerShutter14 != value) { rollerShutter14 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter14")); } } }
        public bool RollerShutter15 { get => rollerShutter15; set { if (rollerShutter15 != value) { rollerShutter15 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter15")); } } }
        public bool RollerShutter16 { get => rollerShutter16; set { if (rollerShutter16 != value) { rollerShutter16 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter16")); } } }
        public bool RollerShutter17 { get => rollerShutter17; set { if (rollerShutter17 != value) { rollerShutter17 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter17")); } } }
        public bool RollerShutter18 { get => rollerShutter18; set { if (rollerShutter18 != value) { rollerShutter18 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter18")); } } }
        public bool RollerShutter19 { get => rollerShutter19; set { if (rollerShutter19 != value) { rollerShutter19 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter19")); } } }
        public bool RollerShutter20 { get => rollerShutter20; set { if (rollerShutter20 != value) { rollerShutter20 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter20")); } } }
        public bool RollerShutter21 { get => rollerShutter21; set { if (rollerShutter21 != value) { rollerShutter21 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter21")); } } }
        public bool RollerShutter22 { get => rollerShutter22; set { if (rollerShutter22 != value) { rollerShutter22 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter22")); } } }
        public bool RollerShutter23 { get => rollerShutter23; set { if (rollerShutter23 != value) { rollerShutter23 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter23")); } } }
        public bool RollerShutter24 { get => rollerShutter24; set { if (rollerShutter24 != value) { rollerShutter24 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter24")); } } }
        public bool RollerShutter25 { get => rollerShutter25; set { if (rollerShutter25 != value) { rollerShutter25 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter25")); } } }
        public bool RollerShutter26 { get => rollerShutter26; set { if (rollerShutter26 != value) { rollerShutter26 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter26")); } } }
        public bool RollerShutter27 { get => rollerShutter27; set { if (rollerShutter27 != value) { rollerShutter27 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter27")); } } }
        public bool RollerShutter28 { get => rollerShutter28; set { if (rollerShutter28 != value) { rollerShutter28 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter28")); } } }
        public bool RollerShutter29 { get => rollerShutter29; set { if (rollerShutter29 != value) { rollerShutter29 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter29")); } } }
        public bool RollerShutter30 { get => rollerShutter30; set { if (rollerShutter30 != value) { rollerShutter30 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter30")); } } }
        public bool RollerShutter31 { get => rollerShutter31; set { if (rollerShutter31 != value) { rollerShutter31 = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("RollerShutter31")); } } }


        /// <summary>
        /// Kopiuje stan do obiektu
        /// </summary>
        /// <param name="set"></param>
        public void CopyState(RollerShutterSet set)
        {
            // Copies through the target's property setters, so the target raises PropertyChanged
            // for each output that actually changes. Id and Site of the target stay as they are. A
            // null set throws a NullReferenceException at this first assignment, before any state
            // is copied.
            set.RollerShutter0 = RollerShutter0;
            set.RollerShutter1 = RollerShutter1;
            set.RollerShutter2 = RollerShutter2;
            set.RollerShutter3 = RollerShutter3;
            set.RollerShutter4 = RollerShutter4;
            set.RollerShutter5 = RollerShutter5;
            set.RollerShutter6 = RollerShutter6;
            set.RollerShutter7 = RollerShutter7;
            set.RollerShutter8 = RollerShutter8;
            set.RollerShutter9 = RollerShutter9;
            set.RollerShutter10 = RollerShutter10;
            set.RollerShutter11 = RollerShutter11;
            set.RollerShutter12 = RollerShutter12;
            set.RollerShutter13 = RollerShutter13;
            set.RollerShutter14 = RollerShutter14;
            set.RollerShutter15 = RollerShutter15;
            set.RollerShutter16 = RollerShutter16;
            set.RollerShutter17 = RollerShutter17;
            set.RollerShutter18 = RollerShutter18;
            set.RollerShutter19 = RollerShutter19;
            set.RollerShutter20 = RollerShutter20;
            set.RollerShutter21 = RollerShutter21;
            set.RollerShutter22 = RollerShutter22;
            set.RollerShutter23 = RollerShutter23;
            set.RollerShutter24 = RollerShutter24;
            set.RollerShutter25 = RollerShutter25;
            set.RollerShutter26 = RollerShutter26;
            set.RollerShutter27 = RollerShutter27;
            set.RollerShutter28 = RollerShutter28;
            set.RollerShutter29 = RollerShutter29;
            set.RollerShutter30 = RollerShutter30;
            set.RollerShutter31 = RollerShutter31;
        }


        /// <summary>
        /// Zwraca wartość wskazanego wyjścia
        /// </summary>
        /// <param name="no">Numer wyjścia 0-31</param>
        public bool Get(int no)
        {
            // Any index outside 0–31, including negatives, reaches the default case and reads as
            // off rather than throwing. A caller therefore cannot tell an invalid index from an
            // output that is off.
            switch (no)
            {
                case 0: return RollerShutter0;
                case 1: return RollerShutter1;
                case 2: return RollerShutter2;
                case 3: return RollerShutter3;
                case 4: return RollerShutter4;
                case 5: return RollerShutter5;
                case 6: return RollerShutter6;
                case 7: return RollerShutter7;
                case 8: return RollerShutter8;
                case 9: return RollerShutter9;
                case 10: return RollerShutter10;
                case 11: return RollerShutter11;
                case 12: return RollerShutter12;
                case 13: return RollerShutter13;
                case 14: return RollerShutter14;
                case 15: return RollerShutter15;
                case 16: return RollerShutter16;
                case 17: return RollerShutter17;
                case 18: return RollerShutter18;
                case 19: return RollerShutter19;
                case 20: return RollerShutter20;
                case 21: return RollerShutter21;
                case 22: return RollerShutter22;
                case 23: return RollerShutter23;
                case 24: return RollerShutter24;
                case 25: return RollerShutter25;
                case 26: return RollerShutter26;
                case 27: return RollerShutter27;
                case 28: return RollerShutter28;
                case 29: return RollerShutter29;
                case 30: return RollerShutter30;
                case 31: return RollerShutter31;
                default: return false;
            }
        }

        /// <summary>
        /// Ustawia wartość wskazanego wyjścia
        /// </summary>
        /// <param name="no">Numer wyjścia 0-31</param>
        /// <param name="value">Wartość</param>
        public void Set(int no, bool value)
        {
            // Writes the backing fields, not the properties, so no PropertyChanged is raised and
            // bound views are not told of the change. An index outside 0–31 matches no case and
            // the call does nothing.
            switch (no)
            {
                case 0: rollerShutter0 = value; break;
                case 1: rollerShutter1 = value; break;
                case 2: rollerShutter2 = value; break;
                case 3: rollerShutter3 = value; break;
                case 4: rollerShutter4 = value; break;
                case 5: rollerShutter5 = value; break;
                case 6: rollerShutter6 = value; break;
                case 7: rollerShutter7 = value; break;
                case 8: rollerShutter8 = value; break;
                case 9: rollerShutter9 = value; break;
                case 10: rollerShutter10 = value; break;
                case 11: rollerShutter11 = value; break;
                case 12: rollerShutter12 = value; break;
                case 13: rollerShutter13 = value; break;
                case 14: rollerShutter14 = value; break;
                case 15: rollerShutter15 = value; break;
                case 16: rollerShutter16 = value; break;
                case 17: rollerShutter17 = value; break;
                case 18: rollerShutter18 = value; break;
                case 19: rollerShutter19 = value; break;
                case 20: rollerShutter20 = value; break;
                case 21: rollerShutter21 = value; break;
                case 22: rollerShutter22 = value; break;
                case 23: rollerShutter23 = value; break;
                case 24: rollerShutter24 = value; break;
                case 25: rollerShutter25 = value; break;
                case 26: rollerShutter26 = value; break;
                case 27: rollerShutter27 = value; break;
                case 28: rollerShutter28 = value; break;
                case 29: rollerShutter29 = value; break;
                case 30: rollerShutter30 = value; break;
                case 31: rollerShutter31 = value; break;
            }
        }

        /// <summary>
        /// Klonuje obiekt
        /// </summary>
        /// <returns>obiekt klona</returns>
        public RollerShutterSet Clone()
        {
            // Unlike CopyState, the new instance receives Id and Site as well as all 32 states. It
            // starts with no PropertyChanged subscribers, so the initializer assignments notify
            // nobody. Every copied member is a value type, so the clone shares no state with the
            // source.
            return new RollerShutterSet
            {
                Id = Id,
                Site = Site,
                RollerShutter0 = RollerShutter0,
                RollerShutter1 = RollerShutter1,
                RollerShutter2 = RollerShutter2,
                RollerShutter3 = RollerShutter3,
                RollerShutter4 = RollerShutter4,
                RollerShutter5 = RollerShutter5,
                RollerShutter6 = RollerShutter6,
                RollerShutter7 = RollerShutter7,
                RollerShutter8 = RollerShutter8,
                RollerShutter9 = RollerShutter9,
                RollerShutter10 = RollerShutter10,
                RollerShutter11 = RollerShutter11,
                RollerShutter12 = RollerShutter12,
                RollerShutter13 = RollerShutter13,
                RollerShutter14 = RollerShutter14,
                RollerShutter15 = RollerShutter15,
                RollerShutter16 = RollerShutter16,
                RollerShutter17 = RollerShutter17,
                RollerShutter18 = RollerShutter18,
                RollerShutter19 = RollerShutter19,
                RollerShutter20 = RollerShutter20,
                RollerShutter21 = RollerShutter21,
                RollerShutter22 = RollerShutter22,
                RollerShutter23 = RollerShutter23,
                RollerShutter24 = RollerShutter24,
                RollerShutter25 = RollerShutter25,
                RollerShutter26 = RollerShutter26,
                RollerShutter27 = RollerShutter27,
                RollerShutter28 = RollerShutter28,
                RollerShutter29 = RollerShutter29,
                RollerShutter30 = RollerShutter30,
                RollerShutter31 = RollerShutter31
            };
        }

        /// <summary>
        /// Zwraca maskę binarną z wyjść
        /// </summary>  
        /// <returns></returns>
        public uint GetMask()
        {
            // Starts at 0, which is also the result when every output is off.
            uint mask = 0;

            // Bit e of the mask holds output e. For example, with outputs 0 and 3 on, the loop
            // adds 2^0 + 2^3 = 1 + 8, giving a mask of 9.
            for (int e = 0; e < 32; e++)
            {
                // Math.Pow returns a double, which is multiplied by 0 or 1 and then cast to uint.
                // Powers of two up to 2^31 = 2147483648 are exact in a double and fit in a uint.
                // With all 32 outputs on, the sum reaches 4294967295 = 2^32 − 1 without
                // overflowing.
                mask += (uint)(Math.Pow(2, e) * (Get(e) ? 1 : 0));
            }

            // Bits above the outputs cannot be set, because the loop covers exactly indices 0 to
            // 31.
            return mask;

        }

        /// <summary>
        /// Zwraca Listę numerów przekazników włączonych
        /// </summary>
        /// <returns></returns>
        public List<int> GetList()
        {
            // A new list is built on each call, so the caller may change it freely. It is empty
            // when every output is off.
            List<int> result = new List<int>();

            // Scans the indices in ascending order, so the list comes out sorted. With outputs 2
            // and 5 on, for example, the result is [2, 5].
            for (int e = 0; e < 32; e++)
            {
                if (Get(e))
                {
                    result.Add(e);
                }
            }

            return result;
        }
    }
}
