/*
 * Holds one sensor as a bindable record that the SQLite library maps to a table. Only Id, Type,
 * No, Site and Name are stored as columns. State, Value, the two thresholds, the alarm flags and
 * Selected carry Ignore, so they are runtime-only and come back as defaults after a load. Every
 * setter compares the new value with the field and raises PropertyChanged with the property's name
 * only when they differ, so setting the same value twice notifies once. Clone copies all twelve
 * properties into a new instance.
 */
using System.ComponentModel;
using SQLite;

namespace DraviNor.Model.Beans
{
    public class Sensor : INotifyPropertyChanged
    {
        /// <summary>
        /// Values start at 1, so a Type byte of 0 matches no named member; the Type property stores
        /// a raw byte, and callers cast between the two.
        /// </summary>
        public enum Types : byte { Thermostat = 1, Temperature = 2, Humidity = 3, Co2 = 4, Hvoc = 5, Pm25 = 6, Pm10 = 7, Analog = 8 }
        /// <summary>
        /// Ok is 0, so a fresh Sensor, whose state field defaults to 0, reads as Ok until State is
        /// set.
        /// </summary>
        public enum States : byte {Ok = 0, Fail = 1, Absence = 2 }

        //Переменные объекта
        private byte type;          // Тип датчика
        /// <summary>
        /// Filled in by the SQLite library on insert because of the AutoIncrement attribute on Id;
        /// it stays 0 on an object that was never inserted.
        /// </summary>
        private int id;             // ID - порядковый номер в базе
        /// <summary>
        /// Kept separate from id: id counts database rows, while no is the sensor's logical
        /// position.
        /// </summary>
        private int no;             // Логический адрес - положение в трейлере
        private int site;           // Номер площадки датчика
        private byte state;         // Состояние датчика
        private float val;          // Значение
        private string name;        // Наименование
        private float tha;          // Порог A
        private float thb;          // Порог B
        /// <summary>
        /// Set from outside; nothing in this class compares val with tha or thb to raise these
        /// flags.
        /// </summary>
        private bool thaAlarm;      // Флаг предупреждения A
        private bool thbAlarm;      // Флаг предупреждения B
        private bool selected;      // Флаг выбора датчика для отображения

        /// <summary>
        /// Raised synchronously on the thread that called the setter, so a handler that updates the
        /// UI runs on whatever thread changed the value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// PrimaryKey plus AutoIncrement let the database choose the key, so new rows are normally
        /// inserted with Id left at 0.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id
        {
            get { return id; }
            set
            {
                if (id != value)
                {
                    id = value;
                    // The string must match the property name exactly, or bound views listening
                    // for "Id" will not refresh.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Id"));
                }
            }
        }

        public byte Type
        {
            get { return type; }
            set
            {
                if (type != value)
                {
                    type = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Type"));
                }
            }
        }

        public int No
        {
            get { return no; }
            set
            {
                if (no != value)
                {
                    no = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("No"));
                }
            }
        }

        public int Site
        {
            get { return site; }
            set
            {
                if (site != value)
                {
                    site = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Site"));
                }
            }
        }

        /// <summary>
        /// Ignore keeps State out of the table.
        /// </summary>
        [Ignore]
        public byte State
        {
            set
            {
                if (state != value)
                {
                    state = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("State"));
                }
            }
            get { return state; }
        }

        [Ignore]
        public float Value
        {
            get { return val; }
            set
            {
                // Float comparison: NaN is never equal to NaN, so assigning NaN repeatedly raises
                // the event every time, and 0.0 and -0.0 count as equal and raise nothing.
                if (val != value)
                {
                    val = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Value"));
                }
            }
        }

        public string Name
        {
            get { return name; }
            set
            {
                // String inequality compares text, not references, so assigning equal text from
                // another string object raises no event; null to null is also no change.
                if (name != value)
                {
                    name = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        [Ignore]
        public bool Selected
        {
            get { return selected; }
            set
            {
                if (selected != value)
                {
                    selected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Selected"));
                }
            }
        }

        [Ignore]
        public float Tha
        {
            get { return tha; }
            set
            {
                if (tha != value)
                {
                    tha = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Tha"));
                }
            }
        }

        [Ignore]
        public float Thb
        {
            get { return thb; }
            set
            {
                if (thb != value)
                {
                    thb = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Thb"));
                }
            }
        }

        [Ignore]
        public bool ThaAlarm
        {
            get { return thaAlarm; }
            set
            {
                if (thaAlarm != value)
                {
                    thaAlarm = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ThaAlarm"));
                }
            }
        }

        [Ignore]
        public bool ThbAlarm
        {
            get { return thbAlarm; }
            set
            {
                if (thbAlarm != value)
                {
                    thbAlarm = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ThbAlarm"));
                }
            }
        }

        /// <summary>
        /// The object initializer goes through the setters, but the new instance has no subscribers
        /// yet, so no events fire and the original's PropertyChanged handlers are not carried over.
        /// Id is copied too, so the clone refers to the same database row.
        /// </summary>
        public Sensor Clone()
        {
            return new Sensor
            {
                Id = Id,
                Type = Type,
                No = No,
                Site = Site,
                State = State,
                Value = Value,
                Name = Name,
                Tha = Tha,
                Thb = Thb,
                ThaAlarm = ThaAlarm,
                ThbAlarm = ThbAlarm,
                Selected = Selected
            };
        }
    }
}
