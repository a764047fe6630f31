/*
 * Extends the output widget so that, when Item.Var1U is set, a click opens the wicket through the
 * connection, after a code check if the item needs one. In that case status updates only clear the
 * button's color filter. When Var1U is not set, clicks and status go to the output widget's
 * handling.
 */
using System;
using System.Text;
using Android.Content;
using Android.Graphics.Drawables;
using DraviNor.Model.Beans;
using DraviNor.Model;
using DraviNor.Droid.Views;

namespace DraviNor.Droid.Widgets
{
    public class WicketWidget : OutputWidget
    {
        public WicketWidget(Context context, MenuItem item) : base(context, item)
        {
        }
        
        public override string TypeName => Resources.GetString(Resource.String.display_type_wicket);

        /// <summary>
        /// Output tracing is on only when the item drives an output directly: Var1U is false and
        /// OutputNo is zero or more.
        /// </summary>
        public override bool TraceOutput => !Item.Var1U && Item.OutputNo > -1;

        public override (int, int, int)[] Icons => new[]
        {
            (Resource.Drawable.ic_macro_wicket,Resource.Drawable.ic_macro_wicket_active,Resource.Drawable.ic_macro_wicket_select),
        };

        protected override void OnClick()
        {
            if (Item.Var1U)
            {
                if (Item.CodeRequired)
                {
                    codeDialog = new CodeDialog(Context) { OnlyCurrentUser = true, OnSuccess = (codeNo, zone1, zone2, zone3, zone4, code) =>
                    {
                        // Code numbers 31 or lower open the wicket; any other result does nothing
                        // and shows no message.
                        if (codeNo <= 31)
                        {
                            OpenWicket();
                        }
                    }};
                    codeDialog.Show();
                }
                else
                {
                    OpenWicket();
                }
            }
            else
            {
                base.OnClick();
            }
        }

        /// <summary>
        /// Failures from OpenWicket are written to the error log and not rethrown, so the click
        /// handler never sees them.
        /// </summary>
        private void OpenWicket()
        {
            try
            {
                Con.OpenWicket();
            }
            catch (Exception ex)
            {
                Database.Instance.SaveLogItem(new LogItem()
                {
                    Place = "WicketWidget.OnClick",
                    Message = ex.Message,
                    Type = LogItem.TYPE_ERROR,
                    Time = DateTime.Now
                });
            }
        }

        public override void OnStatus(Site site, NeoModel model)
        {
            if (Item.Var1U)
            {
                Activity.RunOnUiThread(() =>
                {
                    // With Var1U set, the button's color filter is cleared and the button redrawn
                    // on the UI thread, instead of following an output's state.
                    button.Background.ClearColorFilter();
                    button.Invalidate();
                });
            }
            else
            {
                base.OnStatus(site, model);
            }
        }
    }
}
