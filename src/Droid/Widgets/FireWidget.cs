/*
 * Turns a menu button into a trigger for the connection's Fire command, drawn with a single
 * drawable tuple.
 */
using System;
using Android.Content;
using Android.Views;
using DraviNor.Model;
using DraviNor.Model.Beans;
using static Android.Media.MediaPlayer;

namespace DraviNor.Droid.Widgets
{
    public class FireWidget : ButtonWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.lbl_widget_fire_alarm);

        public override(int, int, int)[] Icons => new[]{
            (Resource.Drawable.ui_button_fire_on, Resource.Drawable.ui_button_fire_on_tap, Resource.Drawable.ui_button_fire_alarm_transitition)
        };

        public FireWidget(Context context, MenuItem item)
            : base(context, item)
        {
        }

        /// <summary>
        /// Acts only when the hosting context implements IWidgetMenu; in any other context a tap
        /// does nothing. An exception thrown by Con.Fire is passed to OnError instead of escaping
        /// the click handler.
        /// </summary>
        protected override void OnClick()
        {
            if (Ctx is IWidgetMenu menuUi)
            {
                try
                {
                    Con.Fire();
                       
                }
                catch (Exception ex)
                {
                    OnError(ex);
                }
            }
        }
    }
}
