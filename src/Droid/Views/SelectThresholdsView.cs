/*
 * Shows a titled two-column grid of check boxes for choosing one threshold option; the mode, and
 * whether the connection reports a Neo64 device, decide the title, the option count cnt and each
 * label. Every mode is single-choice: the CheckedChange handler clears all other boxes whenever
 * the user changes one, so at most one stays checked. SelectedThresholds reads the first checked
 * index or checks the box at an index. That index is the option's position in the mode's label
 * order, so 0 is always the first label built by the constructor.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Views;
using DraviNor.Model.Beans;
using DraviNor.Droid.Views;
using DraviNor.Model;

namespace DraviNor.Droid.Views
{
	public class SelectThresholdsView : LinearLayout
	{
		/// <summary>
		/// All three modes allow exactly one choice; they differ only in option count and labels.
		/// </summary>
		public enum Modes:byte
		{
			SingleThermostatSelection,
			SingleHumiditySelection,
			SingleAnalogSelection
		}
		Context ctx;
		/// <summary>
		/// Raised while the handler clears sibling boxes, so their CheckedChange events do not
		/// start nested clearing passes.
		/// </summary>
		bool programmatically;

		Modes mode;
		GridLayout grid;
		int siteId;
		/// <summary>
		/// Option count chosen by mode and device type; every loop and both property accessors stop
		/// at this value.
		/// </summary>
		int cnt;

		public SelectThresholdsView (Context context, Modes mode):base(context)
		{

			SiteConnection con = NeoActivity.Con;
			siteId = con.Site.Id;
			this.Orientation = Android.Widget.Orientation.Vertical;
			this.ctx = context as Activity;
			this.mode = mode;
			TextView title = new TextView (context) {
				TextSize=18,
				LayoutParameters = new Android.Views.ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
			};
			// Thermostat mode has 4 options on Neo64 and 7 otherwise, Analog has 3 on any device,
			// and Humidity has 3 on Neo64 and 6 otherwise.
			switch (mode)
			{
				case Modes.SingleThermostatSelection:
					if (con != null && con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
					{
						title.Text = context.GetString(Resource.String.VyberDiferencniTermostat);
						cnt = 4;
					}
					else
					{
						title.Text = context.GetString(Resource.String.VyberPrahy);
						cnt = 7;
					}
					break;
				case Modes.SingleAnalogSelection:
					title.Text=context.GetString(Resource.String.VyberSadu);
					cnt = 3;
					break;
				case Modes.SingleHumiditySelection:
					if (con != null && con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
					{
						title.Text = context.GetString(Resource.String.VyberDiferencniTermostat);
						cnt = 3;
					}
					else
					{
						title.Text = context.GetString(Resource.String.VyberSadu);
						cnt = 6;
					}
					break;
			}
			this.AddView (title, 0);
			grid = new GridLayout (context) {RowCount=2,ColumnCount=2,LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.WrapContent)};
			grid.SetPadding(0,20,0,0);
			// Each box gets half of the display width minus 40 dp, so two options fit per row.
			int width = Util.DisplayWidth(context as Activity)-Util.DpiToPixels(context as Activity,40);

			for (int i = 0; i < cnt; i++) {
				CheckBox checkBox = new CheckBox (context) {LayoutParameters = new Android.Views.ViewGroup.LayoutParams(width/2, Android.Views.ViewGroup.LayoutParams.WrapContent)};
				if (mode==Modes.SingleThermostatSelection)
				{
					// For a Neo64 thermostat, index 0 shows the Vypnuto resource and indexes 1–3
					// show the Prah format filled with a, b and a+b.
					if (con != null && con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
					{
						switch (i)
						{
							case 0:
								checkBox.Text = context.GetString(Resource.String.Vypnuto);
								break;
							case 1:
								checkBox.Text = string.Format(context.GetString(Resource.String.Prah), "a");
								break;
							case 2:
								checkBox.Text = string.Format(context.GetString(Resource.String.Prah), "b");
								break;
							case 3:
								checkBox.Text = string.Format(context.GetString(Resource.String.Prah), "a+b");
								break;
						}
					}
					else
					{
						// Other devices list Vypnuto first, then the Vetraky format with first
						// argument 1 and then 2, each paired with a, b and a+b; for example, index
						// 4 is 2 with a.
						switch (i)
						{
							case 0:
								checkBox.Text = context.GetString(Resource.String.Vypnuto);
								break;
							case 1:
								checkBox.Text = string.Format(context.GetString(Resource.String.Vetraky), 1, "a");
								break;
							case 2:
								checkBox.Text = string.Format(context.GetString(Resource.String.Vetraky), 1, "b");
								break;
							case 3:
								checkBox.Text = string.Format(context.GetString(Resource.String.Vetraky), 1, "a+b");
								break;
							case 4:
								checkBox.Text = string.Format(context.GetString(Resource.String.Vetraky), 2, "a");
								break;
							case 5:
								checkBox.Text = string.Format(context.GetString(Resource.String.Vetraky), 2, "b");
								break;
							case 6:
								checkBox.Text = string.Format(context.GetString(Resource.String.Vetraky), 2, "a+b");
								break;
						}
					}
				}
				else if (mode==Modes.SingleAnalogSelection)
				{
					// Analog options 0–2 use the Vename format with 1 paired with a, b and a+b.
					switch (i)
					{
						case 0:
							checkBox.Text = string.Format(context.GetString(Resource.String.Vename), 1, "a");
							break;
						case 1:
							checkBox.Text = string.Format(context.GetString(Resource.String.Vename), 1, "b");
							break;
						case 2:
							checkBox.Text = string.Format(context.GetString(Resource.String.Vename), 1, "a+b");
							break;
					}
				}
				else
				{
					// Humidity has no Vypnuto entry. On Neo64, indexes 0–2 are Prah with a, b and
					// a+b; otherwise indexes 0–5 follow the Vetraky pattern, so index 3 is 2 with
					// a.
					if (con != null && con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
					{
						switch (i)
						{
							case 0:
								checkBox.Text = string.Format(context.GetString(Resource.String.Prah), "a");
								break;
							case 1:
								checkBox.Text = string.Format(context.GetString(Resource.String.Prah), "b");
								break;
							case 2:
								checkBox.Text = string.Format(context.GetString(Resource.String.Prah), "a+b");
								break;
						}
					}
					else
					{
						switch (i)
						{
							case 0:
								checkBox.Text = string.Format(context.GetString(Resource.String.Vetraky), 1, "a");
								break;
							case 1:
								checkBox.Text = string.Format(context.GetString(Resource.String.Vetraky), 1, "b");
								break;
							case 2:
								checkBox.Text = string.Format(context.GetString(Resource.String.Vetraky), 1, "a+b");
								break;
							case 3:
								checkBox.Text = string.Format(context.GetString(Resource.String.Vetraky), 2, "a");
								break;
							case 4:
								checkBox.Text = string.Format(context.GetString(Resource.String.Vetraky), 2, "b");
								break;
							case 5:
								checkBox.Text = string.Format(context.GetString(Resource.String.Vetraky), 2, "a+b");
								break;
						}
					}
				}

				// Unlike the other pickers this handler checks no mode, because every mode here is
				// single-choice, so any user change clears all other boxes.
				checkBox.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs args) =>
				{
					if (!programmatically)
					{
						for (int j = 0; j < cnt; j++)
						{
							CheckBox box = grid.GetChildAt(j) as CheckBox;
							if (!box.Equals(sender))
							{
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
		/// Returns the index of the first checked box, or -1 when none is checked; for example, a
		/// Neo64 thermostat with Prah b checked gives 2.
		/// </summary>
		public int SelectedThresholds {
			get { 
				for (int i = 0; i < cnt; i++) {
					CheckBox box = grid.GetChildAt (i) as CheckBox;
					if (box.Checked) {
						return i;
					}
					;
				}
				return -1;

			}
			// Checks only the box at value and relies on the handler to clear the others; a value
			// outside 0 to cnt-1, such as -1, leaves the grid as it is.
			set {
				for (int i = 0; i < cnt; i++) {
					CheckBox box = grid.GetChildAt (i) as CheckBox;
					if (i == value) {
						box.Checked = true;
					}
					;
				}

			}
		}
	}
}
