/*
 * An output widget that draws from one of two icon sets: IconsOff when IsInputOn is 1, and Icons
 * when it is -1 or any other value. SetIcon uses Item1 of the chosen tuple and SetClickIcon uses
 * Item2. Both index the set by the number parsed from Item.Image, or entry 0 when Image is null.
 */
using Android.Content;
using Android.Widget;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{

    public class SlideGateOpenWidget : OutputWidget
    {

        public override string TypeName => Resources.GetString(2131821489);

        public override (int, int, int)[] Icons => new (int, int, int)[]
        {
            (2131230908,2131230909,2131230913),//default
        };

        public override (int, int, int)[] IconsOff => new (int, int, int)[]
        {
            (2131230896,2131230897,2131230898),//default
        };

        protected override void SetIcon()
        {
            // With IsInputOn at -1 the off set is never consulted.
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
                    // Convert.ToInt32 parses the stored string, so a non-numeric Image throws;
                    // each set has one entry, so only "0" indexes a tuple.
                    int iconNo = System.Convert.ToInt32(Item.Image);
                    button.SetBackgroundResource(Icons[iconNo].Item1);
                }
                else
                    button.SetBackgroundResource(Icons[0].Item1);
            }
            else
            {
                if (Item.Image != null)
                {
                    int iconNo = System.Convert.ToInt32(Item.Image);
                    if (IsInputOn == 1 || IconsOff.Length == 0)
                        button.SetBackgroundResource(IconsOff[iconNo].Item1);
                    else
                        button.SetBackgroundResource(Icons[iconNo].Item1);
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
        /// Mirrors SetIcon's selection exactly, but sets the pressed-state drawable from Item2.
        /// </summary>
        protected override void SetClickIcon()
        {
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
                    int iconNo = System.Convert.ToInt32(Item.Image);
                    button.SetBackgroundResource(Icons[iconNo].Item2);
                }
                else
                    button.SetBackgroundResource(Icons[0].Item2);
            }
            else
            {
                if (Item.Image != null)
                {
                    int iconNo = System.Convert.ToInt32(Item.Image);
                    if (IsInputOn == 1 || IconsOff.Length == 0)
                        button.SetBackgroundResource(IconsOff[iconNo].Item2);
                    else
                        button.SetBackgroundResource(Icons[iconNo].Item2);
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

        public SlideGateOpenWidget(Context context, MenuItem item) : base(context, item)
        {

        }

    }

}
