/*
 * Lets the user pick sensors of one Sensor.Types kind from a titled two-column grid of check
 * boxes. The constructor picks the title and the box count cnt from the type and from whether the
 * connection reports a Neo64 device. On Neo64 it labels each box from the last configuration and
 * enables it from the last extended status; on other devices it names boxes from stored sensor
 * lists. cnt then bounds every loop: the single-selection handler, SelectedSensor, and
 * SelectedSensors, which builds a SensorSet carrying the site id. The property for the other mode
 * throws InvalidOperationException.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using DraviNor.Model.Beans;
using DraviNor.Droid.Views;
using System.Linq;
using System.Collections.Generic;
using DraviNor.Model;

namespace DraviNor.Droid.Views
{
	public class SelectSensorsView : LinearLayout
	{
		/// <summary>
		/// Number of check boxes in the grid. It stays 0 when no case below sets it, for example
		/// Co2, Hvoc or Pm25 on a non-Neo64 device; the grid is then empty and SelectedSensor
		/// returns -1.
		/// </summary>
		int cnt;
		public enum Modes:byte
		{
			SingleSelection,
			MultipleSelection,

		}
		Context ctx;
		/// <summary>
		/// Raised while the handler clears sibling boxes, so their CheckedChange events are
		/// ignored.
		/// </summary>
		bool programmatically;

		Modes mode;
		Sensor.Types type;
		GridLayout grid;
		int siteId;

		/// <summary>
		/// Name sources for the non-Neo64 labels: boxes 0 and 1 read tempSensors, and higher boxes
		/// read wirelessSensors at the same index.
		/// </summary>
		List<TempSensor> tempSensors;
		List<WirelessSensor> wirelessSensors;

		public SelectSensorsView (Context context, Modes mode, Sensor.Types type):base(context)
		{

			SiteConnection con = NeoActivity.Con;

			// These lists are loaded for the Neo family (Ellelio is one of its names). The labels in
			// the non-Neo64 branch index into them.
			if (con.RemoteDeviceType==SiteConnection.RemoteDeviceTypes.Ellelio)
			{
				// ToList takes a snapshot of the site's sensors at construction, and the labels
				// are set once from it.
				tempSensors = Database.Instance.GetSiteTempSensors(SiteConnection.Instance.Site.Id).ToList();
				wirelessSensors = Database.Instance.GetSiteWirelessSensors(SiteConnection.Instance.Site.Id).ToList();
			}

			siteId=con.Site.Id;
			this.Orientation = Android.Widget.Orientation.Vertical;
			this.ctx = context as Activity;

			this.mode = mode;
			this.type = type;
			// The title text is assigned in the switch on type below; a type without a case gets
			// no title text and keeps cnt at 0.
			TextView title = new TextView (context) {

				TextSize=18,

				LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent)
			};
			switch (type) {
			// Counts by type: Temperature gets 8 on Neo64 and 6 otherwise, Humidity 8 and 2, Co2
			// and Hvoc 8 on Neo64 only, and Pm25 2 on Neo64 only.
			case Sensor.Types.Temperature:
				title.Text=(mode==Modes.SingleSelection ? context.GetString(Resource.String.VyberSnimacTeploty) : context.GetString(Resource.String.VyberSnimacuTeploty));
				if (con!=null && con.RemoteDeviceType==SiteConnection.RemoteDeviceTypes.Neo64)
				{
					cnt = 8;
				}
				else
				{
					cnt = 6;
				}
				break;
			case Sensor.Types.Humidity:
				title.Text=(mode==Modes.SingleSelection ? context.GetString(Resource.String.VyberSnimacVlhkosti) : context.GetString(Resource.String.VyberSnimacuVlhkosti));
				if (con!=null && con.RemoteDeviceType==SiteConnection.RemoteDeviceTypes.Neo64)
				{
					cnt = 8;
				}
				else
				{
					cnt = 2;
				}
				break;
			case Sensor.Types.Co2:
				title.Text=(mode==Modes.SingleSelection ? context.GetString(Resource.String.VyberSnimacCO2) : context.GetString(Resource.String.VyberSnimacuCO2));
				if (con!=null && con.RemoteDeviceType==SiteConnection.RemoteDeviceTypes.Neo64)
				{
					cnt = 8;
				}
				break;
			case Sensor.Types.Hvoc:
				title.Text=(mode==Modes.SingleSelection ? context.GetString(Resource.String.VyberSnimacTVOC) : context.GetString(Resource.String.VyberSnimacuTVOC));
				if (con!=null && con.RemoteDeviceType==SiteConnection.RemoteDeviceTypes.Neo64)
				{
					cnt = 8;
				}
				break;
			case Sensor.Types.Pm25:
				title.Text=(mode==Modes.SingleSelection ? context.GetString(Resource.String.VyberSnimacSmog) : context.GetString(Resource.String.VyberSnimacuSmog));
				if (con != null && con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
				{
					// The two Pm25 boxes stand for the PM2.5 and PM10 readings, as the label and
					// enabled logic below show.
					cnt = 2;
				}
				break;
			}
			this.AddView (title, 0);
			grid = new GridLayout (context) {RowCount=2,ColumnCount=2,LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent)};
			grid.SetPadding(0,20,0,0);
			// Each box gets half of the display width minus 40 dp, so two fit per row.
			int width = Util.DisplayWidth(context as Activity)-Util.DpiToPixels(context as Activity,40);

			for (int i = 0; i < cnt; i++) {
				CheckBox checkBox = new CheckBox (context) {LayoutParameters = new Android.Views.ViewGroup.LayoutParams(width/2, Android.Views.ViewGroup.LayoutParams.WrapContent)};

				// On Neo64 each box is labelled from the matching LastConfig name list, falling
				// back to a numbered format with i+1. It is enabled only when the extended status
				// has an entry at i whose State is not 2.
				if (con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
				{
					switch (type)
					{
						case Sensor.Types.Temperature:
							checkBox.Text = ((con != null) && (con.LastConfig != null) && (con.LastConfig.temps != null)
								&& (con.LastConfig.temps.Count > i) && (!String.IsNullOrEmpty(con.LastConfig.temps[i])))
								? con.LastConfig.temps[i] : string.Format(context.GetString(Resource.String.Teplota), i + 1);
							// A missing status, a status array shorter than i+1, or State 2
							// disables the box; for example, with four temperature entries, boxes
							// 4–7 are disabled.
							checkBox.Enabled = (con != null) && (con.LastExtStatus != null) && (con.LastExtStatus.TempSensors != null) && (con.LastExtStatus.TempSensors.Length > i) && (con.LastExtStatus.TempSensors[i].State != 2);
							break;
						case Sensor.Types.Humidity:
							checkBox.Text = ((con != null) && (con.LastConfig != null) && (con.LastConfig.hums != null)
								&& (con.LastConfig.hums.Count > i) && (!String.IsNullOrEmpty(con.LastConfig.hums[i])))
								? con.LastConfig.hums[i] : string.Format(context.GetString(Resource.String.Vlhkost), i + 1);
							checkBox.Enabled = (con != null) && (con.LastExtStatus != null) && (con.LastExtStatus.HumiditySensors != null) && (con.LastExtStatus.HumiditySensors.Length > i) && (con.LastExtStatus.HumiditySensors[i].State != 2);
							break;
						case Sensor.Types.Co2:
							checkBox.Text = ((con != null) && (con.LastConfig != null) && (con.LastConfig.co2sens != null)
								&& (con.LastConfig.co2sens.Count > i) && (!String.IsNullOrEmpty(con.LastConfig.co2sens[i])))
								? con.LastConfig.co2sens[i] : string.Format(context.GetString(Resource.String.CO2), i + 1);
							checkBox.Enabled = (con != null) && (con.LastExtStatus != null) && (con.LastExtStatus.Co2Sensors != null) && (con.LastExtStatus.Co2Sensors.Length > i) && (con.LastExtStatus.Co2Sensors[i].State != 2);
							break;
						case Sensor.Types.Hvoc:
							checkBox.Text = ((con != null) && (con.LastConfig != null) && (con.LastConfig.tvocsens != null)
								&& (con.LastConfig.tvocsens.Count > i) && (!String.IsNullOrEmpty(con.LastConfig.tvocsens[i])))
								? con.LastConfig.tvocsens[i] : string.Format(context.GetString(Resource.String.TVOC), i + 1);
							checkBox.Enabled = (con != null) && (con.LastExtStatus != null) && (con.LastExtStatus.HvocSensors != null) && (con.LastExtStatus.HvocSensors.Length > i) && (con.LastExtStatus.HvocSensors[i].State != 2);
							break;
						case Sensor.Types.Pm25:
							// Both Pm25 boxes share the single smogsens name when it is set;
							// otherwise the format gets "2.5" for box 0 and "10" for box 1.
							checkBox.Text = ((con != null) && (con.LastConfig != null) && (!String.IsNullOrEmpty(con.LastConfig.smogsens))) 
								? con.LastConfig.smogsens : string.Format(context.GetString(Resource.String.Smog), (i==0 ? "2.5" : "10"));
							// Box 0 looks only at the first Pm25 entry and box 1 only at the first
							// Pm10 entry; each is enabled when that entry exists and its State is
							// not 2.
							checkBox.Enabled = (con != null) && (con.LastExtStatus != null) && ((i == 0) && ((con.LastExtStatus.Pm25Sensors != null) && (con.LastExtStatus.Pm25Sensors.Length > 0) && (con.LastExtStatus.Pm25Sensors[0].State != 2))
								|| ((i == 1) && (con.LastExtStatus.Pm10Sensors != null) && (con.LastExtStatus.Pm10Sensors.Length > 0) && (con.LastExtStatus.Pm10Sensors[0].State != 2)));
							break;
					}
				}
				else
				{
					// Indexes 0 and 1 take their names from tempSensors, and from index 2 on the
					// name comes from wirelessSensors at the same index i. Boxes in this branch
					// keep the default enabled state.
					if (i < 2) {
						checkBox.Text = this.tempSensors[i].Name;
					} else {
						checkBox.Text = this.wirelessSensors[i].Name;
					}
				}

				// In single mode a user change clears every other box up to cnt, so checking box 2
				// while box 0 is checked leaves only box 2.
				checkBox.CheckedChange+= (object sender, CompoundButton.CheckedChangeEventArgs args) => {
					if (mode==Modes.SingleSelection && !programmatically) {
						for (int j = 0; j < cnt; j++) {
							CheckBox box = grid.GetChildAt (j) as CheckBox;
							if (!box.Equals (sender)) {
								programmatically = true;
								box.Checked = false;
								programmatically = false;
							}
						}


					}

				};
				// The child index equals the sensor index, which the properties use to map boxes
				// back to sensors.
				grid.AddView (checkBox, i);
				;
			}
			this.AddView (grid,1);
		}

		/// <summary>
		/// Returns the first checked index in scan order, or -1 when nothing is checked.
		/// </summary>
		public int SelectedSensor {
			get { 
				if (mode==Modes.SingleSelection) {
					for (int i = 0; i < cnt; i++) {
						CheckBox box = grid.GetChildAt (i) as CheckBox;
						if (box.Checked) {
							return i;
						}
						;
					}
					return -1;
				} else {
					throw new InvalidOperationException ("Can't get SelectedSensor for MulitpleSelection");
				}
			}
			// Checking the box at value triggers the handler, which clears the others; a value
			// outside 0 to cnt-1 changes nothing.
			set {
				if (mode==Modes.SingleSelection) {
					for (int i = 0; i < cnt; i++) {
						CheckBox box = grid.GetChildAt (i) as CheckBox;
						if (i == value) {
							box.Checked = true;
						}
						;
					}

				} else {
					throw new InvalidOperationException ("Can't set SelectedSensor for MulitpleSelection");
				}
			}
		}

		/// <summary>
		/// Writes a bit for every index below cnt, so unchecked sensors appear as false rather than
		/// absent.
		/// </summary>
		public SensorSet SelectedSensors {
			get { 
				if (mode==Modes.MultipleSelection) {
					SensorSet set = new SensorSet();
					set.Site=siteId;
					for (int i = 0; i < cnt; i++) {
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
					throw new InvalidOperationException ("Can't get SelectedSensors for SingleSelection");
				}
			}
			// Copies bits 0 to cnt-1 from the given set to the boxes, and ignores any higher bits.
			set { 
				if (mode==Modes.MultipleSelection) {
					for (int i = 0; i < cnt; i++) {
						CheckBox box = grid.GetChildAt (i) as CheckBox;
						box.Checked=value.Get(i);
					}
				} else {
					throw new InvalidOperationException ("Can't set SelectedSensors for SingleSelection");
				}
			}
		}
	}
}
