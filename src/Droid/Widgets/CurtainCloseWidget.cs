/*
 * Output widget that closes a curtain. Icons holds the close drawables and IconsOff the open
 * drawables, and both icon setters choose between them from IsInputOn. An IsInputOn of -1 uses
 * Icons only. A value of 1, or an empty IconsOff, also uses Icons, and any other value shows
 * IconsOff. SetIcon takes the first drawable of the chosen tuple and SetClickIcon the second, so
 * the resting and pressed images always come from the same set.
 */
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public class CurtainCloseWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.CurtainCloseWidget);

        /// <summary>
        /// Each tuple holds the resting, pressed and disabled drawable. Item.Image, when set, is
        /// parsed as the index into this array, and with one entry only index 0 selects a tuple.
        /// </summary>
        public override (int, int, int)[] Icons =>
            new (int, int, int)[]
            {
                (Resource.Drawable.output_curtain_close_state_0, Resource.Drawable.output_curtain_close_click_state_0, Resource.Drawable.output_curtain_close_disabled),
            };

        public override (int, int, int)[] IconsOff =>
            new (int, int, int)[]
            {
                (Resource.Drawable.output_curtain_open_state_0, Resource.Drawable.output_curtain_open_click_state_0, Resource.Drawable.output_curtain_open_disabled),
            };

        protected override void SetIcon()
        {
            // With -1 the input state is ignored and the close icon is shown.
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
                    // Example: IsInputOn 0 shows the open drawable from IconsOff, and IsInputOn 1
                    // shows the close drawable from Icons.
                    if (IsInputOn == 1 || IconsOff.Length == 0)
                        button.SetBackgroundResource(Icons[selected].Item1);
                    else
                        button.SetBackgroundResource(IconsOff[selected].Item1);
                }
                else
                {
                    if (IsInputOn == 1 || IconsOff.Length == 0)
                        button.SetBackgroundResource(Icons[0].Item1);
                    else
                        button.SetBackgroundResource(IconsOff[0].Item1);
                }
            }
        }

        /// <summary>
        /// Makes the same choice as SetIcon but sets the pressed drawable (Item2), so the image
        /// shown on Down matches the one restored on release.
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
                        button.SetBackgroundResource(Icons[selected].Item2);
                    else
                        button.SetBackgroundResource(IconsOff[selected].Item2);
                }
                else
                {
                    if (IsInputOn == 1 || IconsOff.Length == 0)
                        button.SetBackgroundResource(Icons[0].Item2);
                    else
                        button.SetBackgroundResource(IconsOff[0].Item2);
                }
            }
        }

        public CurtainCloseWidget(Android.Content.Context context, MenuItem item) : base(context, item)
        {
        }
    }
}
