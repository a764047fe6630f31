/*
 * Records which of eight logical sensor slots on one site belong to a group, as eight bool flags,
 * with Id, Site and all flags stored by the SQLite library. FirstNo and Count derive the lowest
 * chosen slot and the number chosen by checking the flags in order 0 to 7. Get and Set give
 * indexed access to the same flags so callers can loop over slot numbers, CopyState pushes this
 * set's flags into another set, and Clone makes a full copy including Id. The named setters raise
 * PropertyChanged only on a real change; Set writes the fields directly and raises nothing.
 */
using SQLite;
using System.ComponentModel;

namespace DraviNor.Model.Beans
{
    /// <summary>
    /// Набор датчиков
    /// </summary>
    public class SensorSet: INotifyPropertyChanged
    {
        /// <summary>
        /// Assigned by the database on insert through the AutoIncrement key.
        /// </summary>
        private int id;         // ID - порядковый номер в базе
        private int site;       // Номер площадки датчиков
        /// <summary>
        /// Slot flags; index N here matches the no value passed to Get and Set.
        /// </summary>
        private bool sensor0;   // Датчик 0
        private bool sensor1;   // Датчик 1
        private bool sensor2;   // Датчик 2
        private bool sensor3;   // Датчик 3
        private bool sensor4;   // Датчик 4
        private bool sensor5;   // Датчик 5
        private bool sensor6;   // Датчик 6
        private bool sensor7;   // Датчик 7

        /// <summary>
        /// Raised by the SensorN, Id and Site setters only; FirstNo, Count and the Set method never
        /// raise it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        [PrimaryKey, AutoIncrement]
        public int Id
        {
            get { return id; }
            set
            {
                if (id != value)
                {
                    id = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Id"));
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

        public bool Sensor0
        {
            get { return sensor0; }
            set
            {
                if (sensor0 != value)
                {
                    sensor0 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Sensor0"));
                }
            }
        }

        public bool Sensor1
        {
            get { return sensor1; }
            set
            {
                if (sensor1 != value)
                {
                    sensor1 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Sensor1"));
                }
            }
        }

        public bool Sensor2
        {
            get { return sensor2; }
            set
            {
                if (sensor2 != value)
                {
                    sensor2 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Sensor2"));
                }
            }
        }

        public bool Sensor3
        {
            get { return sensor3; }
            set
            {
                if (sensor3 != value)
                {
                    sensor3 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Sensor3"));
                }
            }
        }

        public bool Sensor4
        {
            get { return sensor4; }
            set
            {
                if (sensor4 != value)
                {
                    sensor4 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Sensor4"));
                }
            }
        }

        public bool Sensor5
        {
            get { return sensor5; }
            set
            {
                if (sensor5 != value)
                {
                    sensor5 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Sensor5"));
                }
            }
        }

        public bool Sensor6
        {
            get { return sensor6; }
            set
            {
                if (sensor6 != value)
                {
                    sensor6 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Sensor6"));
                }
            }
        }

        public bool Sensor7
        {
            get { return sensor7; }
            set
            {
                if (sensor7 != value)
                {
                    sensor7 = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Sensor7"));
                }
            }
        }

        /// <summary>
        /// Возвращает логический номер первого датчика
        /// </summary>
        public int FirstNo
        {
            get
            {
                // -1 is the result when no flag is set, so callers must check for it before using
                // the value as an index.
                int first = -1;
                // The first < 0 guard keeps the lowest index: with sensor2 and sensor5 set, first
                // becomes 2 at sensor2 and the sensor5 check leaves it unchanged, giving 2.
                if (sensor0 && first < 0)
                    first = 0;
                if (sensor1 && first < 0)
                    first = 1;
                if (sensor2 && first < 0)
                    first = 2;
                if (sensor3 && first < 0)
                    first = 3;
                if (sensor4 && first < 0)
                    first = 4;
                if (sensor5 && first < 0)
                    first = 5;
                if (sensor6 && first < 0)
                    first = 6;
                if (sensor7 && first < 0)
                    first = 7;

                return first;
            }
        }

        /// <summary>
        /// Возрвращает количество датчиков в группе
        /// </summary>
        public int Count
        {
            get
            {
                // Result ranges from 0 to 8; for example sensor0, sensor3 and sensor7 set gives 3.
                int count = 0;
                if (sensor0)
                    count++;
                if (sensor1)
                    count++;
                if (sensor2)
                    count++;
                if (sensor3)
                    count++;
                if (sensor4)
                    count++;
                if (sensor5)
                    count++;
                if (sensor6)
                    count++;
                if (sensor7)
                    count++;

                return count;
            }
        }

        /// <summary>
        /// Копирует выбранные датчики
        /// </summary>
        public void CopyState(SensorSet set)
        {
            // Copies from this set into the argument, not the other way round; Id and Site of the
            // target are left as they are. Going through the target's setters means its
            // subscribers are told only about flags that actually changed. A null argument throws
            // NullReferenceException here.
            set.Sensor0 = Sensor0;
            set.Sensor1 = Sensor1;
            set.Sensor2 = Sensor2;
            set.Sensor3 = Sensor3;
            set.Sensor4 = Sensor4;
            set.Sensor5 = Sensor5;
            set.Sensor6 = Sensor6;
            set.Sensor7 = Sensor7;
        }

        /// <summary>
        /// Получает данные о состоянии датчика с указаным номером
        /// </summary>
        public bool Get(int no)
        {
            // Numbers outside 0 to 7 return false, the same as an unselected slot, so a caller
            // cannot tell a bad index from an empty one.
            switch (no)
            {
                case 0: return sensor0;
                case 1: return sensor1;
                case 2: return sensor2;
                case 3: return sensor3;
                case 4: return sensor4;
                case 5: return sensor5;
                case 6: return sensor6;
                case 7: return sensor7;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Устанавливает состояние датчика по его номеру
        /// </summary>
        public void Set(int no, bool value)
        {
            // Numbers outside 0 to 7 match no case and are ignored silently. Because fields are
            // written directly, bound views are not notified; a caller that needs updates must use
            // the SensorN properties instead.
            switch (no)
            {
                case 0: sensor0 = value; break;
                case 1: sensor1 = value; break;
                case 2: sensor2 = value; break;
                case 3: sensor3 = value; break;
                case 4: sensor4 = value; break;
                case 5: sensor5 = value; break;
                case 6: sensor6 = value; break;
                case 7: sensor7 = value; break;
            }
        }

        /// <summary>
        /// As with Sensor.Clone, the copy has no subscribers, so its initializer raises nothing,
        /// and the copied Id makes it describe the same database row.
        /// </summary>
        public SensorSet Clone()
        {
            return new SensorSet
            {
                Id = Id,
                Site = Site,
                Sensor0 = Sensor0,
                Sensor1 = Sensor1,
                Sensor2 = Sensor2,
                Sensor3 = Sensor3,
                Sensor4 = Sensor4,
                Sensor5 = Sensor5,
                Sensor6 = Sensor6,
                Sensor7 = Sensor7
            };
        }
    }
}
