/*
 * Button that offers an input-unlock action by its type name and unlock icon. Its click handler
 * overrides the base behaviour with an empty body, so a tap on this widget starts nothing.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.Widget;
using DraviNor.Droid.Views;
using DraviNor.Model;
using DraviNor.Model.Beans;
using SiteConnection = DraviNor.Model.SiteConnection;
using static DraviNor.Model.SiteConnection;
using System.Text;

namespace DraviNor.Droid.Widgets
{
    public class UnlockInputsWidget : ButtonWidget
    {
        
        public override string TypeName => Resources.GetString(Resource.String.WidgetTypeUnlockInputs);

        /// <summary>
        /// A single triple of drawable ids: the blue, white and yellow variants of the unlock icon.
        /// </summary>
        public override (int, int, int)[] Icons => new (int, int, int)[]
        {
            (Resource.Drawable.in_unlock_blue,  Resource.Drawable.in_unlock_white,  Resource.Drawable.in_unlock_yellow),
        };


        public UnlockInputsWidget(Context context, MenuItem item) : base(context, item)
        {
            
        }

        protected override void OnClick()
        {

        }
    }
}
