/*
 * Shows a prompt and six check boxes for the site of the current connection: two wired inputs
 * followed by four wireless sensors. The choice is read or set in one of two modes fixed at
 * construction. In single selection, a user change to any box clears all the others, and the
 * choice is the index 0 to 5, or -1 when nothing is checked. In multiple selection each box is
 * independent, and the choice is a WirelessSensorSet for the site with one flag per box. Each
 * property throws InvalidOperationException when used in the other mode. Boxes are read back by
 * position in the grid, so the creation order below fixes what each index means.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using System;
using DraviNor.Model;
using DraviNor.Model.Beans;



namespace DraviNor.Droid.Views
{
    public class SelectWirelessSensorsView : LinearLayout
    {
        public enum Modes : byte
        {
            SingleSelection, MultipleSelection
        }

        Context ctx;
        /// <summary>
        /// Set while the view itself unchecks boxes, so the CheckedChange events this raises do not
        /// trigger the clearing loop again.
        /// </summary>
        bool programmatically = false;
        Modes mode;
        GridLayout grid;
        int siteId;

        public SelectWirelessSensorsView(Context context, Modes mode) : base(context)
        {
            // The site Id comes from the shared connection on NeoActivity and is copied into the
            // set returned in multiple mode.
            var c = NeoActivity.Con;
            siteId = c.Site.Id;
            Orientation = Orientation.Vertical;
            ctx = context as Activity;
            this.mode = mode;
            TextView textView = new TextView(context)
            {
                Text = (mode == Modes.SingleSelection) ? context.GetString(Resource.String.SelectInputDialogMessage) : context.GetString(Resource.String.SelectInputsDialogMessage),
                TextSize = 18,
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            };
            AddView(textView, 0);

            grid = new GridLayout(context)
            {
                RowCount = 2,
                ColumnCount = 2,
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent)
            };
            grid.SetPadding(0, 20, 0, 0);

            // Each box is half of the display width less 40 dp, so two boxes fit per row.
            int width = Util.DisplayWidth(context as Activity) - Util.DpiToPixels(context as Activity, 40);
            for (int i = 0; i < 6; i++)
            {
                CheckBox box = new CheckBox(context)
                {
                    LayoutParameters = new ViewGroup.LayoutParams(width / 2, ViewGroup.LayoutParams.WrapContent)
                };
                // Positions 0 and 1 are labelled Wired 1 and 2, and positions 2 to 5 Wireless 1 to
                // 4; the properties use these same positions.
                switch (i)
                {
                    case 0:
                        box.Text = string.Format(context.GetString(Resource.String.Wired), 1);
                        break;
                    case 1:
                        box.Text = string.Format(context.GetString(Resource.String.Wired), 2);
                        break;
                    case 2:
                        box.Text = string.Format(context.GetString(Resource.String.Wireless), 1);
                        break;
                    case 3:
                        box.Text = string.Format(context.GetString(Resource.String.Wireless), 2);
                        break;
                    case 4:
                        box.Text = string.Format(context.GetString(Resource.String.Wireless), 3);
                        break;
                    case 5:
                        box.Text = string.Format(context.GetString(Resource.String.Wireless), 4);
                        break;
                }
                box.CheckedChange += (sender, args) =>
                {
                    // In single mode, a user change to any box clears all five others, whether the
                    // sender was checked or unchecked, so at most one stays checked.
                    if (mode == Modes.SingleSelection && !programmatically)
                    {
                        for (int j = 0; j < 6; j++)
                        {
                            CheckBox other = grid.GetChildAt(j) as CheckBox;
                            if (!other.Equals(sender))
                            {
                                programmatically = true;
                                other.Checked = false;
                                programmatically = false;
                            }
                        }
                    }
                };
                grid.AddView(box, i);
            }
            AddView(grid, 1);
        }

        public int SelectedWirelessSensor
        {
            get
            {
                if (mode == Modes.SingleSelection) {
                    // Returns the position of the first checked box; for example, with only
                    // Wireless 1 checked it returns 2, and with none checked it returns -1.
                    for (int i = 0; i < 6; i++)
                    {
                        CheckBox box = grid.GetChildAt(i) as CheckBox;
                        if (box.Checked)
                        {
                            return i;
                        }
                    }
                    return -1;
                } else
                {
                    throw new InvalidOperationException("Can't get SelectedWirelessSensor for MulitpleSelection");
                }
            }
            set {
                // Only the box at value is checked, and its CheckedChange handler clears the rest.
                // Any value outside 0 to 5 changes nothing.
                if (mode == Modes.SingleSelection)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        CheckBox box = grid.GetChildAt(i) as CheckBox;
                        if (i == value)
                        {
                            box.Checked = true;
                        }
                    }
                } else
                {
                    throw new InvalidOperationException("Can't set SelectedWirelessSensor for MulitpleSelection");
                }
            }
        }

        public WirelessSensorSet SelectedWirelessSensors
        {
            get
            {
                if (mode == Modes.MultipleSelection)
                {
                    // All six flags are written on every call from the box at the matching
                    // position: 0 and 1 to Wired0 and Wired1, and 2 to 5 to Wireless0 to
                    // Wireless3.
                    WirelessSensorSet set = new WirelessSensorSet();
                    set.Site = siteId;
                    for (int i = 0; i < 6; i++)
                    {
                        CheckBox box = grid.GetChildAt(i) as CheckBox;
                        switch (i)
                        {
                            case 0:
                                set.Wired0 = box.Checked;
                                break;
                            case 1:
                                set.Wired1 = box.Checked;
                                break;
                            case 2:
                                set.Wireless0 = box.Checked;
                                break;
                            case 3:
                                set.Wireless1 = box.Checked;
                                break;
                            case 4:
                                set.Wireless2 = box.Checked;
                                break;
                            case 5:
                                set.Wireless3 = box.Checked;
                                break;
                        }
                    }
                    return set;
                }
                else
                {
                    throw new InvalidOperationException("Can't get SelectedWirelessSensors for SingleSelection");
                }
            }
            set
            {
                if (mode == Modes.MultipleSelection)
                {
                    // Each box takes the flag for its position from value, in the same mapping as
                    // the getter; in multiple mode the handler ignores these changes.
                    for (int i = 0; i < 6; i++)
                    {
                        CheckBox box = grid.GetChildAt(i) as CheckBox;
                        switch (i)
                        {
                            case 0:
                                box.Checked = value.Wired0;
                                break;
                            case 1:
                                box.Checked = value.Wired1;
                                break;
                            case 2:
                                box.Checked = value.Wireless0;
                                break;
                            case 3:
                                box.Checked = value.Wireless1;
                                break;
                            case 4:
                                box.Checked = value.Wireless2;
                                break;
                            case 5:
                                box.Checked = value.Wireless3;
                                break;
                        }
                    }
                }
                else
                {
                    throw new InvalidOperationException("Can't set SelectedWirelessSensors for SingleSelection");
                }
            }
        }
    }
}
