/*
 * Builds a vertical picker: a title over a two-column grid of exactly four check boxes, one for
 * each roller-shutter group, all taken from NeoActivity.Con when the view is constructed. Labels
 * and enabled states come from the connection's last configuration. The properties find boxes by
 * grid child index 0–3, so they only work after the constructor has added all four. In single mode
 * a CheckedChange handler unchecks the other boxes, and SelectedRollerShutterGroup reads or writes
 * one index. In multiple mode SelectedRollerShutterGroups maps the boxes to a
 * RollerShutterGroupSet stamped with the site id, and each property throws
 * InvalidOperationException in the mode it does not serve.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using DraviNor.Model.Beans;
using DraviNor.Droid.Views;
using DraviNor.Model;

namespace DraviNor.Droid.Views
{
	public class SelectRollerShutterGroupView : LinearLayout
	{

		public enum Modes:byte
		{
			SingleSelection,
			MultipleSelection,

		}
		Context ctx;
		/// <summary>
		/// Raised while the handler unchecks sibling boxes, so the CheckedChange events those
		/// writes fire are ignored instead of starting another clearing pass.
		/// </summary>
		bool programmatically;

		Modes mode;
		GridLayout grid;
		/// <summary>
		/// Copied from the connection at construction and stamped on every set returned in multiple
		/// mode.
		/// </summary>
		int siteId;

		public SelectRollerShutterGroupView (Context context, Modes mode):base(context)
		{

			SiteConnection con = NeoActivity.Con;
			siteId = con.Site.Id;
			this.Orientation = Android.Widget.Orientation.Vertical;
			this.ctx = context as Activity;
			this.mode = mode;
			TextView title = new TextView (context) {
				Text = (mode==Modes.SingleSelection ? context.GetString(Resource.String.VyberSkupinuRozleta) : context.GetString(Resource.String.VyberSkupinyRozleta)), 
				TextSize=18,
				LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent)
			};
			this.AddView (title, 0);
			grid = new GridLayout (context) {RowCount=2,ColumnCount=2,LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent)};
			grid.SetPadding(0,20,0,0);
			// Each box gets half of the display width minus 40 dp, so two fit side by side; for
			// example, on a 1080 px display where 40 dp converts to 120 px, each box is 480 px
			// wide.
			int width = Util.DisplayWidth(context as Activity)-Util.DpiToPixels(context as Activity,40);

			Model.NeoModel lastStatus = null;

			lastStatus = SiteConnection.Instance.LastStatus;

			for (int i = 0; i < 4; i++) {
				CheckBox checkBox = new CheckBox (context) {LayoutParameters = new Android.Views.ViewGroup.LayoutParams(width/2, Android.Views.ViewGroup.LayoutParams.WrapContent)};
				// A group can be picked only when the last configuration lists it and its Mask is
				// above zero; with no connection, config or list, or an index past the list's end,
				// the box is disabled.
				if ((con != null) && (con.LastConfig != null) && (con.LastConfig.shutterGroups != null)
					&& (i < con.LastConfig.shutterGroups.Count) && (con.LastConfig.shutterGroups[i].Mask > 0))
				{
					checkBox.Enabled = true;
				}
				else
				{
					checkBox.Enabled = false;
				}
				// Without a configured name the box shows the numbered resource format filled
				// one-based, so index 2 is labelled with 3.
				if((con != null) && (con.LastConfig != null) && (con.LastConfig.shutterGroups != null)
					&& (con.LastConfig.shutterGroups.Count > i) && (!String.IsNullOrEmpty(con.LastConfig.shutterGroups[i].Name)))
				{
					checkBox.Text = con.LastConfig.shutterGroups[i].Name;
				}
				else
				{
					checkBox.Text = string.Format(context.GetString(Resource.String.SkupinaRozleta),i+1);
				}
				// Acts only in single mode and only on user changes: every other box is cleared,
				// so checking box 1 while box 3 is checked leaves just box 1, and unchecking a box
				// leaves none checked.
				checkBox.CheckedChange+= (object sender, CompoundButton.CheckedChangeEventArgs args) => {
					if (mode==Modes.SingleSelection && !programmatically) {
						for (int j = 0; j < 4; j++) {
							CheckBox box = grid.GetChildAt (j) as CheckBox;
							if (!box.Equals (sender)) {
								programmatically = true;
								box.Checked = false;
								programmatically = false;
							}
						}


					}

				};
				// The insert position equals the loop index, which the properties rely on to map
				// child i back to group i.
				grid.AddView (checkBox, i);
				;
			}
			this.AddView (grid,1);
		}

		/// <summary>
		/// Scans in index order and returns the lowest checked index, or -1 when none is checked.
		/// </summary>
		public int SelectedRollerShutterGroup {
			get { 
				if (mode==Modes.SingleSelection) {
					for (int i = 0; i < 4; i++) {
						CheckBox box = grid.GetChildAt (i) as CheckBox;
						if (box.Checked) {
							return i;
						}
						;
					}
					return -1;
				} else {
					throw new InvalidOperationException ("Can't get SelectedRollerShutterGroup for MulitpleSelection");
				}
			}
			// Only checks the box at value, and the CheckedChange handler then clears the others;
			// a value outside 0–3 changes nothing.
			set {
				if (mode==Modes.SingleSelection) {
					for (int i = 0; i < 4; i++) {
						CheckBox box = grid.GetChildAt (i) as CheckBox;
						if (i == value) {
							box.Checked = true;
						}
						;
					}

				} else {
					throw new InvalidOperationException ("Can't set SelectedRollerShutterGroup for MulitpleSelection");
				}
			}
		}

		/// <summary>
		/// Writes all four bits, true or false, so the set describes the whole grid rather than
		/// only the checked boxes.
		/// </summary>
		public RollerShutterGroupSet SelectedRollerShutterGroups {
			get { 
				if (mode==Modes.MultipleSelection) {
					RollerShutterGroupSet set = new RollerShutterGroupSet ();
					set.Site=siteId;
					for (int i = 0; i < 4; i++) {
						CheckBox box = grid.GetChildAt (i) as CheckBox;
						if (box.Checked) {
							set.Set (i, true);

						}
						else {
							set.Set (i, false);
						}
					}
					return set;
				} else {
					throw new InvalidOperationException ("Can't get SelectedRollerShutterGroups for SingleSelection");
				}
			}
			// Copies bit i of the given set to box i for all four boxes; in multiple mode the
			// handler leaves the other boxes alone.
			set { 
				if (mode==Modes.MultipleSelection) {
					for (int i = 0; i < 4; i++) {
						CheckBox box = grid.GetChildAt (i) as CheckBox;
						box.Checked=value.Get(i);
					}
				} else {
					throw new InvalidOperationException ("Can't set SelectedRollerShutterGroups for SingleSelection");
				}
			}
		}
	}
}
