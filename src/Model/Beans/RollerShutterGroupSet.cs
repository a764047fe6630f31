/*
 * Stores which of four roller shutter groups are selected for a site, as four boolean columns in
 * one SQLite row. Get and Set address those flags by index 0–3, and GetList returns the indexes
 * that are set. CopyState copies only the four flags into another instance. Clone copies the flags
 * together with Id and Site.
 */
using SQLite;
using System.ComponentModel;
using System.Collections.Generic;

namespace DraviNor.Model.Beans {
	public class RollerShutterGroupSet : INotifyPropertyChanged {

		public event PropertyChangedEventHandler PropertyChanged;

		private int id, site;
		/// <summary>
		/// One flag per group index 0–3. This fixed count of four is also what GetList loops over.
		/// </summary>
		private bool rollerShutterGroup0, rollerShutterGroup1, rollerShutterGroup2, rollerShutterGroup3;

		[PrimaryKey, AutoIncrement]
		public int Id {
			get {
				return id;
			}
			set {
				if (id != value) {
					id = value;
					if (PropertyChanged != null) {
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

		public bool RollerShutterGroup0 {
			get {
				return rollerShutterGroup0;
			}
			set {
				if (rollerShutterGroup0 != value) {
					rollerShutterGroup0 = value;
					if (PropertyChanged != null) {
						PropertyChanged(this, new PropertyChangedEventArgs("RollerShutterGroup0"));
					}
				}
			}
		}

		public bool RollerShutterGroup1 {
			get {
				return rollerShutterGroup1;
			}
			set {
				if (rollerShutterGroup1 != value) {
					rollerShutterGroup1 = value;
					if (PropertyChanged != null) {
						PropertyChanged(this, new PropertyChangedEventArgs("RollerShutterGroup1"));
					}
				}
			}
		}

		public bool RollerShutterGroup2 {
			get {
				return rollerShutterGroup2;
			}
			set {
				if (rollerShutterGroup2 != value) {
					rollerShutterGroup2 = value;
					if (PropertyChanged != null) {
						PropertyChanged(this, new PropertyChangedEventArgs("RollerShutterGroup2"));
					}
				}
			}
		}

		public bool RollerShutterGroup3 {
			get {
				return rollerShutterGroup3;
			}
			set {
				if (rollerShutterGroup3 != value) {
					rollerShutterGroup3 = value;
					if (PropertyChanged != null) {
						PropertyChanged(this, new PropertyChangedEventArgs("RollerShutterGroup3"));
					}
				}
			}
		}

		/// <summary>
		/// Copies from this instance into the argument, not the other way round. Only the four
		/// flags are copied, and Id and Site stay unchanged. Because the writes go through the
		/// properties, the target raises PropertyChanged for each flag that changes.
		/// </summary>
		public void CopyState(RollerShutterGroupSet set) {
			set.RollerShutterGroup0 = RollerShutterGroup0;
			set.RollerShutterGroup1 = RollerShutterGroup1;
			set.RollerShutterGroup2 = RollerShutterGroup2;
			set.RollerShutterGroup3 = RollerShutterGroup3;
		}

		/// <summary>
		/// Any index outside 0–3 returns false instead of throwing, so GetList and other callers
		/// can probe freely.
		/// </summary>
		public bool Get(int no) {
			switch(no) {
				case 0:
					return rollerShutterGroup0;
				case 1:
					return rollerShutterGroup1;
				case 2:
					return rollerShutterGroup2;
				case 3:
					return rollerShutterGroup3;
				default:
					return false;
			}
		}

		/// <summary>
		/// Writes the fields directly, so no PropertyChanged is raised and bound views are not
		/// refreshed. An index outside 0–3 is silently ignored.
		/// </summary>
		public void Set(int no, bool value) {
			switch(no) {
				case 0:
					rollerShutterGroup0 = value;
					break;
				case 1:
					rollerShutterGroup1 = value;
					break;
				case 2:
					rollerShutterGroup2 = value;
					break;
				case 3:
					rollerShutterGroup3 = value;
					break;
			}
		}

		/// <summary>
		/// The copy keeps the same Id, so saving it would address the same row. The new object
		/// starts with no PropertyChanged subscribers.
		/// </summary>
		public RollerShutterGroupSet Clone() {
			return new RollerShutterGroupSet {
				Id = Id,
				Site = Site,
				RollerShutterGroup0 = rollerShutterGroup0,
				RollerShutterGroup1 = rollerShutterGroup1,
				RollerShutterGroup2 = rollerShutterGroup2,
				RollerShutterGroup3 = rollerShutterGroup3
			};
		}

		/// <summary>
		/// Returns the set indexes in ascending order. For example, with flags 1 and 3 true the
		/// result is [1,3], and with no flags set it is an empty list, never null.
		/// </summary>
		public List<int> GetList() {
			List<int> list = new List<int>();
			for (int i = 0; i < 4; i++) {
				if (Get(i)) {
					list.Add(i);
				}
			}
			return list;
		}
	}
}
