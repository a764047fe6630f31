/*
 * Defines a blind-down output widget that takes its button background from two icon tables, Icons
 * and IconsOff, each holding one tuple. In each tuple the first item is the normal drawable and
 * the second is the pressed drawable. SetIcon and SetClickIcon follow the same decision tree and
 * differ only in which tuple item they read. The table comes from IsInputOn and the row from
 * Item.Image.
 */
using System;
using Android.Content;
using Android.Widget;
using ImageButton = Android.Widget.ImageButton;

namespace DraviNor.Droid.Widgets
{
    public class BlindDownWidget : OutputWidget
    {
        public BlindDownWidget(Context context, Model.Beans.MenuItem item) : base(context, item)
        {
        }

        public override string TypeName => Resources.GetString(Resource.String.widget_blinddown);

        /// <summary>
        /// Each tuple is (normal, pressed, third). SetIcon reads Item1, SetClickIcon reads Item2,
        /// and this class never reads the third item.
        /// </summary>
        public override (int, int, int)[] Icons => new(int, int, int)[]
        {
            (Resource.Drawable.svg_widget_blinddown_phone,
                Resource.Drawable.svg_widget_blinddown_phone_clicked,
                2131231597)
        };

        /// <summary>
        /// Used in place of Icons only when IsInputOn is neither -1 nor 1 and this array is not
        /// empty.
        /// </summary>
        public override(int, int, int)[] IconsOff => new(int, int, int)[]
        {
            (Resource.Drawable.svg_widget_blinddown_phone_off,
                Resource.Drawable.svg_widget_blinddown_phone_off_clicked,
                2131231603)
        };

        protected override void SetIcon()
        {
            // A value of -1 skips the on/off split, so the Icons table is used whatever the input
            // state is.
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
                    // Item.Image holds a row index into the icon table, parsed as an integer; for
                    // example "0" selects the first and only row.
                    int imageIndex = Convert.ToInt32(Item.Image);
                    button.SetBackgroundResource(Icons[imageIndex].Item1);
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
                    int imageIndex = Convert.ToInt32(Item.Image);
                    // Falls back to Icons when the input is on or when no off-state icons exist.
                    // For example, IsInputOn 0 with a non-empty IconsOff shows IconsOff[i].Item1.
                    if (IsInputOn == 1 || IconsOff.Length == 0)
                    {
                        button.SetBackgroundResource(Icons[imageIndex].Item1);
                    }
                    else
                    {
                        button.SetBackgroundResource(IconsOff[imageIndex].Item1);
                    }
                }
                else
                {
                    // Same choice as the branch above, but uses row 0 because no image index is
                    // set.
                    if (IsInputOn == 1 || IconsOff.Length == 0)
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
        /// Pressed-state counterpart of SetIcon, with identical branching, that reads Item2 of the
        /// chosen tuple instead of Item1.
        /// </summary>
        protected override void SetClickIcon()
        {
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
                    int imageIndex = Convert.ToInt32(Item.Image);
                    button.SetBackgroundResource(Icons[imageIndex].Item2);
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
                    int imageIndex = Convert.ToInt32(Item.Image);
                    if (IsInputOn == 1 || IconsOff.Length == 0)
                    {
                        button.SetBackgroundResource(Icons[imageIndex].Item2);
                    }
                    else
                    {
                        button.SetBackgroundResource(IconsOff[imageIndex].Item2);
                    }
                }
                else
                {
                    if (IsInputOn == 1 || IconsOff.Length == 0)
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
    }
}
