/*
 * Output widget that opens a barrier. Icons holds the open drawables and IconsOff the close
 * drawables. Its choice is the reverse of the close widget's: when IsInputOn is 1 the tuple comes
 * from IconsOff, and otherwise from Icons. An IsInputOn of -1 uses Icons only. SetIcon takes the
 * first drawable of the chosen tuple and SetClickIcon the second, so press and release images stay
 * in the same set.
 */
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public class BarrierOpenWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.BarrierOpenWidget);

        /// <summary>
        /// Each tuple holds the resting, pressed and disabled drawable. Item.Image, when set, is
        /// parsed as the index into this array, and with one entry only index 0 selects a tuple.
        /// </summary>
        public override (int, int, int)[] Icons =>
            new (int, int, int)[]
            {
                (Resource.Drawable.output_barrier_open_state_0, Resource.Drawable.output_barrier_open_click_state_0, Resource.Drawable.output_barrier_open_disabled),
            };

        public override (int, int, int)[] IconsOff =>
            new (int, int, int)[]
            {
                (Resource.Drawable.output_barrier_close_state_0, Resource.Drawable.output_barrier_close_click_state_0, Resource.Drawable.output_barrier_close_disabled),
            };

        protected override void SetIcon()
        {
            // With -1 the input state is ignored and the open icon is shown.
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
                    int selected = System.Convert.ToInt32(Item.Image);
                    button.SetBackgroundResource(Icons[selected].Item1);
                }
                else
                    button.SetBackgroundResource(Icons[0].Item1);
            }
            else
            {
                if (Item.Image != null)
                {
                    int selected = System.Convert.ToInt32(Item.Image);
                    // Example: IsInputOn 1 shows the close drawable from IconsOff, and IsInputOn 0
                    // shows the open drawable from Icons.
                    if (IsInputOn == 1 || IconsOff.Length == 0)
                        button.SetBackgroundResource(IconsOff[selected].Item1);
                    else
                        button.SetBackgroundResource(Icons[selected].Item1);
                }
                else
                {
                    if (IsInputOn == 1 || IconsOff.Length == 0)
                        button.SetBackgroundResource(IconsOff[0].Item1);
                    else
                        button.SetBackgroundResource(Icons[0].Item1);
                }
            }
        }

        /// <summary>
        /// Makes the same choice as SetIcon but sets the pressed drawable (Item2), keeping the
        /// pressed image in the same set as the resting one.
        /// </summary>
        protected override void SetClickIcon()
        {
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
                    int selected = System.Convert.ToInt32(Item.Image);
                    button.SetBackgroundResource(Icons[selected].Item2);
                }
                else
                    button.SetBackgroundResource(Icons[0].Item2);
            }
            else
            {
                if (Item.Image != null)
                {
                    int selected = System.Convert.ToInt32(Item.Image);
                    if (IsInputOn == 1 || IconsOff.Length == 0)
                        button.SetBackgroundResource(IconsOff[selected].Item2);
                    else
                        button.SetBackgroundResource(Icons[selected].Item2);
                }
                else
                {
                    if (IsInputOn == 1 || IconsOff.Length == 0)
                        button.SetBackgroundResource(IconsOff[0].Item2);
                    else
                        button.SetBackgroundResource(Icons[0].Item2);
                }
            }
        }

        public BarrierOpenWidget(Android.Content.Context context, MenuItem item) : base(context, item)
        {
        }
    }
}
