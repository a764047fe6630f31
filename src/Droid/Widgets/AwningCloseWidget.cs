/*
 * Output widget for closing an awning, whose button image follows IsInputOn. SetIcon takes Item1
 * and SetClickIcon Item2 of the chosen tuple: at -1 and at 1 the closed-awning set in Icons is
 * used, at any other value the open-awning set in IconsOff.
 */
using System;
using Android.Content;
using Android.Views;
using DraviNor.Model;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public class AwningCloseWidget : OutputWidget
    {
        public override string TypeName => this.Resources.GetString(Resource.String.types_AwningClose);

        public override (int, int, int)[] Icons => new(int, int, int)[] { (Resource.Drawable.widget_awning_close_on, Resource.Drawable.widget_awning_close_on_sel, Resource.Drawable.widget_awning_close_sel) };

        /// <summary>
        /// Open-awning drawables, used when IsInputOn is neither 1 nor -1.
        /// </summary>
        public override (int, int, int)[] IconsOff => new(int, int, int)[] { (Resource.Drawable.widget_awning_open_off, Resource.Drawable.widget_awning_open_off_sel, Resource.Drawable.widget_awning_open_sel) };

        protected override void SetIcon()
        {
            // -1 ignores IconsOff and always uses the Icons set.
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
                    // Item.Image selects the tuple by index; both arrays hold a single tuple at
                    // index 0, and a null image falls back to 0.
                    int iconNo = Convert.ToInt32(Item.Image);
                    button.SetBackgroundResource(Icons[iconNo].Item1);
                }
                else
                    button.SetBackgroundResource(Icons[0].Item1);
            }
            else
            {
                if (Item.Image != null)
                {
                    int iconNo = Convert.ToInt32(Item.Image);
                    // IsInputOn 1 keeps the Icons set; an empty IconsOff would also keep it, but
                    // here IconsOff has one tuple, so any other value switches to the open-awning
                    // images.
                    if (IsInputOn == 1 || IconsOff.Length == 0)
                        button.SetBackgroundResource(Icons[iconNo].Item1);
                    else
                        button.SetBackgroundResource(IconsOff[iconNo].Item1);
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

        protected override void SetClickIcon()
        {
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
                    int iconNo = Convert.ToInt32(Item.Image);
                    // Same selection as SetIcon, but with the Item2 drawable of each tuple.
                    button.SetBackgroundResource(Icons[iconNo].Item2);
                }
                else
                    button.SetBackgroundResource(Icons[0].Item2);
            }
            else
            {
                if (Item.Image != null)
                {
                    int iconNo = Convert.ToInt32(Item.Image);
                    if (IsInputOn == 1 || IconsOff.Length == 0)
                        button.SetBackgroundResource(Icons[iconNo].Item2);
                    else
                        button.SetBackgroundResource(IconsOff[iconNo].Item2);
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

        public AwningCloseWidget(Context context, MenuItem item) : base(context, item) { }
}
}
