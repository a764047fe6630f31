/*
 * Button that opens the outputs screen for its site and menu item. When the item requires a code,
 * a code dialog limited to the current user must succeed first. Any failure while starting the
 * screen is written to the log database instead of being thrown.
 */
using System;
using Android.Content;
using DraviNor.Droid.Views;
using DraviNor.Model.Beans;

namespace DraviNor.Droid.Widgets
{
    public class OutputsWidget : ButtonWidget
    {
        public override string TypeName => Resources.GetString(Resource.String.WidgetTypeOutputs);

        public override (int, int, int)[] Icons => new (int, int, int)[] { (Resource.Drawable.img_outputs_blue, Resource.Drawable.img_outputs_white, Resource.Drawable.img_outputs_yellow) };

        public OutputsWidget(Context context, MenuItem item) : base(context, item)
        {
        }

        protected override void OnClick()
        {
            if(Ctx is IWidgetMenu)
            {
                // With a code required, the screen opens only from the dialog's success callback;
                // both branches of the code-number test then behave the same.
                if (Item.CodeRequired)
                {
                    codeDialog = new CodeDialog(this.Context);
                    codeDialog.OnlyCurrentUser = true;
                    codeDialog.OnSuccess = new Action<byte, bool, bool, bool, bool, string>((codeNo, zone1, zone2, zone3, zone4, code) =>
                    {
                        if (codeNo <= 31)
                        {
                            ProcessClick();
                        }
                        else
                        {
                            ProcessClick();
                        }
                    });
                    codeDialog.Show();
                }
                else
                {
                    ProcessClick();
                }
            }

        }

        /// <summary>
        /// Passes the site id and menu item id as intent extras so the outputs screen can find
        /// which item it belongs to.
        /// </summary>
        private void ProcessClick()
        {
            try
            {
                var intent = new Intent(this.Context, typeof(OutputsActivity));
                intent.PutExtra("siteId", Item.Site);
                intent.PutExtra("menuItemId", Item.Id);
                Ctx.StartActivity(intent);
            }
            catch (System.Exception exc)
            {
                // Errors are stored as an error log item tagged with this method's name, and the
                // tap then simply has no effect.
                DraviNor.Model.Database.Instance.SaveLogItem(new LogItem()
                {
                    Place = "OutputsWidget.ProcessClick",
                    Message = exc.Message,
                    Type = LogItem.TYPE_ERROR,
                    Time = DateTime.Now
                });
            }
        }
    }
}
