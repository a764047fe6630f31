/*
 * Defines the wind gate open tile, which uses the close tile's drawables with the two arrays
 * swapped and the state test inverted. Icons holds the _OFF drawables and IconsOff holds the plain
 * ones, while both icon methods take IconsOff when IsInputOn is 1 and Icons otherwise. Because of
 * this double swap, input state 1 shows W16_O_2_1 and state 0 shows W16_O_2_1_OFF, just as on the
 * close tile. Only at IsInputOn -1, which skips the state test, does this tile show the _OFF
 * drawable where the close tile shows the plain one.
 */
using Android.Content;
using System;

namespace DraviNor.Droid.Widgets
{
    public class WindGateOpenWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.WIND_GATE_OPEN);

        public override (int, int, int)[] Icons
        {
            get
            {
                return new (int, int, int)[] { (Resource.Drawable.W16_O_2_1_OFF, Resource.Drawable.W16_O_2_2_OFF, Resource.Drawable.W16_O_2_3_OFF) };
            }
        }

        public override (int, int, int)[] IconsOff
        {
            get
            {
                return new (int, int, int)[] { (Resource.Drawable.W16_O_2_1, Resource.Drawable.W16_O_2_2, Resource.Drawable.W16_O_2_3) };
            }
        }

        /// <summary>
        /// IconsOff is not empty here, so the condition reduces to IsInputOn == 1. Example: an
        /// Image that converts to 0, with IsInputOn 1, selects IconsOff[0].Item1, which is
        /// W16_O_2_1.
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
                        button.SetBackgroundResource(IconsOff[index].Item1);
                    }
                    else
                    {
                        button.SetBackgroundResource(Icons[index].Item1);
                    }
                }
                else
                {
                    if (IsInputOn == 1 || IconsOff.Length == 0)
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
        /// Mirrors SetIcon but uses Item2 for the pressed image, so at IsInputOn -1 the pressed
        /// image is W16_O_2_2_OFF.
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
                        button.SetBackgroundResource(IconsOff[index].Item2);
                    }
                    else
                    {
                        button.SetBackgroundResource(Icons[index].Item2);
                    }
                }
                else
                {
                    if (IsInputOn == 1 || IconsOff.Length == 0)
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

        public WindGateOpenWidget(Context context, Model.Beans.MenuItem item) : base(context, item)
        {
        }
    }
}
