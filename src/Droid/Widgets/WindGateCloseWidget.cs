/*
 * Defines the wind gate close tile as an OutputWidget with one on triple and one off triple of
 * drawables, and picks the button background from them. SetIcon and SetClickIcon follow the same
 * rule, using Item1 for the normal image and Item2 for the pressed one. With IsInputOn at -1 or 1
 * the on triple is used, and at any other value the off triple is used. Item.Image, when set, is
 * converted to the index into the arrays.
 */
using Android.Content;
using System;

namespace DraviNor.Droid.Widgets
{
    public class WindGateCloseWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.WIND_GATE_CLOSE);

        /// <summary>
        /// A single triple at index 0 holding normal, pressed and a third drawable; this class
        /// reads only the first two.
        /// </summary>
        public override (int, int, int)[] Icons
        {
            get
            {
                return new (int, int, int)[] { (Resource.Drawable.W16_O_2_1, Resource.Drawable.W16_O_2_2, Resource.Drawable.W16_O_2_3) };
            }
        }

        public override (int, int, int)[] IconsOff
        {
            get
            {
                return new (int, int, int)[] { (Resource.Drawable.W16_O_2_1_OFF, Resource.Drawable.W16_O_2_2_OFF, Resource.Drawable.W16_O_2_3_OFF) };
            }
        }

        /// <summary>
        /// Example: with Item.Image null, IsInputOn 0 gives IconsOff[0].Item1, which is
        /// W16_O_2_1_OFF, and IsInputOn 1 gives W16_O_2_1. An empty IconsOff would fall back to the
        /// on icons.
        /// </summary>
        protected override void SetIcon()
        {
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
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
                    if (IsInputOn == 1 || IconsOff.Length == 0)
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
        /// Same selection as SetIcon but with the pressed drawable, Item2, so pressing changes only
        /// the image variant, not the on/off choice.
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
                    if (IsInputOn == 1 || IconsOff.Length == 0)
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

        public WindGateCloseWidget(Context context, Model.Beans.MenuItem item) : base(context, item)
        {
        }
    }
}
