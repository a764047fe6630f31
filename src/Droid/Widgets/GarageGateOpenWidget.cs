/*
 * Chooses the garage-open button's background according to IsInputOn. It uses the same drawables
 * as the close widget with the tables swapped: Icons holds off_light and IconsOff holds on_light.
 * Its branches match the curtain widget, where a state of 1 picks IconsOff. Traced against the
 * close widget, state 1 shows on_light in both and state 0 shows off_light in both; only state -1
 * differs, giving off_light here and on_light there.
 */
using Android.Content;
using DraviNor.Model.Beans;
using System;

namespace DraviNor.Droid.Widgets
{
    public class GarageGateOpenWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.lbl_widget_garage_gate_open);

        public override (int, int, int)[] Icons => new[] {
            (Resource.Drawable.ui_button_garage_gate_off_light, Resource.Drawable.ui_button_garage_gate_off_light_tap, Resource.Drawable.ui_button_garage_gate_transition_light)
        };

        public override (int, int, int)[] IconsOff => new[] {
            (Resource.Drawable.ui_button_garage_gate_on_light,
                Resource.Drawable.ui_button_garage_gate_on_light_tap,
                Resource.Drawable.ui_button_garage_gate_transition_light)
        };

        protected override void SetIcon()
        {
            // -1 bypasses the state rule and always uses Icons, which here is the off_light image.
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
                    // Image must convert to 0, the only index that the one-tuple arrays have.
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
        /// Repeats SetIcon's branches with Item2 for the touched image; the two methods must change
        /// together.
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

        public GarageGateOpenWidget(Context context, MenuItem item)
            : base(context, item)
        {
        }
    }
}
