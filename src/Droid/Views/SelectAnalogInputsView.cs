/*
 * Shows a prompt and two check boxes, one per analog input of the current connection's site, and
 * reads or sets the choice in one of two modes fixed at construction. In single selection, a user
 * change to either box clears the other, and the choice is an index: 0, 1, or -1 when nothing is
 * checked. In multiple selection the boxes are independent, and the choice is an AnalogInputSet
 * for the site. Each property throws InvalidOperationException when used in the other mode. Boxes
 * are read back by their position in the grid, so child 0 is the first input and child 1 the
 * second.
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
    public class SelectAnalogInputsView : LinearLayout
    {
        public enum Modes : byte
        {
            SingleSelection, MultipleSelection
        }

        Context ctx;
        /// <summary>
        /// Set while the view itself unchecks boxes, so the CheckedChange events this raises do not
        /// start another round of unchecking.
        /// </summary>
        bool programmatically = false;
        Modes mode;
        GridLayout grid;
        int siteId;

        public SelectAnalogInputsView(Context context, Modes mode) : base(context)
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
                Text = (mode == Modes.SingleSelection) ? context.GetString(Resource.String.SelectAnalogInputDialogMessage) : context.GetString(Resource.String.SelectAnalogInputsDialogMessage),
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

            // Each box is half of the display width less 40 dp, so two boxes fit side by side.
            int width = Util.DisplayWidth(context as Activity) - Util.DpiToPixels(context as Activity, 40);
            for (int i = 0; i < 2; i++)
            {
                // Input i is looked up with code 6 for the first box and 7 for the second. Its
                // stored name becomes the label; otherwise the AnalogInput text is formatted with
                // i + 1.
                DraviNor.Model.Input input = DraviNor.Model.Database.Instance.GetSiteInput(siteId, (i == 0) ? (byte)6 : (byte)7);
                CheckBox box = new CheckBox(context)
                {
                    Text = (input != null && input.Name != null) ? input.Name : string.Format(context.GetString(Resource.String.AnalogInput), (i + 1)),
                    LayoutParameters = new ViewGroup.LayoutParams(width / 2, ViewGroup.LayoutParams.WrapContent)
                };
                box.CheckedChange += (sender, args) =>
                {
                    // In single mode, any change the user makes clears every other box, whether it
                    // checks or unchecks the sender, so at most one box stays checked.
                    if (mode == Modes.SingleSelection && !programmatically) {
                        for (int j = 0; j < 2; j++)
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

        public int SelectedAnalogInput
        {
            get
            {
                // Returns the position of the first checked box, or -1 when none is.
                if (mode == Modes.SingleSelection) {
                    for (int i = 0; i < 2; i++)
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
                    throw new InvalidOperationException("Can't get SelectedAnalogInput for MulitpleSelection");
                }
            }
            set {
                // Only the matching box is checked here, and its CheckedChange handler then clears
                // the other. A value outside 0 and 1 leaves the boxes as they are.
                if (mode == Modes.SingleSelection)
                {
                    for (int i = 0; i < 2; i++)
                    {
                        CheckBox box = grid.GetChildAt(i) as CheckBox;
                        if (i == value)
                        {
                            box.Checked = true;
                        }
                    }
                } else
                {
                    throw new InvalidOperationException("Can't set SelectedAnalogInput for MulitpleSelection");
                }
            }
        }

        public AnalogInputSet SelectedAnalogInputs
        {
            get
            {
                if (mode == Modes.MultipleSelection)
                {
                    // Both flags are written on every call from the checked state of the box at
                    // the same position, so unchecked boxes yield false rather than being left
                    // unset.
                    AnalogInputSet set = new AnalogInputSet();
                    set.Site = siteId;
                    for (int i = 0; i < 2; i++)
                    {
                        if ((grid.GetChildAt(i) as CheckBox).Checked)
                        {
                            switch (i)
                            {
                                case 0:
                                    set.AnalogInput0 = true;
                                    break;
                                case 1:
                                    set.AnalogInput1 = true;
                                    break;
                            }
                        } else
                        {
                            switch (i)
                            {
                                case 0:
                                    set.AnalogInput0 = false;
                                    break;
                                case 1:
                                    set.AnalogInput1 = false;
                                    break;
                            }
                        }
                    }
                    return set;
                }
                else
                {
                    throw new InvalidOperationException("Can't get SelectedAnalogInputs for SingleSelection");
                }
            }
            set
            {
                if (mode == Modes.MultipleSelection)
                {
                    // Each box takes its flag from value; in multiple mode the handler ignores
                    // these changes, so no box affects another.
                    for (int i = 0; i < 2; i++)
                    {
                        CheckBox box = grid.GetChildAt(i) as CheckBox;
                        switch (i)
                        {
                            case 0:
                                box.Checked = value.AnalogInput0;
                                break;
                            case 1:
                                box.Checked = value.AnalogInput1;
                                break;
                        }
                    }
                }
                else
                {
                    throw new InvalidOperationException("Can't set SelectedAnalogInputs for SingleSelection");
                }
            }
        }
    }
}
