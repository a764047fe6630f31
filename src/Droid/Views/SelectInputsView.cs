/*
 * Builds a vertical panel with a heading and a grid holding one checkbox per input of the current
 * site connection, and exposes the choice either as one index or as an InputSet. The constructor
 * reads NeoActivity.Con once to size the grid, label each box and enable only inputs the user can
 * reach. In single mode a shared CheckedChange handler unchecks the other boxes, guarded by a flag
 * so its own changes do not re-enter it. The selection accessors address boxes by grid position
 * and throw when used in the other mode.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DraviNor.Model;

namespace DraviNor.Droid.Views
{
    public class SelectInputsView : LinearLayout
    {
        /// <summary>
        /// Fixed at construction; decides whether SelectedInput or SelectedInputs may be used and
        /// whether checking a box clears the others.
        /// </summary>
        public enum Modes : byte
        {
            SingleSelection = 0x00,
            MultipleSelection = 0x01
        }

        private Context ctx;
        /// <summary>
        /// Number of checkboxes: 32, or 64 when the connected device reports Neo64. Every accessor
        /// loop runs over this count.
        /// </summary>
        private int cnt = 32;
        /// <summary>
        /// Raised while the handler itself unchecks boxes, so the CheckedChange events those
        /// changes raise skip the clearing loop instead of starting another pass.
        /// </summary>
        private bool programmatically;
        private Modes mode;
        private GridLayout grid;

        private int siteId;

        public SelectInputsView(Context context, Modes mode) : base(context)
        {

            SiteConnection con = NeoActivity.Con;
            if (con != null && con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
            {
                cnt = 64;
            }
            siteId = con.Site.Id;
            this.Orientation = Android.Widget.Orientation.Vertical;
            ctx = context as Android.App.Activity;
            this.mode = mode;
            TextView txtZone = new TextView(context)
            {
                Text = mode == Modes.SingleSelection ? context.GetString(Resource.String.txt_SelectInput) : context.GetString(Resource.String.txt_SelectInputs),
                TextSize = 18,
                LayoutParameters = new ViewGroup.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent)
            };
            // The heading is child 0 and the grid child 1, so the grid's own children start at
            // index 0.
            AddView(txtZone, positionInParent: 0);

            grid = new GridLayout(context)
            {
                RowCount = 2,
                ColumnCount = 2,
                LayoutParameters = new ViewGroup.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent),
            };
            grid.SetPadding(0, 20, 0, 0);
            // Display width less 40 dp; each checkbox gets half of it, so two sit side by side.
            int width = Util.DisplayWidth(context as Android.App.Activity) - Util.DpiToPixels(context as Android.App.Activity, 40);
            for (int i = 0; i < cnt; i++)
            {
                // The label is the configured name when the configuration has an entry at index i,
                // otherwise a numbered fallback using i + 1, so index 0 shows as number 1. A box
                // is enabled only if, for at least one of zones 1 to 4, the user has access to
                // that zone and the input belongs to it. For example, with access to zone 2 only
                // and Zone2Inputs[5] true, box 5 is enabled. With no configuration, or none
                // covering index i, the box is disabled.
                CheckBox chbItem = new CheckBox(context)
                {
                    Text = con != null && con.LastConfig != null && con.LastConfig.inputs.Count > i ? con.LastConfig.inputs[i] : string.Format(context.GetString(Resource.String.txt_InputNr), i + 1),
                    LayoutParameters = new ViewGroup.LayoutParams(width / 2, LayoutParams.WrapContent),
                    Enabled = con != null && con.LastConfig != null && con.LastConfig.inputs.Count > i ? !((!con.Access.IsZone1 || !con.LastConfig.Zone1Inputs[i]) && (!con.Access.IsZone2 || !con.LastConfig.Zone2Inputs[i]) && (!con.Access.IsZone3 || !con.LastConfig.Zone3Inputs[i]) && (!con.Access.IsZone4 || !con.LastConfig.Zone4Inputs[i])) : false
                };
                // Runs on both check and uncheck. In single mode any user change clears every
                // other box, which leaves at most one checked.
                chbItem.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs args) =>
                {
                    if (mode == Modes.SingleSelection)
                    {
                        if (!programmatically)
                        {
                            for (int j = 0; j < cnt; j++)
                            {
                                CheckBox neoInput = grid.GetChildAt(j) as CheckBox;
                                if (!neoInput.Equals(sender))
                                {
                                    programmatically = true;
                                    neoInput.Checked = false;
                                    programmatically = false;
                                }
                            }
                        }
                    }
                };
                // Grid position equals input index i; the accessors depend on this when they call
                // GetChildAt(j).
                grid.AddView(chbItem, positionInParent: i);
            }
            AddView(grid, positionInParent: 1);
        }

        public int SelectedInput
        {
            get
            {
                // Returns the zero-based index of the first checked box, or -1 when none is
                // checked.
                if (mode == Modes.SingleSelection)
                {
                    for (int j = 0; j < cnt; j++)
                    {
                        CheckBox neoInput = grid.GetChildAt(j) as CheckBox;
                        if (neoInput.Checked)
                        {
                            return j;
                        }
                    }
                    return -1;
                }
                throw new System.InvalidOperationException("Can't get SelectedInput for MulitpleSelection");
            }

            set
            {
                if (mode == Modes.SingleSelection)
                {
                    for (int j = 0; j < cnt; j++)
                    {
                        CheckBox neoInput = grid.GetChildAt(j) as CheckBox;
                        // Only the matching box is checked here. The CheckedChange handler then
                        // unchecks the others, because the flag is not raised at this point.
                        if (j == value)
                        {
                            neoInput.Checked = true;
                        }
                    }
                }
                else
                {
                    throw new System.InvalidOperationException("Can't set SelectedInput for MulitpleSelection");
                }
            }
        }

        public DraviNor.Model.Beans.InputSet SelectedInputs
        {
            get
            {
                if (mode == Modes.MultipleSelection)
                {
                    DraviNor.Model.Beans.InputSet retVal = new DraviNor.Model.Beans.InputSet();
                    retVal.Site = siteId;
                    // Every index below cnt is written, true or false, so the set covers the whole
                    // grid and not only the checked inputs.
                    for (int j = 0; j < cnt; j++)
                    {
                        CheckBox neoInput = grid.GetChildAt(j) as CheckBox;
                        if (neoInput.Checked)
                        {
                            retVal.Set(j, true);
                        }
                        else
                        {
                            retVal.Set(j, false);
                        }
                    }

                    return retVal;
                }
                throw new System.InvalidOperationException("Can't get SelectedInputs for SingleSelection");
            }

            set
            {
                if (mode == Modes.MultipleSelection)
                {
                    for (int j = 0; j < cnt; j++)
                    {
                        CheckBox neoInput = grid.GetChildAt(j) as CheckBox;
                        // Each box takes the value the set holds for its index. In multiple mode
                        // the handler clears nothing, so any number of boxes may end up checked.
                        neoInput.Checked = value.Get(j);
                    }
                }
                else
                {
                    throw new System.InvalidOperationException("Can't set SelectedInputs for SingleSelection");
                }
            }
        }


    }
}
