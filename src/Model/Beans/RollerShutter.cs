/*
 * Holds the stored settings and live state of one roller shutter as a SQLite row that can also be
 * bound to a view. Every property setter follows the same pattern: it assigns the backing field
 * only when the new value differs, and then raises PropertyChanged with that property's name.
 * Assigning the current value again is a no-op that refreshes nothing. AllowSet is the one member
 * that is computed and not stored.
 */
using System.ComponentModel;
using SQLite;

namespace DraviNor.Model.Beans {
	public class RollerShutter : INotifyPropertyChanged {

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Backing fields for the properties below. Each setter writes its field only on a real
		/// change, so no listener is ever told about a no-op assignment.
		/// </summary>
		private int id, site, no;
		private string name;
		private int mod;
		private int type;
		private bool up, down, fail;
		private int val;
		private bool showInfo, calibration;
		private byte preset1, preset2, preset3;

		/// <summary>
		/// The database generates Id when a row is inserted, so a new object keeps the default 0
		/// until then.
		/// </summary>
		[PrimaryKey, AutoIncrement]
		public int Id {
			get {
				return id;
			}
			set {
				// This comparison is what keeps repeated assignments of the same value from
				// refreshing bound views. Without it, every write would raise an event.
				if (id != value) {
					id = value;
					// The event is null while nobody has subscribed, so raising it without this
					// check would throw NullReferenceException.
					if (PropertyChanged != null) {
						// The string must match the property name exactly. If the property is
						// renamed but this string is not, listeners stop receiving updates for it.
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
				if (site != value) {
					site = value;
					if (PropertyChanged != null) {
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
				if (no != value) {
					no = value;
					if (PropertyChanged != null) {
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
				// String != compares the text, not the reference. A different instance with the
				// same text raises no event, and neither does null replacing null.
				if (name != value) {
					name = value;
					if (PropertyChanged != null) {
						PropertyChanged(this, new PropertyChangedEventArgs("Name"));
					}
				}
			}
		}

		public int Mod {
			get {
				return mod;
			}
			set {
				if (mod != value) {
					mod = value;
					if (PropertyChanged != null) {
						PropertyChanged(this, new PropertyChangedEventArgs("Mod"));
					}
				}
			}
		}

		public int Type {
			get {
				return type;
			}
			set {
				if (type != value) {
					type = value;
					if (PropertyChanged != null) {
						PropertyChanged(this, new PropertyChangedEventArgs("Type"));
					}
				}
			}
		}

		public bool Up {
			get {
				return up;
			}
			set {
				if (up != value) {
					up = value;
					if (PropertyChanged != null) {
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
				if (down != value) {
					down = value;
					if (PropertyChanged != null) {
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
				if (fail != value) {
					fail = value;
					if (PropertyChanged != null) {
						PropertyChanged(this, new PropertyChangedEventArgs("Fail"));
					}
				}
			}
		}

		public int Val {
			get {
				return val;
			}
			set {
				if (val != value) {
					val = value;
					if (PropertyChanged != null) {
						PropertyChanged(this, new PropertyChangedEventArgs("Val"));
					}
				}
			}
		}

		public bool ShowInfo {
			get {
				return showInfo;
			}
			set {
				if (showInfo != value) {
					showInfo = value;
					if (PropertyChanged != null) {
						PropertyChanged(this, new PropertyChangedEventArgs("ShowInfo"));
					}
				}
			}
		}

		public bool Calibration {
			get {
				return calibration;
			}
			set {
				if (calibration != value) {
					calibration = value;
					if (PropertyChanged != null) {
						PropertyChanged(this, new PropertyChangedEventArgs("Calibration"));
					}
				}
			}
		}

		/// <summary>
		/// Presets are bytes, so any value assigned here is limited to 0–255.
		/// </summary>
		public byte Preset1 {
			get {
				return preset1;
			}
			set {
				if (preset1 != value) {
					preset1 = value;
					if (PropertyChanged != null) {
						PropertyChanged(this, new PropertyChangedEventArgs("Preset1"));
					}
				}
			}
		}

		public byte Preset2 {
			get {
				return preset2;
			}
			set {
				if (preset2 != value) {
					preset2 = value;
					if (PropertyChanged != null) {
						PropertyChanged(this, new PropertyChangedEventArgs("Preset2"));
					}
				}
			}
		}

		public byte Preset3 {
			get {
				return preset3;
			}
			set {
				if (preset3 != value) {
					preset3 = value;
					if (PropertyChanged != null) {
						PropertyChanged(this, new PropertyChangedEventArgs("Preset3"));
					}
				}
			}
		}

		/// <summary>
		/// Ignore keeps this out of the table's columns. The property has no setter and always
		/// returns false, so it never raises PropertyChanged.
		/// </summary>
		[Ignore]
		public bool AllowSet {
			get {
				return false;
			}
		}
	}
}
