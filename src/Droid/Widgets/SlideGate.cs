/*
 * Defines two slide gate output widgets that use OutputWidget's click toggling. The close widget
 * picks its icon from the linked input's state rather than the output's. The open-close widget has
 * a single icon and relies on the inherited behaviour.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using System;
using DraviNor.Model;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    /// <summary>
    /// Its icon follows the linked input, in the opposite mapping to BlindUpWidget.
    /// </summary>
    public class SlideGateCloseWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_typename_slide_gate_close);
        public override (int, int, int)[] Icons => new (int, int, int)[]
            {
                (Resource.Drawable.slide_gate_close, Resource.Drawable.slide_gate_close_click, 2131230898) 
            };
        public override (int, int, int)[] IconsOff => new (int, int, int)[]
            {
                (2131230908, 2131230909, 2131230913)
            };

        /// <summary>
        /// With no valid input, Icons is used. An active input (1) selects Icons and an inactive
        /// one (0) selects IconsOff. Item.Image, when set, indexes into arrays that each hold one
        /// tuple here, so only 0 is in range. For example, input off with Image null draws
        /// IconsOff[0].Item1.
        /// </summary>
        protected override void SetIcon()
        {
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
                    var n = Convert.ToInt32(Item.Image);
                    button.SetBackgroundResource(Icons[n].Item1);
                }
                else
                    button.SetBackgroundResource(Icons[0].Item1);
            }
            else if (Item.Image != null)
            {
                var n = Convert.ToInt32(Item.Image);
                if (IsInputOn == 1 || IconsOff.Length == 0)
                    button.SetBackgroundResource(Icons[n].Item1);
                else
                    button.SetBackgroundResource(IconsOff[n].Item1);
            }
            else
            {
                if (IsInputOn == 1 || IconsOff.Length == 0)
                    button.SetBackgroundResource(Icons[0].Item1);
                else
                    button.SetBackgroundResource(IconsOff[0].Item1);
            }
        }

        /// <summary>
        /// Follows the same input-based choice as SetIcon but takes Item2 of the selected tuple.
        /// </summary>
        protected override void SetClickIcon()
        {
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
                    var n = Convert.ToInt32(Item.Image);
                    button.SetBackgroundResource(Icons[n].Item2);
                }
                else
                    button.SetBackgroundResource(Icons[0].Item2);
            }
            else if (Item.Image != null)
            {
                var n = Convert.ToInt32(Item.Image);
                if (IsInputOn == 1 || IconsOff.Length == 0)
                    button.SetBackgroundResource(Icons[n].Item2);
                else
                    button.SetBackgroundResource(IconsOff[n].Item2);
            }
            else
            {
                if (IsInputOn == 1 || IconsOff.Length == 0)
                    button.SetBackgroundResource(Icons[0].Item2);
                else
                    button.SetBackgroundResource(IconsOff[0].Item2);
            }
        }

        public SlideGateCloseWidget(Context context, MenuItem item) : base(context, item)
        {

        }
    }
    /// <summary>
    /// Has no IconsOff, so OutputWidget's SetIcon always draws the Icons tuple whatever the output
    /// state. Clicks toggle the output as in the base class.
    /// </summary>
    public class SlideGateOpenCloseWidget : OutputWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.widget_typename_slide_gate_open_close);
        public override (int, int, int)[] Icons => new (int, int, int)[]
            {
                (Resource.Drawable.slide_gate_open_close, Resource.Drawable.slide_gate_open_close_click, Resource.Drawable.transform_swap) 
            };
        public SlideGateOpenCloseWidget(Context context, MenuItem item) : base(context, item)
        {

        }
    }
}
