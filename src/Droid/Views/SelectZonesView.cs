/*
 * Shows a prompt and one check box per zone of the current connection's site: two zones, or four
 * when the remote device is a Neo64. The choice is read or set in one of two modes fixed at
 * construction. In single selection, a user change to any box clears the others, and the choice is
 * a zone index, or -1 when nothing is checked. In multiple selection the boxes are independent,
 * and the choice is a ZoneSet for the site. Each property throws InvalidOperationException when
 * used in the other mode. Every loop runs over cnt boxes, read back by grid position.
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
    public class SelectZonesView : LinearLayout
    {
        public enum Modes : byte
        {
            SingleSelection, MultipleSelection
        }

        Context ctx;
        /// <summary>
        /// The number of zone boxes, raised to 4 for a Neo64 device; it bounds every loop in this
        /// class.
        /// </summary>
        int cnt = 2;
        /// <summary>
        /// Set while the view itself unchecks boxes, so the CheckedChange events this raises do not
        /// trigger the clearing loop again.
        /// </summary>
        bool programmatically = false;
        Modes mode;
        GridLayout grid;
        int siteId;

        public SelectZonesView(Context context, Modes mode) : base(context)
        {
            SiteConnection c = NeoActivity.Con;
            if (c != null && c.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
            {
                cnt = 4;
            }
            siteId = c.Site.Id;
            Orientation = Orientation.Vertical;
            ctx = context as Activity;
            this.mode = mode;
            TextView textView = new TextView(context)
            {
                Text = (mode == Modes.SingleSelection) ? context.GetString(Resource.String.SelectZoneDialogMessage) : context.GetString(Resource.String.SelectZonesDialogMessage),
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
            for (int i = 0; i < cnt; i++)
            {
                // The label is the zone name from the connection's last configuration when it is
                // present and not empty; otherwise it is the Zone text formatted with i + 1.
                CheckBox box = new CheckBox(context)
                {
                    Text = (c != null && c.LastConfig != null && !string.IsNullOrEmpty(c.LastConfig.zones[i])) ? c.LastConfig.zones[i] : string.Format(context.GetString(Resource.String.Zone), (i + 1)),
                    LayoutParameters = new ViewGroup.LayoutParams(width / 2, ViewGroup.LayoutParams.WrapContent)
                };
                box.CheckedChange += (sender, args) =>
                {
                    // In single mode, a user change to any box clears every other box, whether the
                    // sender was checked or unchecked, so at most one stays checked.
                    if (mode == Modes.SingleSelection && !programmatically) {
                        for (int j = 0; j < cnt; j++)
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

        public int SelectedZone
        {
            get
            {
                if (mode == Modes.SingleSelection) {
                    // Returns the position of the first checked box, or -1 when none is; with four
                    // zones, a checked third box returns 2.
                    for (int i = 0; i < cnt; i++)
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
                    throw new InvalidOperationException("Can't get SelectedZone for MulitpleSelection");
                }
            }
            set {
                // Only the box at value is checked, and its CheckedChange handler clears the rest.
                // A value outside 0 to cnt - 1 leaves the boxes as they are.
                if (mode == Modes.SingleSelection)
                {
                    for (int i = 0; i < cnt; i++)
                    {
                        CheckBox box = grid.GetChildAt(i) as CheckBox;
                        if (i == value)
                        {
                            box.Checked = true;
                        }
                    }
                } else
                {
                    throw new InvalidOperationException("Can't set SelectedZone for MulitpleSelection");
                }
            }
        }

        public ZoneSet SelectedZones
        {
            get
            {
                if (mode == Modes.MultipleSelection)
                {
                    // Only the first cnt flags are written from the boxes. With two zones, Zone2
                    // and Zone3 keep whatever a new ZoneSet gives them.
                    ZoneSet set = new ZoneSet
                    {
                        Site = siteId
                    };
                    for (int i = 0; i < cnt; i++)
                    {
                        if ((grid.GetChildAt(i) as CheckBox).Checked)
                        {
                            switch (i)
                            {
                                case 0:
                                    set.Zone0 = true;
                                    break;
                                case 1:
                                    set.Zone1 = true;
                                    break;
                                case 2:
                                    set.Zone2 = true;
                                    break;
                                case 3:
                                    set.Zone3 = true;
                                    break;
                            }
                        } else
                        {
                            switch (i)
                            {
                                case 0:
                                    set.Zone0 = false;
                                    break;
                                case 1:
                                    set.Zone1 = false;
                                    break;
                                case 2:
                                    set.Zone2 = false;
                                    break;
                                case 3:
                                    set.Zone3 = false;
                                    break;
                            }
                        }

                    }
                    return set;
                }
                else
                {
                    throw new InvalidOperationException("Can't get SelectedZones for SingleSelection");
                }
            }
            set
            {
                if (mode == Modes.MultipleSelection)
                {
                    // Each box takes the flag for its position from value. With two zones, Zone2
                    // and Zone3 in value are not read.
                    for (int i = 0; i < cnt; i++)
                    {
                        CheckBox box = grid.GetChildAt(i) as CheckBox;
                        switch (i)
                        {
                            case 0:
                                box.Checked = value.Zone0;
                                break;
                            case 1:
                                box.Checked = value.Zone1;
                                break;
                            case 2:
                                box.Checked = value.Zone2;
                                break;
                            case 3:
                                box.Checked = value.Zone3;
                                break;
                        }
                    }
                }
                else
                {
                    throw new InvalidOperationException("Can't set SelectedZones for SingleSelection");
                }
            }
        }
    }
}
