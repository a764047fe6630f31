/*
 * Describes a group of roller shutters, storing its membership as a 32-bit mask alongside its
 * site, number, name and up/down/fail state. Every setter raises PropertyChanged only when the
 * value actually changes. GetRollerShutterSet expands the packed mask into a RollerShutterSet,
 * passing one Set(index, bit) call for each of the 32 bit positions.
 */
using SQLite;
using System.ComponentModel;

namespace DraviNor.Model.Beans {
    public class RollerShutterGroup : INotifyPropertyChanged {

        public event PropertyChangedEventHandler PropertyChanged;

        private int id, site, no;
        private string name;
        /// <summary>
        /// Bit i of the mask is what GetRollerShutterSet passes as index i. A mask of 0 therefore
        /// sets all 32 entries to false.
        /// </summary>
        private uint mask;
        private bool up, down, fail;

        [PrimaryKey, AutoIncrement]
        public int Id {
            get {
                return id;
            }
            set {
                // An unchanged value returns early, so listeners only hear about real changes.
                if(id != value) {
                    id = value;
                    if(PropertyChanged != null) {
                        PropertyChanged(this, new PropertyChangedEventArgs("Id"));
                    }
                }
            }
        }

        public int Site {
            get {
                return site;
            }
            set {
                if(site != value) {
                    site = value;
                    if(PropertyChanged != null) {
                        PropertyChanged(this, new PropertyChangedEventArgs("Site"));
                    }
                }
            }
        }

        public int No {
            get {
                return no;
            }
            set {
                if(no != value) {
                    no = value;
                    if(PropertyChanged != null) {
                        PropertyChanged(this, new PropertyChangedEventArgs("No"));
                    }
                }
            }
        }

        public string Name {
            get {
                return name;
            }
            set {
                if(name != value) {
                    name = value;
                    if(PropertyChanged != null) {
                        PropertyChanged(this, new PropertyChangedEventArgs("Name"));
                    }
                }
            }
        }

        public uint Mask {
            get {
                return mask;
            }
            set {
                if(mask != value) {
                    mask = value;
                    if(PropertyChanged != null) {
                        PropertyChanged(this, new PropertyChangedEventArgs("Mask"));
                    }
                }
            }
        }

        /// <summary>
        /// Splits the mask into bytes and tests one bit per index. On a little-endian platform
        /// (BitConverter.IsLittleEndian), byte 0 holds bits 0–7. For example, mask 5 gives bytes
        /// [5,0,0,0]: i=0 tests 5&amp;1 and gets true, i=1 tests (5&gt;&gt;1)&amp;1 and gets false,
        /// and i=2 tests (5&gt;&gt;2)&amp;1 and gets true. The result is a new object on every
        /// call.
        /// </summary>
        public RollerShutterSet GetRollerShutterSet() {
            RollerShutterSet set = new RollerShutterSet();
            byte[] maskBytes = System.BitConverter.GetBytes(mask);
            for(int i = 0; i < 32; i++) {
                // Since % binds tighter than >>, this shifts by i%8 within byte i/8. For example,
                // i=9 reads bit 1 of byte 1.
                set.Set(i, ((maskBytes[i / 8] >> i % 8) & 1) == 1);
            }
            return set;
        }

        public bool Up {
            get {
                return up;
            }
            set {
                if(up != value) {
                    up = value;
                    if(PropertyChanged != null) {
                        PropertyChanged(this, new PropertyChangedEventArgs("Up"));
                    }
                }
            }
        }

        public bool Down {
            get {
                return down;
            }
            set {
                if(down != value) {
                    down = value;
                    if(PropertyChanged != null) {
                        PropertyChanged(this, new PropertyChangedEventArgs("Down"));
                    }
                }
            }
        }

        public bool Fail {
            get {
                return fail;
            }
            set {
                if(fail != value) {
                    fail = value;
                    if(PropertyChanged != null) {
                        PropertyChanged(this, new PropertyChangedEventArgs("Fail"));
                    }
                }
            }
        }
    }
}
