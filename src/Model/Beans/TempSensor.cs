/*
 * Describes one temperature sensor at a site, as a record that SQLite can map and a view can bind
 * to. Id, No, Site and Name are persisted. State, Value, Selected and the thresholds Tha and Thb
 * carry [Ignore] and live only in memory, so a sensor read back from the database has them at
 * their defaults. Every setter raises PropertyChanged only when the value differs. Clone copies
 * all nine members into a fresh instance.
 */
using System.ComponentModel;
using SQLite;

namespace DraviNor.Model.Beans
{
    public class TempSensor : INotifyPropertyChanged
    {
        /// <summary>
        /// Backed by byte, with Ok = 0, Fail = 1 and Absence = 2. The State property holds a raw
        /// byte rather than a States value, so compare it as (byte)States.Fail.
        /// </summary>
        public enum States : byte { Ok, Fail, Absence };

        private int id;
        private int no;
        private int site;
        /// <summary>
        /// Defaults to 0, which equals States.Ok. The setter accepts any byte, including values
        /// outside the enum.
        /// </summary>
        private byte state;
        /// <summary>
        /// Float compared with != in the setter. Since NaN != NaN is true, assigning NaN raises
        /// PropertyChanged every time, even when the value is already NaN.
        /// </summary>
        private float val;
        private string name;
        private float tha;
        private float thb;
        private bool selected;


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
        /// Numer czujnika w kompleksie 0-15
        /// </summary>
        public int No { get => no; set { if (no != value) { no = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("No")); } } }

        /// <summary>
        /// Numer kompleksu 0-255
        /// </summary>
        public int Site { get => site; set { if (site != value) { site = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Site")); } } }

        /// <summary>
        /// Stan czujnika ok, fail czy absence
        /// </summary>
        [Ignore]
        public byte State { get => state; set { if (state != value) { state = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("State")); } } }

        /// <summary>
        /// Temperatura
        /// </summary>
        [Ignore]
        public float Value { get => val; set { if (val != value) { val = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value")); } } }

        /// <summary>
        /// nazwa czujnika
        /// </summary>
        public string Name { get => name; set { if (name != value) { name = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name")); } } }

        /// <summary>
        /// zaznaczenie
        /// </summary>
        [Ignore]
        public bool Selected { get => selected; set { if (selected != value) { selected = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Selected")); } } }

        /// <summary>
        /// Color Threshold A
        /// </summary>
        [Ignore]
        public float Tha { get => tha; set { if (tha != value) { tha = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Tha")); } } }
        /// <summary>
        /// Color Threshold B
        /// </summary>
        [Ignore]
        public float Thb { get => thb; set { if (thb != value) { thb = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Thb")); } } }


        /// <summary>
        /// Klonuje obiekt
        /// </summary>
        /// <returns></returns>
        public TempSensor Clone()
        {
            // The clone has no subscribers, so these assignments notify nobody. Name is a string
            // reference shared with the source, and all other members are value types copied
            // outright.
            return new TempSensor
            {
                Id = Id,
                No = No,
                Site = Site,
                State = State,
                Value = Value,
                Name = Name,
                Tha = Tha,
                Thb = Thb,
                Selected = Selected

            };
        }
    }
}
