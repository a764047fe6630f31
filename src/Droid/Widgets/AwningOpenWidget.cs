using System;
using Android.Content;
using Android.Views;
using DraviNor.Model;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    /// <summary>
    /// Awning-open output tile. It is the mirror of the close tile: with the input on, it draws the
    /// close images from IconsOff.
    /// </summary>
    public class AwningOpenWidget : OutputWidget
    {
        public override string TypeName => this.Resources.GetString(Resource.String.types_AwningOpen);

        public override (int iconOff, int iconOn, int click)[] Icons => new(int, int, int)[] { (Resource.Drawable.widget_awning_open_off, Resource.Drawable.widget_awning_open_off_sel, Resource.Drawable.widget_awning_open_sel) };

        public override (int iconOff, int iconOn, int click)[] IconsOff => new(int, int, int)[] { (Resource.Drawable.widget_awning_close_on, Resource.Drawable.widget_awning_close_on_sel, Resource.Drawable.widget_awning_close_sel) };

        protected override void SetIcon()
        {
            if (IsInputOn == -1)
            {
                if (Item.Image != null)
                {
                    int iconNo = Convert.ToInt32(Item.Image);
                    button.SetBackgroundResource(Icons[iconNo].iconOff);
                }
                else
                    button.SetBackgroundResource(Icons[0].iconOff);
            }
            else
            {
                if (Item.Image != null)
                {
                    int iconNo = Convert.ToInt32(Item.Image);
                    // The branches are the reverse of the close tile's: input on shows IconsOff,
                    // and input off shows Icons.
                    if (IsInputOn == 1 || IconsOff.Length == 0)
                        button.SetBackgroundResource(IconsOff[iconNo].iconOff);
                    else
                        button.SetBackgroundResource(Icons[iconNo].iconOff);
                }
                else
                {
                    if (IsInputOn == 1 || IconsOff.Length == 0)
                        button.SetBackgroundResource(IconsOff[0].iconOff);
                    else
                        button.SetBackgroundResource(Icons[0].iconOff);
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
                    button.SetBackgroundResource(Icons[iconNo].iconOn);
                }
                else
                    button.SetBackgroundResource(Icons[0].iconOn);
            }
            else
            {
                if (Item.Image != null)
                {
                    int iconNo = Convert.ToInt32(Item.Image);
                    // Pressed-state images, chosen by the same reversed rules as SetIcon.
                    if (IsInputOn == 1 || IconsOff.Length == 0)
                        button.SetBackgroundResource(IconsOff[iconNo].iconOn);
                    else
                        button.SetBackgroundResource(Icons[iconNo].iconOn);
                }
                else
                {
                    if (IsInputOn == 1 || IconsOff.Length == 0)
                        button.SetBackgroundResource(IconsOff[0].iconOn);
                    else
                        button.SetBackgroundResource(Icons[0].iconOn);
                }
            }
        }

        public AwningOpenWidget(Context context, MenuItem item) : base(context, item) { }
}
}
