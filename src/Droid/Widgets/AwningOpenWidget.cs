/*
 * Output widget for opening an awning, the counterpart of AwningCloseWidget: Icons holds the
 * open-awning drawables and IconsOff the closed-awning ones, and the choice between them is
 * inverted. SetIcon takes Item1 and SetClickIcon Item2 of the chosen tuple; IsInputOn at 1 picks
 * IconsOff, while -1 and any other value pick Icons.
 */
using System;
using Android.Content;
using Android.Views;
using DraviNor.Model;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public class AwningOpenWidget : OutputWidget
    {
        public override string TypeName => this.Resources.GetString(Resource.String.types_AwningOpen);

        public override (int, int, int)[] Icons => new(int, int, int)[] { (Resource.Drawable.widget_awning_open_off, Resource.Drawable.widget_awning_open_off_sel, Resource.Drawable.widget_awning_open_sel) };

        /// <summary>
        /// Closed-awning drawables, shown when IsInputOn is 1.
        /// </summary>
        public override (int, int, int)[] IconsOff => new(int, int, int)[] { (Resource.Drawable.widget_awning_close_on, Resource.Drawable.widget_awning_close_on_sel, Resource.Drawable.widget_awning_close_sel) };

        protected override void SetIcon()
        {
            // -1 always shows the open-awning Icons.
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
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
                    // Image index as in the close widget; both arrays hold one tuple, so index 0
                    // is the only entry present.
                    int iconNo = Convert.ToInt32(Item.Image);
                    // Unlike AwningCloseWidget, IsInputOn 1 selects IconsOff here, so an input at
                    // 1 shows the closed awning and any other value the open one; IconsOff has one
                    // tuple, so the length test is always false.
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

        protected override void SetClickIcon()
        {
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
                    int iconNo = Convert.ToInt32(Item.Image);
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
                    // The pressed image follows the same inverted rule, with Item2 of each tuple.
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

        public AwningOpenWidget(Context context, MenuItem item) : base(context, item) { }
}
}
