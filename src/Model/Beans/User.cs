/*
 * Describes one user slot as a bindable record for the SQLite library: Name, No and IsFree are
 * stored, while Selected carries Ignore and exists only at runtime. Each setter raises
 * PropertyChanged with its own name only when the value actually changes. No is a byte, so slot
 * numbers range from 0 to 255.
 */
using System.ComponentModel;
using SQLite;

namespace DraviNor.Model.Beans
{
    public class User : INotifyPropertyChanged
    {
        private string name;    // Имя пользователя
        private byte no;        // Номер в базе
        /// <summary>
        /// Marks a slot that holds no user, so the record can stand for an empty position rather
        /// than being removed.
        /// </summary>
        private bool isFree;    // Признак свободного места
        /// <summary>
        /// Not saved, so it is false after every load.
        /// </summary>
        private bool selected;  // Выбранный пользователь

        /// <summary>
        /// Handlers run synchronously inside the setter that changed the value.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get { return name; }
            set
            {
                if (name != value)
                {
                    name = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name"));
                }
            }
        }

        public byte No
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

        public bool IsFree
        {
            get { return isFree; }
            set
            {
                if (isFree != value)
                {
                    isFree = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsFree"));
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
    }
}
