/*
 * Builds a vertical panel with a heading and a grid holding one checkbox per output of the current
 * site connection, and exposes the choice either as one index or as an OutputSet. The constructor
 * reads NeoActivity.Con once to pick the count, enable boxes by zone access and label each box.
 * Boxes without a configured name get a numbered label or one of two special labels, depending on
 * their position. In single mode a shared handler keeps at most one box checked, and the accessors
 * address boxes by grid position, throwing when used in the other mode.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using DraviNor.Model;

namespace DraviNor.Droid.Views
{
    public class SelectOutputsView : LinearLayout
    {
        /// <summary>
        /// Fixed at construction; decides whether SelectedOutput or SelectedOutputs may be used and
        /// whether checking a box clears the others.
        /// </summary>
        public enum Modes : byte
        {
            SingleSelection = 0x00,
            MultipleSelection = 0x01
        }

        private Context ctx;
        /// <summary>
        /// Number of checkboxes: 32, or 48 when the device reports Neo64. The label ranges below
        /// are chosen by comparing this value with 48.
        /// </summary>
        private int cnt = 32;
        /// <summary>
        /// Raised while the handler unchecks other boxes, so the events those changes raise do not
        /// run the clearing loop again.
        /// </summary>
        private bool programmatically;
        private Modes mode;
        private GridLayout grid;
        /// <summary>
        /// Copied into every OutputSet returned by SelectedOutputs.
        /// </summary>
        private int siteId;

        public SelectOutputsView(Context context, Modes mode) : base(context)
        {
            this.Orientation = Android.Widget.Orientation.Vertical;
            SiteConnection con = NeoActivity.Con;
            if (con!=null && con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
            {
                cnt = 48;
            }
            siteId = con.Site.Id;
            ctx = context as Android.App.Activity;
            this.mode = mode;
            TextView txtZone = new TextView(context)
            {
                Text = mode == Modes.SingleSelection ? context.GetString(Resource.String.txt_SelectOutput) : context.GetString(Resource.String.txt_SelectOutputs),
                TextSize = 18,
                LayoutParameters = new ViewGroup.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent)
            };

            // The heading is child 0 and the grid child 1, so grid children are indexed from 0
            // like the outputs.
            AddView(txtZone, positionInParent: 0);

            grid = new GridLayout(context)
            {
                RowCount = 2,
                ColumnCount = 2,
                LayoutParameters = new ViewGroup.LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent),
            };
            grid.SetPadding(0, 20, 0, 0);
            // Display width less 40 dp; each checkbox gets half of it, so two fit per row.
            int width = Util.DisplayWidth(context as Android.App.Activity)-Util.DpiToPixels(context as Android.App.Activity,40);
            for (int i = 0; i < cnt; i++)
            {
                // A box is enabled when a configuration exists and, for at least one of zones 1 to
                // 4, the user has access to that zone and the output belongs to it. Unlike the
                // label, this does not check how many names the configuration holds. Without a
                // configuration every box is disabled.
                CheckBox chbItem = new CheckBox(context)
                {
                    LayoutParameters = new ViewGroup.LayoutParams(width / 2, LayoutParams.WrapContent),
                    Enabled = con!=null && con.LastConfig!=null ? !((!con.Access.IsZone1 || !con.LastConfig.Zone1Outputs[i]) && (!con.Access.IsZone2 || !con.LastConfig.Zone2Outputs[i]) && (!con.Access.IsZone3 || !con.LastConfig.Zone3Outputs[i]) && (!con.Access.IsZone4 || !con.LastConfig.Zone4Outputs[i])): false
                };

                // A configured name is used only when the names list exists, reaches index i and
                // the entry is neither null nor empty. Otherwise a fallback label is built from
                // the position.
                if (con!=null && con.LastConfig!=null && con.LastConfig.outputs!=null && con.LastConfig.outputs.Count > i && !string.IsNullOrEmpty(con.LastConfig.outputs[i]))
                {
                    chbItem.Text = con.LastConfig.outputs[i];
                } else
                {
                    // With 48 boxes, indices 40–43 get the Ter label numbered 1–4, and indices
                    // 44–47 get the Pr label numbered 1–4. For example, i = 41 gives Ter 2.
                    if (cnt==48)
                    {
                        if (i >= 40 && i <= 43)
                        {
                            chbItem.Text = string.Format(context.GetString(Resource.String.txt_SelectTer), i - 39);
                        }
                        else if (i >= 44 && i <= 47)
                        {
                            chbItem.Text = string.Format(context.GetString(Resource.String.txt_SelectPr), i - 43);
                        }
                        else
                        {
                            chbItem.Text = string.Format(context.GetString(Resource.String.txt_OutputNr), i + 1);
                        }
                    } else
                    {
                        // With 32 boxes the same two groups of four sit at indices 24–27 and
                        // 28–31. For example, i = 30 gives Pr 3. Every other index gets the output
                        // number i + 1.
                        if (i >= 24 && i <= 27)
                        {
                            chbItem.Text = string.Format(context.GetString(Resource.String.txt_SelectTer), i - 23);
                        }
                        else if (i >= 28 && i <= 31)
                        {
                            chbItem.Text = string.Format(context.GetString(Resource.String.txt_SelectPr), i - 27);
                        }
                        else
                        {
                            chbItem.Text = string.Format(context.GetString(Resource.String.txt_OutputNr), i + 1);
                        }
                    }
                }
                // Runs on both check and uncheck. In single mode any user change clears every
                // other box, leaving at most one checked.
                chbItem.CheckedChange += (object sender, CompoundButton.CheckedChangeEventArgs args) =>
                {
                    if (mode == Modes.SingleSelection)
                    {
                        if (!programmatically)
                        {
                            for (int j = 0; j < cnt; j++)
                            {
                                CheckBox neoOutput = grid.GetChildAt(j) as CheckBox;
                                if (!neoOutput.Equals(sender))
                                {
                                    programmatically = true;
                                    neoOutput.Checked = false;
                                    programmatically = false;
                                }
                            }
                        }
                    }
                };
                // Grid position equals output index i; every accessor relies on this through
                // GetChildAt(j).
                grid.AddView(chbItem, positionInParent: i);
            }
            AddView(grid, positionInParent: 1);
        }

        public int SelectedOutput
        {
            get
            {
                // Returns the zero-based index of the first checked box, or -1 when none is
                // checked.
                if (mode == Modes.SingleSelection)
                {
                    for (int j = 0; j < cnt; j++)
                    {
                        CheckBox neoOutput = grid.GetChildAt(j) as CheckBox;
                        if (neoOutput.Checked)
                        {
                            return j;
                        }
                    }
                    return -1;
                }
                throw new System.InvalidOperationException("Can't get SelectedOutput for MulitpleSelection");
            }

            set
            {
                if (mode == Modes.SingleSelection)
                {
                    for (int j = 0; j < cnt; j++)
                    {
                        CheckBox neoOutput = grid.GetChildAt(j) as CheckBox;
                        // Only the matching box is checked here. Because the flag is down, its
                        // CheckedChange handler unchecks all the others.
                        if (j == value)
                        {
                            neoOutput.Checked = true;
                        }
                    }
                }
                else
                {
                    throw new System.InvalidOperationException("Can't set SelectedOutput for MulitpleSelection");
                }
            }
        }

        public DraviNor.Model.Beans.OutputSet SelectedOutputs
        {
            get
            {
                if (mode == Modes.MultipleSelection)
                {
                    DraviNor.Model.Beans.OutputSet retVal = new DraviNor.Model.Beans.OutputSet();
                    retVal.Site = siteId;
                    // Writes every index below cnt, true or false, so the set describes the full
                    // grid.
                    for (int j = 0; j < cnt; j++)
                    {
                        CheckBox neoOutput = grid.GetChildAt(j) as CheckBox;
                        if (neoOutput.Checked)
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
                throw new System.InvalidOperationException("Can't get SelectedOutputs for SingleSelection");
            }

            set
            {
                if (mode == Modes.MultipleSelection)
                {
                    for (int j = 0; j < cnt; j++)
                    {
                        CheckBox neoOutput = grid.GetChildAt(j) as CheckBox;
                        // Each box copies the set's value for its index. No boxes are cleared in
                        // multiple mode, so several may stay checked.
                        neoOutput.Checked = value.Get(j);
                    }
                }
                else
                {
                    throw new System.InvalidOperationException("Can't set SelectedOutputs for SingleSelection");
                }
            }
        }
    }
}
