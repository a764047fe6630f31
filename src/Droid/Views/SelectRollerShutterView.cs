/*
 * Presents roller shutters as a titled two-column grid of check boxes: 32 when the connected
 * device type is Neo64 and 16 otherwise, built once from NeoActivity.Con in the constructor. Box i
 * stands for shutter i; it is enabled when i is below the status's shutter count and is labelled
 * from the last configuration. In single mode a CheckedChange handler keeps at most one box
 * checked, and SelectedRollerShutter reads or writes that index. Multiple mode uses
 * SelectedRollerShutters and a RollerShutterSet carrying the site id. Calling the property meant
 * for the other mode throws InvalidOperationException.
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
	public class SelectRollerShutterView : LinearLayout
	{
		public enum Modes:byte
		{
			SingleSelection,
			MultipleSelection,

		}
		/// <summary>
		/// Fixes the box count for the view's lifetime: every loop uses 32 when this is true and 16
		/// when false, and each loop has to match the number of children added.
		/// </summary>
		bool neo64;
		Context ctx;
		/// <summary>
		/// Raised while the handler clears sibling boxes, so their CheckedChange events do not
		/// start nested clearing passes.
		/// </summary>
		bool programmatically;

		Modes mode;
		GridLayout grid;
		int siteId;

		public SelectRollerShutterView (Context context, Modes mode):base(context)
		{

			SiteConnection con = NeoActivity.Con;
			neo64=con.RemoteDeviceType==SiteConnection.RemoteDeviceTypes.Neo64;
			siteId=con.Site.Id;
			this.Orientation = Android.Widget.Orientation.Vertical;
			this.ctx = context as Activity;
			this.mode = mode;
			TextView title = new TextView (context) {
				Text = (mode==Modes.SingleSelection ? context.GetString(Resource.String.VyberRozleta) : context.GetString(Resource.String.VyberRozlety)), 
				TextSize=18,
				LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent)
			};
			this.AddView (title, 0);
			grid = new GridLayout (context) {RowCount=2,ColumnCount=2,LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent)};
			grid.SetPadding(0,20,0,0);
			// Each box gets half of the display width minus 40 dp, so the grid shows two columns.
			int width = Util.DisplayWidth(context as Activity)-Util.DpiToPixels(context as Activity,40);

			for (int i = 0; i < (neo64 ? 32 : 16); i++) {
				CheckBox checkBox = new CheckBox (context) {LayoutParameters = new Android.Views.ViewGroup.LayoutParams(width/2, Android.Views.ViewGroup.LayoutParams.WrapContent)};
				// When status is available, boxes at or past RollerShutterCnt are disabled; for
				// example, a count of 5 enables boxes 0–4. Without status every box stays enabled.
				if (con != null && con.LastStatus!=null)
				{
					checkBox.Enabled = i < SiteConnection.Instance.LastStatus.RollerShutterCnt;
				}
				else
				{
					checkBox.Enabled = true;
				}
				// Uses the configured shutter name when one is present; otherwise it uses the
				// numbered resource format with i+1.
				if((con != null) && (con.LastConfig != null) && (con.LastConfig.shutters != null)
					&& (con.LastConfig.shutters.Count > i) && (!String.IsNullOrEmpty(con.LastConfig.shutters[i].Name)))
				{
					checkBox.Text = con.LastConfig.shutters[i].Name;
				}
				else
				{
					checkBox.Text = string.Format(context.GetString(Resource.String.Rozleta),i+1);
				}
				// In single mode a user change clears every other box across the full 16 or 32,
				// and the flag keeps those writes from re-entering this loop.
				checkBox.CheckedChange+= (object sender, CompoundButton.CheckedChangeEventArgs args) => {
					if (mode==Modes.SingleSelection && !programmatically) {
						for (int j = 0; j < (neo64 ? 32 : 16); j++) {
							CheckBox box = grid.GetChildAt (j) as CheckBox;
							if (!box.Equals (sender)) {
								programmatically = true;
								box.Checked = false;
								programmatically = false;
							}
						}


					}

				};
				grid.AddView (checkBox, i);
				;
			}
			this.AddView (grid,1);
		}

		/// <summary>
		/// Returns the first checked index in scan order, or -1 when nothing is checked.
		/// </summary>
		public int SelectedRollerShutter {
			get { 
				if (mode==Modes.SingleSelection) {
					for (int i = 0; i < (neo64 ? 32 : 16); i++) {
						CheckBox box = grid.GetChildAt (i) as CheckBox;
						if (box.Checked) {
							return i;
						}
						;
					}
					return -1;
				} else {
					throw new InvalidOperationException ("Can't get SelectedRollerShutter for MulitpleSelection");
				}
			}
			// Checking the box lets the handler clear the rest; an out-of-range value leaves the
			// grid unchanged.
			set {
				if (mode==Modes.SingleSelection) {
					for (int i = 0; i < (neo64 ? 32 : 16); i++) {
						CheckBox box = grid.GetChildAt (i) as CheckBox;
						if (i == value) {
							box.Checked = true;
						}
						;
					}

				} else {
					throw new InvalidOperationException ("Can't set SelectedRollerShutter for MulitpleSelection");
				}
			}
		}

		/// <summary>
		/// Fills every index up to the box count, so unchecked shutters are set to false
		/// explicitly.
		/// </summary>
		public RollerShutterSet SelectedRollerShutters {
			get { 
				if (mode==Modes.MultipleSelection) {
					RollerShutterSet set = new RollerShutterSet ();
					set.Site=siteId;
					for (int i = 0; i < (neo64 ? 32 : 16); i++) {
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
					throw new InvalidOperationException ("Can't get SelectedRollerShutters for SingleSelection");
				}
			}
			// Reads only as many bits as there are boxes, so on a non-Neo64 device bits 16 and
			// above of the given set are ignored.
			set { 
				if (mode==Modes.MultipleSelection) {
					for (int i = 0; i < (neo64 ? 32 : 16); i++) {
						CheckBox box = grid.GetChildAt (i) as CheckBox;
						box.Checked=value.Get(i);
					}
				} else {
					throw new InvalidOperationException ("Can't set SelectedRollerShutters for SingleSelection");
				}
			}
		}
	}
}
