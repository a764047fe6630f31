/*
 * Picks the curtain-open button's background from two one-tuple drawable tables, Icons and
 * IconsOff, according to IsInputOn. SetIcon takes Item1 and SetClickIcon takes Item2 of a tuple
 * chosen by identical branches, so the touched image always belongs to the same set as the resting
 * one. A state of 1 selects IconsOff, -1 always selects Icons, and any other value selects Icons
 * while IconsOff has entries.
 */
using Android.Content;
using Android.Graphics;
using DraviNor.Model.Beans;
using System;

namespace DraviNor.Droid.Widgets
{
    public class CurtainOpenWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.lbl_widget_curtain_open);

        /// <summary>
        /// Each read builds a new array; in every tuple the first drawable is used by SetIcon, the
        /// second by SetClickIcon, and the third is not read in this class.
        /// </summary>
        public override (int, int, int)[] Icons => new[] {
            (Resource.Drawable.ui_button_curtain_open_on, Resource.Drawable.ui_button_curtain_open_on_tap, Resource.Drawable.ui_button_curtain_open_transitition)
        };

        public override (int, int, int)[] IconsOff => new[] {
            (Resource.Drawable.ui_button_curtain_open_off, Resource.Drawable.ui_button_curtain_open_off_tap, Resource.Drawable.ui_button_curtain_open_transition)
        };

        protected override void SetIcon()
        {
            // -1 skips the on/off rule entirely and shows the Icons entry.
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
                    // Item.Image is used as an array index; both tables hold a single tuple, so
                    // only a value that converts to 0 stays in range, and any other throws
                    // IndexOutOfRangeException.
                    var index = Convert.ToInt32(Item.Image);
                    button.SetBackgroundResource(Icons[index].Item1);
                }
                else
                {
                    button.SetBackgroundResource(Icons[0].Item1);
                }
            }
            else
            {
                if (Item.Image != null)
                {
                    var index = Convert.ToInt32(Item.Image);
                    if ((IsInputOn == 1) || (IconsOff.Length == 0))
                    {
                        button.SetBackgroundResource(IconsOff[index].Item1);
                    }
                    else
                    {
                        button.SetBackgroundResource(Icons[index].Item1);
                    }
                }
                else
                {
                    if ((IsInputOn == 1) || (IconsOff.Length == 0))
                    {
                        button.SetBackgroundResource(IconsOff[0].Item1);
                    }
                    else
                    {
                        button.SetBackgroundResource(Icons[0].Item1);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors SetIcon branch for branch but reads Item2, so any change to the state rule has
        /// to be made in both methods.
        /// </summary>
        protected override void SetClickIcon()
        {
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
                    var index = Convert.ToInt32(Item.Image);
                    button.SetBackgroundResource(Icons[index].Item2);
                }
                else
                {
                    button.SetBackgroundResource(Icons[0].Item2);
                }
            }
            else
            {
                if (Item.Image != null)
                {
                    var index = Convert.ToInt32(Item.Image);
                    if ((IsInputOn == 1) || (IconsOff.Length == 0))
                    {
                        button.SetBackgroundResource(IconsOff[index].Item2);
                    }
                    else
                    {
                        button.SetBackgroundResource(Icons[index].Item2);
                    }
                }
                else
                {
                    if ((IsInputOn == 1) || (IconsOff.Length == 0))
                    {
                        button.SetBackgroundResource(IconsOff[0].Item2);
                    }
                    else
                    {
                        button.SetBackgroundResource(Icons[0].Item2);
                    }
                }
            }
        }

        public CurtainOpenWidget(Context context, MenuItem item)
            : base(context, item)
        {
        }
    }
}
