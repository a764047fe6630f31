/*
 * Chooses the garage-close button's background from the on_light and off_light garage drawables
 * according to IsInputOn. SetIcon reads Item1 and SetClickIcon reads Item2 of a tuple picked by
 * identical branches. The rule is the reverse of the curtain and garage-open widgets: a state of 1
 * selects Icons, -1 also selects Icons, and any other state selects IconsOff.
 */
using Android.Content;
using Android.Graphics;
using DraviNor.Model.Beans;
using System;

namespace DraviNor.Droid.Widgets
{
    public class GarageGateCloseWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.lbl_widget_garage_gate_close);

        /// <summary>
        /// Icons holds the on_light drawables and IconsOff the off_light ones; both tuples share
        /// one transition drawable, which this class never reads.
        /// </summary>
        public override (int, int, int)[] Icons => new[] {
            (Resource.Drawable.ui_button_garage_gate_on_light, Resource.Drawable.ui_button_garage_gate_on_light_tap, Resource.Drawable.ui_button_garage_gate_transition_light)
        };

        public override (int, int, int)[] IconsOff => new[] {
            (Resource.Drawable.ui_button_garage_gate_off_light,
                Resource.Drawable.ui_button_garage_gate_off_light_tap,
                Resource.Drawable.ui_button_garage_gate_transition_light)
        };

        protected override void SetIcon()
        {
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
                    // Item.Image indexes the one-entry tables, so only a value that converts to 0
                    // stays in range.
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
                    // Traced: state 1 gives Icons, the on_light image, and state 0 gives IconsOff,
                    // the off_light image. An empty IconsOff also leads to Icons, so this branch
                    // never indexes an empty table.
                    if ((IsInputOn == 1) || (IconsOff.Length == 0))
                    {
                        button.SetBackgroundResource(Icons[index].Item1);
                    }
                    else
                    {
                        button.SetBackgroundResource(IconsOff[index].Item1);
                    }
                }
                else
                {
                    if ((IsInputOn == 1) || (IconsOff.Length == 0))
                    {
                        button.SetBackgroundResource(Icons[0].Item1);
                    }
                    else
                    {
                        button.SetBackgroundResource(IconsOff[0].Item1);
                    }
                }
            }
        }

        /// <summary>
        /// Makes the same decisions as SetIcon but takes Item2; keep both methods in step when
        /// changing the state rule.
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
                        button.SetBackgroundResource(Icons[index].Item2);
                    }
                    else
                    {
                        button.SetBackgroundResource(IconsOff[index].Item2);
                    }
                }
                else
                {
                    if ((IsInputOn == 1) || (IconsOff.Length == 0))
                    {
                        button.SetBackgroundResource(Icons[0].Item2);
                    }
                    else
                    {
                        button.SetBackgroundResource(IconsOff[0].Item2);
                    }
                }
            }
        }

        public GarageGateCloseWidget(Context context, MenuItem item)
            : base(context, item)
        {
        }
    }
}
