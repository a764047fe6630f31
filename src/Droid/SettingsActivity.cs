/*
 * Builds and runs a two-page grid of settings tiles, plus the dialogs those tiles open, on top of
 * the NeoActivity base. GenerateMenu clears the content grid and sizes it by orientation, using
 * the dimensions CalculDimensions stored; each tile is a MenuItem whose handler closures are
 * turned into a view by WidgetFactory. Tiles that talk to the device send a command through Con,
 * show a progress dialog and start a 15-second watchdog thread. Replies come back through the
 * activity's OnMessage or OnConfig overrides, which pass them to every widget in the grid. An int
 * counter on each MenuItem is shared by the reply handler and the watchdog, so that only one of
 * them closes a given wait. The static Instance is set in OnCreate and cleared in OnDestroy.
 */
using System;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using DraviNor.Droid.Views;
using DraviNor.Droid.Widgets;
using DraviNor.Model;
using DraviNor.Model.Beans;
using ZXing;
using ZXing.Common;
using ZXing.Mobile;
using Message = DraviNor.Model.Beans.Message;
using MenuItem = DraviNor.Model.Beans.MenuItem;

namespace DraviNor.Droid
{
    /// <summary>
    /// With ScreenOrientation.Behind, Android gives this activity the same orientation as the
    /// activity directly beneath it in the stack. The class keeps the measured screen and bar
    /// sizes, the current page number and the restart code dialog as instance state, and rebuilds
    /// the whole grid whenever the page changes or RefreshMenu is called.
    /// </summary>
    [Activity(Label = "@string/settings_activity_title", Theme = "@android:style/Theme.Material", ScreenOrientation = ScreenOrientation.Behind)]
    public class SettingsActivity : NeoActivity
    {
        /// <summary>
        /// Holds the live activity for other code. It is assigned in OnCreate and reset to null in
        /// OnDestroy, so callers must expect null once the activity has been destroyed.
        /// </summary>
        private static SettingsActivity instance;
        /// <summary>
        /// Usable display size in pixels. CalculDimensions writes these values, with the extra
        /// margin already taken off the height, and GenerateMenu divides them into the tile size.
        /// </summary>
        private int displayWidth;
        private int displayHeight;
        private int titleBarHeight;
        private int statusBarHeight;
        private int navigationBarHeight;
        /// <summary>
        /// Height reserved under the grid. It is subtracted from the usable height together with
        /// the title, status and navigation bar heights before that height is split across the
        /// rows.
        /// </summary>
        private int bottomHeight = 50;
        /// <summary>
        /// Kept as a field so that OnStop can dismiss this dialog and OnStatus can pass device
        /// status into it while it is showing.
        /// </summary>
        private CodeDialog codeDialog;

        /// <summary>
        /// Null whenever no SettingsActivity is alive, for example before the first OnCreate or
        /// after OnDestroy.
        /// </summary>
        public static SettingsActivity Instance => instance;

        /// <summary>
        /// Only 0 and 1 are used. GenerateMenu sets this value, and NextPage and PrevPage check it
        /// to stay inside that range.
        /// </summary>
        public int CurrentPageNo { get; set; }

        /// <summary>
        /// A left swipe moves one page forward. On the last page, NextPage does nothing.
        /// </summary>
        protected override void GestureLeft()
        {
            this.NextPage();
        }

        /// <summary>
        /// A right swipe moves one page back. On page 0, PrevPage does nothing.
        /// </summary>
        protected override void GestureRight()
        {
            this.PrevPage();
        }

        /// <summary>
        /// Moves forward only from page 0, so page 1 is the highest page reached. A call made on
        /// page 1 leaves the grid as it is.
        /// </summary>
        public void NextPage()
        {
            if (this.CurrentPageNo < 1)
            {
                this.GenerateMenu(this.CurrentPageNo + 1);
            }
        }

        /// <summary>
        /// Moves back only from page 1 to page 0. A call made on page 0 leaves the grid as it is.
        /// </summary>
        public void PrevPage()
        {
            if (this.CurrentPageNo > 0)
            {
                this.GenerateMenu(this.CurrentPageNo - 1);
            }
        }

        /// <summary>
        /// Measures again before rebuilding, so a change in orientation or in the extra-margin
        /// setting shows up in the tile sizes. The current page is kept.
        /// </summary>
        public void RefreshMenu()
        {
            this.CalculDimensions();
            this.GenerateMenu(this.CurrentPageNo);
        }

        /// <summary>
        /// Rebuilds the grid for the given page from scratch. It removes the old children, sets the
        /// column and row counts, computes one tile size and adds the new tiles in order. Any state
        /// a tile kept in its MenuItem, such as an open dialog or a wait counter, is lost because
        /// every call creates new items.
        /// </summary>
        public void GenerateMenu(int pageNo)
        {
            this.CurrentPageNo = pageNo;
            // The grid comes from the layout set in OnCreate. This is why SetContentView must run
            // before the first GenerateMenu call.
            var layout = this.FindViewById<GridLayout>(Resource.Id.content);
            if (layout != null)
            {
                layout.RemoveAllViews();
            }
            int n = 0;
            // Landscape gives 4 columns by 3 rows and portrait gives 3 by 4. Either way there are
            // 12 cells, and page 0 fills all of them in portrait.
            if (NeoApplication.Orientation == ScreenOrientation.Landscape || NeoApplication.Orientation == ScreenOrientation.ReverseLandscape)
            {
                layout.ColumnCount = 4;
                layout.RowCount = 3;
            }
            else
            {
                layout.ColumnCount = 3;
                layout.RowCount = 4;
            }

            // Worked example for portrait: a width of 1080 over 3 columns gives 360. A stored
            // height of 1870 (1920 minus the default margin of 50), minus a title bar of 56, a
            // status bar of 24, a navigation bar of 48 and bottomHeight of 50, leaves 1692, and
            // 1692 over 4 rows gives 423 per tile.
            int widgetWidth = displayWidth / layout.ColumnCount;
            int widgetHeight = (displayHeight - this.titleBarHeight - this.statusBarHeight - this.navigationBarHeight - this.bottomHeight) / layout.RowCount;

            MenuItem item = null;
            MenuItemWidget widget = null;

            // Page 0 holds the twelve settings tiles, placed from row 0 to row 3. Every other page
            // number gets the single tile in the else branch.
            if (pageNo == 0)
            {
                // This tile opens a dialog for the site's mobile operator and its two code
                // patterns. The choice is saved to the site through Database.
                item = new MenuItem
                {
                    WidgetWidth = widgetWidth,
                    WidgetHeight = widgetHeight,
                    RowCount = layout.RowCount,
                    ColumnCount = layout.ColumnCount,
                    Type = 99,
                    Image = Resource.Drawable.dimmerzl_.ToString(),
                    ClickImage = Resource.Drawable.dimmerzl0.ToString(),
                    Column = 0,
                    Row = 0,
                    PageNo = 0,
                    Name = this.GetString(Resource.String.dialog_item_light_scenes_01),
                    Place = 0,
                    OnClick = delegate
                    {
                        // A fresh dialog is built on each click. None of its views are reused
                        // between clicks.
                        Dialog dialog = new Dialog(this);
                        dialog.RequestWindowFeature(1);
                        dialog.SetContentView(Resource.Layout.activity_setting_prepgp_sec_3);

                        // When Con is null, the method returns before Show is called, so the
                        // dialog is built but never shown.
                        if (Con == null) return;

                        Site site = Con.Site;

                        EditText checkCode = dialog.FindViewById<EditText>(Resource.Id.checkCode);
                        EditText prepaidCode = dialog.FindViewById<EditText>(Resource.Id.prepaidCode);
                        Spinner operators = dialog.FindViewById<Spinner>(Resource.Id.@operator);

                        // Choosing an entry fills both fields. The fields start disabled and are
                        // enabled again only in the final else branch.
                        operators.ItemSelected += (object sender, AdapterView.ItemSelectedEventArgs e) =>
                        {        
                            Spinner spinner = (Spinner)sender;
                            checkCode.Enabled = false;
                            prepaidCode.Enabled = false;

                            string operatorName = (string)spinner.GetItemAtPosition(e.Position);
                            // Each entry compared by name below gets a fixed pair of code strings,
                            // with both fields locked. The match is an exact, case-sensitive
                            // comparison with the spinner's string.
                            if (operatorName == "Orange")
                            {
                                checkCode.Text = "*124*#";
                                prepaidCode.Text = "*125*X#";
                            }
                            else if (operatorName == "PlusGSM")
                            {
                                checkCode.Text = "*100#";
                                prepaidCode.Text = "*123*X#";
                            }
                            else if (operatorName == "T-Mobile")
                            {
                                checkCode.Text = "*101#";
                                prepaidCode.Text = "*111*X#";
                            }
                            else if (operatorName == "Play")
                            {
                                checkCode.Text = "*101#";
                                prepaidCode.Text = "*100*X#";
                            }
                            else if (operatorName == "wRodzinie")
                            {
                                checkCode.Text = "*111#";
                                prepaidCode.Text = "*111*X#";
                            }
                            else if (operatorName == "NJU")
                            {
                                checkCode.Text = "*127*1#";
                                prepaidCode.Text = "*128*X#";
                            }
                            else if (operatorName == "Heyah")
                            {
                                checkCode.Text = "*108#";
                                prepaidCode.Text = "*109*X#";
                            }
                            else if (operatorName == "Sami Swoi")
                            {
                                checkCode.Text = "*100#";
                                prepaidCode.Text = "*123*X#";
                            }
                            else
                            {
                                // Any entry not matched above brings back the site's own stored
                                // patterns and unlocks both fields so the user can edit them.
                                checkCode.Text = site.CheckPattern;
                                checkCode.Enabled = true;
                                prepaidCode.Text = site.PrepaidPattern;
                                prepaidCode.Enabled = true;
                            }
                        };
                        ArrayAdapter operatorAdapter = ArrayAdapter.CreateFromResource(this, Resource.Array.operators, Android.Resource.Layout.SimpleSpinnerItem);
                        operatorAdapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
                        operators.Adapter = operatorAdapter;
                        // The stored operator index is restored only when it is above 0. Otherwise
                        // position 0 is selected and the fields are filled straight from the
                        // site's stored patterns.
                        if (site.MobileOperator > 0)
                        {
                            operators.SetSelection(site.MobileOperator);
                        }
                        else
                        {
                            operators.SetSelection(0);
                            checkCode.Text = site.CheckPattern;
                            prepaidCode.Text = site.PrepaidPattern;
                        }

                        Button saveArea = dialog.FindViewById<Button>(Resource.Id.prepgp_button_set);
                        saveArea.Click += delegate
                        {
                            // The prepaid pattern must hold exactly one X, checked without regard
                            // to case. For example, "*125*X#" passes, a pattern with no X gets
                            // this alert, and one with two gets the next alert.
                            if (!prepaidCode.Text.ToUpper().Contains("X"))
                            {
                                new AlertDialog.Builder(this)
                                        .SetPositiveButton(GetString(Resource.String.btn_ok), (s, a) =>
                                        {
                                        })
                                        .SetMessage(GetString(Resource.String.dialog_info_prepgp_1_01))
                                        .SetTitle(GetString(Resource.String.dialog_title_settings_06))
                                        .Show();
                            }
                            else if (prepaidCode.Text.ToUpper().Count(f => f == 'X') > 1)
                            {
                                // More than one X is rejected with its own message. The site stays
                                // unchanged and the dialog stays open.
                                new AlertDialog.Builder(this)
                                        .SetPositiveButton(GetString(Resource.String.btn_ok), (s, a) =>
                                        {
                                        })
                                        .SetMessage(GetString(Resource.String.dialog_info_prepgp_3_01))
                                        .SetTitle(GetString(Resource.String.dialog_title_settings_06))
                                        .Show();
                            }
                            else
                            {
                                // The spinner position is stored as a byte. This is the same index
                                // the dialog restores with SetSelection the next time it opens.
                                site.MobileOperator = (byte)operators.SelectedItemPosition;
                                site.CheckPattern = checkCode.Text;
                                site.PrepaidPattern = prepaidCode.Text;
                                Database.Instance.SaveSite(site);
                                if (dialog != null && dialog.IsShowing)
                                {
                                    dialog.Dismiss();
                                }
                            }
                        };
                        dialog.Show();
                    }
                };
                // The same pattern repeats for each tile: the factory turns the MenuItem into a
                // widget, the widget is given the computed cell size, and it is added at the next
                // index.
                widget = WidgetFactory.GetWidget(this, item);
                widget.LayoutParameters = new FrameLayout.LayoutParams((displayWidth / layout.ColumnCount), (displayHeight - this.titleBarHeight - this.statusBarHeight - this.navigationBarHeight - this.bottomHeight) / layout.RowCount);
                // Adding at n++ keeps the child order the same as the creation order. OnConfig and
                // OnMessage walk the children in this order.
                layout.AddView(widget, n++);


                // This tile changes the site code. It keeps its open dialog in Binding, the
                // progress dialog in Binding2, the pending new code in StringBinding, and a wait
                // counter in IntBinding.
                item = new MenuItem
                {
                    WidgetWidth = widgetWidth,
                    WidgetHeight = widgetHeight,
                    RowCount = layout.RowCount,
                    ColumnCount = layout.ColumnCount,
                    Type = 99,
                    Image = Resource.Drawable.systemcodesl_.ToString(),
                    ClickImage = Resource.Drawable.systemcodesl0.ToString(),
                    Column = 1,
                    Row = 0,
                    PageNo = 0,
                    Name = this.GetString(Resource.String.card_menu_settings_03),
                    Place = 0,
                    IntBinding = 0,
                    OnMessage = (Site site, Message message) =>
                    {

                        // Only Virtual messages are handled here. Any other type arriving through
                        // the activity's OnMessage leaves the dialog untouched.
                        if (message.Type == Message.Types.Virtual)
                        {
                            // Closing the progress dialog and incrementing the counter makes the
                            // 15-second watchdog see a changed value, so it won't overwrite the
                            // reply with its timeout text.
                            ProgressDialog progressDialog = item.Binding2 as ProgressDialog;
                            if (progressDialog != null)
                            {
                                progressDialog.Hide();
                                item.IntBinding++;
                            }

                            // Binding is set by OnClick, so the reply text goes into the dialog
                            // opened last for this item.
                            Dialog dialog = item.Binding as Dialog;
                            EditText codeInfo = dialog.FindViewById<EditText>(Resource.Id.rsc_text);
                            codeInfo.Text = message.Text;

                            // The new code is written to Con.Site.Code only once a reply arrives,
                            // and StringBinding is then cleared so that a later message cannot
                            // apply it a second time.
                            if (item.StringBinding != null)
                            {
                                Con.Site.Code = item.StringBinding;
                                item.StringBinding = null;
                            }
                        }
                    },
                    OnClick = delegate
                    {
                        // When Con is null, an information alert is shown instead of the dialog.
                        if (Con != null)
                        {
                            Dialog dialog = new Dialog(this);
                            // The dialog is stored on the item so that OnMessage can find its
                            // message field when the device replies.
                            item.Binding = dialog;

                            dialog.RequestWindowFeature(1);
                            dialog.SetContentView(Resource.Layout.activity_settings_rsc);

                            EditText oldCode = dialog.FindViewById<EditText>(Resource.Id.oldCode);
                            EditText newCode = dialog.FindViewById<EditText>(Resource.Id.newCode);
                            EditText changeMessage = dialog.FindViewById<EditText>(Resource.Id.rsc_text);

                            Button saveArea = dialog.FindViewById<Button>(Resource.Id.rsc_button_set);
                            // The save click runs its checks in a fixed order: the lockout window,
                            // the old code length, an old code that matches the site code, a
                            // non-empty new code, and finally a new code of exactly four
                            // characters.
                            saveArea.Click += delegate
                            {
                                try
                                {
                                    // The failure count and the time of the last failure are kept
                                    // as stored parameters. Closing the dialog or the activity
                                    // therefore does not reset them.
                                    int badTryCnt = Database.Instance.GetIntParameter("change.code.badtrycnt", 0);
                                    DateTime badTryDate = Database.Instance.GetDateParameter("change.code.badtrydate", DateTime.MinValue);
                                    // After three or more failures, saving is blocked until five
                                    // minutes have passed since the last one. For example, with
                                    // the third failure at time T, a try at T+4 minutes gets this
                                    // alert.
                                    if (badTryCnt >= 3 && badTryDate > DateTime.Now.AddMinutes(-5))
                                    {
                                        new AlertDialog.Builder(this)
                                                .SetPositiveButton(GetString(Resource.String.btn_ok), (object sender, DialogClickEventArgs args) =>
                                                {
                                                    newCode.RequestFocus();
                                                })
                                                .SetMessage(GetString(Resource.String.dialog_info_settings_06))
                                                .SetTitle(GetString(Resource.String.dialog_title_settings_02))
                                                .Show();
                                    }
                                    else
                                    {
                                        // Once the five minutes are over, the counter is set back
                                        // to 0 both in storage and in the local variable, so the
                                        // checks below start from a clean count. A try at T+6
                                        // minutes would reach this point.
                                        if (badTryCnt >= 3 && badTryDate < DateTime.Now.AddMinutes(-5))
                                        {
                                            Database.Instance.SaveIntParameter("change.code.badtrycnt", 0);
                                            badTryCnt = 0;
                                        }
                                        // An old code shorter than four characters is rejected
                                        // before it is compared, so that case does not count as a
                                        // failure.
                                        if (oldCode.Text.Length < 4)
                                        {
                                            new AlertDialog.Builder(this)
                                                    .SetPositiveButton(GetString(Resource.String.btn_ok), (s, a) =>
                                                    {
                                                        oldCode.RequestFocus();
                                                    })
                                                    .SetMessage(GetString(Resource.String.dialog_info_settings_01))
                                                    .SetTitle(GetString(Resource.String.dialog_title_settings_02))
                                                    .Show();
                                        }
                                        else if (!Con.Site.Code.Equals(oldCode.Text))
                                        {
                                            // The failure is recorded before the alert is shown,
                                            // however the alert is then dismissed.
                                            Database.Instance.SaveIntParameter("change.code.badtrycnt", badTryCnt + 1);
                                            // The timestamp of this failure starts the five-minute
                                            // window that the lockout check reads on the next
                                            // save.
                                            Database.Instance.SaveDateParameter("change.code.badtrydate", DateTime.Now);
                                            new AlertDialog.Builder(this)
                                                    .SetPositiveButton("OK", (object sender, DialogClickEventArgs args) =>
                                                    {
                                                        oldCode.RequestFocus();
                                                    })
                                                    .SetMessage(GetString(Resource.String.dialog_info_settings_04))
                                                    .SetTitle(GetString(Resource.String.dialog_title_settings_02))
                                                    .Show();
                                        }
                                        else if (String.IsNullOrEmpty(newCode.Text))
                                        {
                                            // An empty new code is checked before the length
                                            // check, so this case gets its own message.
                                            new AlertDialog.Builder(this)
                                                    .SetPositiveButton(GetString(Resource.String.btn_ok), (s, a) =>
                                                    {
                                                        newCode.RequestFocus();
                                                    })
                                                    .SetMessage(GetString(Resource.String.dialog_info_settings_02))
                                                    .SetTitle(GetString(Resource.String.dialog_title_settings_02))
                                                    .Show();
                                        }
                                        else if (newCode.Text.Length != 4)
                                        {
                                            // The new code must be exactly four characters. For
                                            // example, "1234" passes, while "123" and "12345" both
                                            // get this alert.
                                            new AlertDialog.Builder(this)
                                                    .SetPositiveButton(GetString(Resource.String.btn_ok), (s, a) =>
                                                    {
                                                        newCode.RequestFocus();
                                                    })
                                                    .SetMessage(GetString(Resource.String.dialog_info_settings_03))
                                                    .SetTitle(GetString(Resource.String.dialog_title_settings_02))
                                                    .Show();
                                        }
                                        else
                                        {
                                            // A valid request clears the item's secondary bindings
                                            // and the stored failure count before anything is
                                            // sent.
                                            item.IntBinding2 = 0;
                                            item.DateBinding = null;
                                            Database.Instance.SaveIntParameter("change.code.badtrycnt", 0);

                                            // The soft keyboard is hidden only when the dialog has
                                            // a focused view, because its window token is needed
                                            // for the call.
                                            InputMethodManager inputManager = (InputMethodManager)this.GetSystemService(Context.InputMethodService);

                                            View currentFocus = dialog.CurrentFocus;
                                            if (currentFocus != null)
                                            {
                                                inputManager.HideSoftInputFromWindow(currentFocus.WindowToken, HideSoftInputFlags.None);
                                            }
                                            // The progress dialog is kept in Binding2 so that both
                                            // the reply handler and the watchdog can hide it.
                                            item.Binding2 = ProgressDialog.Show(this, GetString(Resource.String.dialog_title_settings_02), GetString(Resource.String.dialog_info_settings_05), true);
                                            // The counter is incremented before the watchdog
                                            // thread starts, and the thread reads the new value as
                                            // its token for this wait.
                                            item.IntBinding++;

                                            // The watchdog waits 15 seconds. If nothing has
                                            // changed the counter by then, it hides the progress
                                            // dialog and puts the timeout text in the message
                                            // field.
                                            new System.Threading.Thread(new System.Threading.ThreadStart(async () =>
                                            {
                                                var intBinding = item.IntBinding;
                                                await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(15));
                                                // The timeout acts only when the token still
                                                // matches, meaning no reply came and no newer
                                                // request started, and only while the activity is
                                                // created and in front.
                                                if (item.IntBinding == intBinding && this.Created && this.InFront)
                                                {
                                                    this.RunOnUiThread(() =>
                                                    {
                                                        ((ProgressDialog)item.Binding2).Hide();
                                                        changeMessage.Text = GetString(Resource.String.dialog_info_settings_08);
                                                    });
                                                    item.IntBinding++;
                                                }
                                            })).Start();

                                            // The command goes out with the current site code and
                                            // the new code as arguments, in the device language
                                            // from the last status.
                                            Con.SmsVirtual("code", Con.LastStatus.DeviceLang, Con.Site.Code, newCode.Text);

                                            // The new code is parked here until the Virtual reply
                                            // arrives. OnMessage then applies it to the site.
                                            item.StringBinding = newCode.Text;

                                            // This shows a pending text right after sending. The
                                            // reply or the timeout later replaces it.
                                            this.RunOnUiThread(() =>
                                            {
                                                changeMessage.Text = GetString(Resource.String.dialog_info_settings_10);
                                            });
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any exception in the save flow, including the database and
                                    // send calls, is passed to the shared error handler from
                                    // MenuItemWidget.
                                    MenuItemWidget.CreatetDefaultErrorHandler(this).Invoke(ex);
                                }
                            };

                            Button cancelArea = dialog.FindViewById<Button>(Resource.Id.rsc_button_cancel);
                            // Cancel only dismisses the dialog. Any request already sent and its
                            // watchdog keep running.
                            cancelArea.Click += delegate
                            {
                                if (dialog != null && dialog.IsShowing)
                                {
                                    dialog.Dismiss();
                                }
                            };
                            dialog.Show();
                        }
                        else
                        {
                            // Without Con, a single information alert is shown on the UI thread
                            // and nothing else happens.
                            this.RunOnUiThread(() =>
                            {
                                new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.btn_ok), (object sender, DialogClickEventArgs args) =>
                                    {
                                    })
                                    .SetMessage(GetString(Resource.String.dialog_info_change_system_code_01))
                                    .SetTitle(GetString(Resource.String.dialog_title_settings_02))
                                    .Show();
                            });
                        }
                    }
                };
                widget = WidgetFactory.GetWidget(this, item);
                widget.LayoutParameters = new FrameLayout.LayoutParams((displayWidth / layout.ColumnCount), (displayHeight - this.titleBarHeight - this.statusBarHeight - this.navigationBarHeight - this.bottomHeight) / layout.RowCount);
                layout.AddView(widget, n++);

                // This tile opens the logs screen.
                item = new MenuItem
                {
                    WidgetWidth = widgetWidth,
                    WidgetHeight = widgetHeight,
                    RowCount = layout.RowCount,
                    ColumnCount = layout.ColumnCount,
                    Type = 99,
                    Image = Resource.Drawable.logsl_.ToString(),
                    ClickImage = Resource.Drawable.logsl0.ToString(),
                    Column = 2,
                    Row = 0,
                    PageNo = 0,
                    Name = this.GetString(Resource.String.card_menu_settings_06),
                    Place = 0,
                    OnClick = delegate
                    {
                        Intent i = new Intent(this, typeof(LogsActivity));
                        // The extra "place" is set to 1 for LogsActivity to read.
                        i.PutExtra("place", 1);
                        StartActivity(i);
                    }
                };
                widget = WidgetFactory.GetWidget(this, item);
                widget.LayoutParameters = new FrameLayout.LayoutParams((displayWidth / layout.ColumnCount), (displayHeight - this.titleBarHeight - this.statusBarHeight - this.navigationBarHeight - this.bottomHeight) / layout.RowCount);
                layout.AddView(widget, n++);

                // This tile asks for confirmation and then opens a code dialog. Only a result with
                // code number 0 sends the restart command.
                item = new MenuItem
                {
                    WidgetWidth = widgetWidth,
                    WidgetHeight = widgetHeight,
                    RowCount = layout.RowCount,
                    ColumnCount = layout.ColumnCount,
                    Type = 99,
                    Image = Resource.Drawable.rescuel_.ToString(),
                    ClickImage = Resource.Drawable.rescuel0.ToString(),
                    Column = 0,
                    Row = 1,
                    PageNo = 0,
                    Name = this.GetString(Resource.String.card_menu_settings_13),
                    Place = 0,
                    IntBinding = 0,
                    OnClick = delegate
                    {
                        if (Con != null)
                        {
                            // The code dialog is created only after the user presses OK. Pressing
                            // No closes the alert and does nothing more.
                            new AlertDialog.Builder(this)
                                .SetPositiveButton(GetString(Resource.String.btn_ok), (sender, args) =>
                                {
                                    // The dialog is stored in the field so that OnStop can dismiss
                                    // it and OnStatus can pass status updates to it while it is
                                    // open.
                                    this.codeDialog = new CodeDialog(this);
                                    this.codeDialog.OnSuccess = (byte codeNo, bool zone1, bool zone2, bool zone3, bool zone4, string code) =>
                                    {
                                        // A result with codeNo 0 sends "restart" with the current
                                        // site code. Any other code number only shows an
                                        // information alert.
                                        if (codeNo == 0)
                                        {
                                            try
                                            {
                                                Con.SmsVirtual("restart", Con.LastStatus.DeviceLang, Con.Site.Code);
                                                // After sending, the code throws a
                                                // NotLoggedException carrying "RESTART" and catches
                                                // it at once, so the shared error handler receives
                                                // it the same way it receives a real failure.
                                                throw new NotLoggedException("RESTART");
                                            }
                                            catch (Exception ex)
                                            {
                                                MenuItemWidget.CreatetDefaultErrorHandler(this).Invoke(ex);
                                            }
                                        }
                                        else
                                        {
                                            // The alert is posted through RunOnUiThread because
                                            // OnSuccess may be called from a thread other than the
                                            // UI thread.
                                            this.RunOnUiThread(() =>
                                            {
                                                new AlertDialog.Builder(this)
                                                .SetPositiveButton(GetString(Resource.String.btn_ok), (s, a) =>
                                                {
                                                })
                                                .SetMessage(GetString(Resource.String.dialog_info_settings_13))
                                                .SetTitle(GetString(Resource.String.card_menu_settings_13))
                                                .Show();
                                            });
                                        }
                                    };
                                    this.codeDialog.Show();
                                })
                                .SetNegativeButton(GetString(Resource.String.btn_no), (sender, args) =>
                                {
                                })
                                .SetMessage(String.Format(this.GetString(Resource.String.dialog_info_settings_11), new object[0]))
                                .SetTitle(GetString(Resource.String.card_menu_settings_13))
                                .Show();
                        }
                        else
                        {
                            this.RunOnUiThread(() =>
                            {
                                new AlertDialog.Builder(this)
                                        .SetPositiveButton(GetString(Resource.String.btn_ok), (object sender, DialogClickEventArgs args) =>
                                        {
                                        })
                                        .SetMessage(GetString(Resource.String.dialog_info_change_system_code_01))
                                        .SetTitle(GetString(Resource.String.card_menu_settings_13))
                                        .Show();
                            });
                        }
                    }
                };
                widget = WidgetFactory.GetWidget(this, item);
                widget.LayoutParameters = new FrameLayout.LayoutParams((displayWidth / layout.ColumnCount), (displayHeight - this.titleBarHeight - this.statusBarHeight - this.navigationBarHeight - this.bottomHeight) / layout.RowCount);
                layout.AddView(widget, n++);

                // This tile asks the device for its configuration again and rebuilds the main menu
                // from the answer. IntBinding serves both as the wait counter and as a marker that
                // the tile was used.
                item = new MenuItem
                {
                    WidgetWidth = widgetWidth,
                    WidgetHeight = widgetHeight,
                    RowCount = layout.RowCount,
                    ColumnCount = layout.ColumnCount,
                    Type = 99,
                    Image = Resource.Drawable.changelangerror.ToString(),
                    ClickImage = Resource.Drawable.changelangerrorc.ToString(),
                    Column = 1,
                    Row = 1,
                    PageNo = 0,
                    Name = GetString(Resource.String.card_menu_settings_03_04),
                    Place = 0,
                    IntBinding = 0,
                    OnConfig = (Site site, Config config) =>
                    {
                        // This handler runs when a config arrives and the activity's OnConfig
                        // passes it to the grid widgets. The site's menu-edit flag is copied from
                        // the config every time.
                        Con.Site.CanEditMenu = config.canedit;
                        // The menu is rebuilt from the config only after this tile has been
                        // clicked at least once, because the click raises IntBinding from 0. The
                        // main activity's grid is regenerated in both cases.
                        if (item.IntBinding > 0)
                        {
                            Common.BuildMenu(site, config, Util.IsTablet(this));
                        }

                        // This uses MainActivity.Instance directly, so it needs that activity to
                        // still exist when the config arrives.
                        MainActivity.Instance.GenerateMenu(0);

                        ProgressDialog progressDialog = item.Binding2 as ProgressDialog;
                        if (progressDialog != null)
                        {
                            progressDialog.Hide();
                            item.IntBinding++;
                        }

                        // The completion alert is shown for every config this handler receives.
                        new AlertDialog.Builder(this)
                                .SetPositiveButton(GetString(Resource.String.btn_ok), (s, a) =>
                                {
                                })
                                .SetMessage(GetString(Resource.String.dialog_info_change_menu_5))
                                .SetTitle(GetString(Resource.String.dialog_title_change_menu_5))
                                .Show();
                    },
                    OnClick = delegate
                    {
                        if (Con != null)
                        {
                            new AlertDialog.Builder(this)
                                .SetPositiveButton(GetString(Resource.String.btn_ok), (sender, args) =>
                                {
                                    try
                                    {
                                        // The progress dialog is kept in Binding2 and the counter
                                        // is incremented before the watchdog starts, the same
                                        // token scheme used by the code-change tile.
                                        item.Binding2 = ProgressDialog.Show(this, GetString(Resource.String.dialog_title_change_menu_5), GetString(Resource.String.dialog_info_change_menu_4), true);
                                        item.IntBinding++;

                                        // After 15 seconds with no config received, the watchdog
                                        // hides the progress dialog. Unlike the other two
                                        // watchdogs, it does not check whether the activity is
                                        // created or in front.
                                        new System.Threading.Thread(new System.Threading.ThreadStart(async () =>
                                        {
                                            var intBinding = item.IntBinding;
                                            await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(15));
                                            if (item.IntBinding == intBinding)
                                            {
                                                this.RunOnUiThread(() =>
                                                {
                                                    ((ProgressDialog)item.Binding2).Hide();
                                                });
                                                item.IntBinding++;
                                            }
                                        })).Start();

                                        // GetConfig is called after the watchdog starts, so a fast
                                        // reply still changes the counter after the token was
                                        // taken.
                                        Con.GetConfig();
                                    }
                                    catch (Exception ex)
                                    {
                                        MenuItemWidget.CreatetDefaultErrorHandler(this).Invoke(ex);
                                    }
                                })
                                .SetNegativeButton(GetString(Resource.String.btn_no), (sender, args) =>
                                {
                                })
                                .SetMessage(String.Format(this.GetString(Resource.String.dialog_info_change_menu_3), new object[0]))
                                .SetTitle(GetString(Resource.String.dialog_title_change_menu_5))
                                .Show();
                        }
                        else
                        {
                            this.RunOnUiThread(() =>
                            {
                                new AlertDialog.Builder(this)
                                        .SetPositiveButton(GetString(Resource.String.btn_ok), (object sender, DialogClickEventArgs args) =>
                                        {
                                        })
                                        .SetMessage(GetString(Resource.String.dialog_info_change_system_code_01))
                                        .SetTitle(GetString(Resource.String.dialog_title_change_menu_5))
                                        .Show();
                            });
                        }
                    }
                };
                widget = WidgetFactory.GetWidget(this, item);
                widget.LayoutParameters = new FrameLayout.LayoutParams((displayWidth / layout.ColumnCount), (displayHeight - this.titleBarHeight - this.statusBarHeight - this.navigationBarHeight - this.bottomHeight) / layout.RowCount);
                layout.AddView(widget, n++);

                // This tile sends the phone's current local time to the device with the "time"
                // command and shows the reply in its dialog.
                item = new MenuItem
                {
                    WidgetWidth = widgetWidth,
                    WidgetHeight = widgetHeight,
                    RowCount = layout.RowCount,
                    ColumnCount = layout.ColumnCount,
                    Type = 99,
                    Image = Resource.Drawable.changename1.ToString(),
                    ClickImage = Resource.Drawable.changename1c.ToString(),
                    Column = 2,
                    Row = 1,
                    PageNo = 0,
                    Name = GetString(Resource.String.card_menu_settings_04),
                    Place = 0,
                    IntBinding = 0,
                    OnMessage = (Site site, Message message) =>
                    {
                        // Only Virtual messages update this dialog. As in the code-change tile,
                        // hiding the progress dialog and incrementing the counter turns off the
                        // pending timeout.
                        if (message.Type == Message.Types.Virtual)
                        {
                            ProgressDialog progressDialog = item.Binding2 as ProgressDialog;
                            if (progressDialog != null)
                            {
                                progressDialog.Hide();
                                item.IntBinding++;
                            }

                            Dialog dialog = item.Binding as Dialog;
                            EditText changeMessage2 = dialog.FindViewById<EditText>(Resource.Id.sd_name_label);
                            changeMessage2.Text = message.Text;
                        }
                    },
                    OnClick = delegate
                    {
                        if (Con != null)
                        {
                            Dialog dialog = new Dialog(this);
                            // The dialog is kept in Binding for OnMessage, which writes the reply
                            // into the same label field.
                            item.Binding = dialog;

                            dialog.RequestWindowFeature(1);
                            dialog.SetContentView(Resource.Layout.activity_settings_add_speeddial);
                            EditText changeMessage2 = dialog.FindViewById<EditText>(Resource.Id.sd_name_label);

                            Button saveArea = dialog.FindViewById<Button>(Resource.Id.sd_button_set);
                            saveArea.Click += delegate
                            {
                                try
                                {
                                    // Every press of Set shows a new progress dialog and starts a
                                    // new wait with its own token.
                                    item.Binding2 = ProgressDialog.Show(this, GetString(Resource.String.dialog_title_settings_10), GetString(Resource.String.dialog_info_settings_09), true);
                                    item.IntBinding++;

                                    // The timeout text is written only if no reply came within 15
                                    // seconds and the activity is still created and in front.
                                    new System.Threading.Thread(new System.Threading.ThreadStart(async () =>
                                    {
                                        var intBinding = item.IntBinding;
                                        await System.Threading.Tasks.Task.Delay(TimeSpan.FromSeconds(15));
                                        if (item.IntBinding == intBinding && this.Created && this.InFront)
                                        {
                                            this.RunOnUiThread(() =>
                                            {
                                                ((ProgressDialog)item.Binding2).Hide();
                                                changeMessage2.Text = GetString(Resource.String.dialog_info_settings_07);
                                            });
                                            item.IntBinding++;
                                        }
                                    })).Start();

                                    // The time is sent as a two-digit year, then month, day, hour
                                    // and minute, separated by a comma and a space, with no
                                    // seconds.
                                    Con.SmsVirtual("time", Con.LastStatus.DeviceLang, Con.Site.Code, DateTime.Now.ToString("yy, MM, dd, HH, mm"));

                                    // A pending text is shown right after sending. The reply or
                                    // the timeout later replaces it.
                                    this.RunOnUiThread(() =>
                                    {
                                        changeMessage2.Text = GetString(Resource.String.dialog_info_settings_12);
                                    });
                                }
                                catch (Exception ex)
                                {
                                    MenuItemWidget.CreatetDefaultErrorHandler(this).Invoke(ex);
                                }
                            };

                            Button cancelArea = dialog.FindViewById<Button>(Resource.Id.sd_button_cancel);
                            cancelArea.Click += delegate
                            {
                                if (dialog != null && dialog.IsShowing)
                                {
                                    dialog.Dismiss();
                                }
                            };
                            dialog.Show();
                        }
                        else
                        {
                            this.RunOnUiThread(() =>
                            {
                                new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.btn_ok), (object sender, DialogClickEventArgs args) =>
                                    {
                                    })
                                    .SetMessage(GetString(Resource.String.dialog_info_change_system_code_01))
                                    .SetTitle(GetString(Resource.String.dialog_title_settings_10))
                                    .Show();
                            });
                        }
                    }
                };
                widget = WidgetFactory.GetWidget(this, item);
                widget.LayoutParameters = new FrameLayout.LayoutParams((displayWidth / layout.ColumnCount), (displayHeight - this.titleBarHeight - this.statusBarHeight - this.navigationBarHeight - this.bottomHeight) / layout.RowCount);
                layout.AddView(widget, n++);

                // This tile opens the device information screen without any extras. The next three
                // tiles follow the same pattern for their own screens.
                item = new MenuItem
                {
                    WidgetWidth = widgetWidth,
                    WidgetHeight = widgetHeight,
                    RowCount = layout.RowCount,
                    ColumnCount = layout.ColumnCount,
                    Type = 99,
                    Image = Resource.Drawable.deviceinformation.ToString(),
                    ClickImage = Resource.Drawable.deviceinformationc.ToString(),
                    Column = 0,
                    Row = 2,
                    PageNo = 0,
                    Name = this.GetString(Resource.String.card_menu_settings_07),
                    Place = 0,
                    IntBinding = 0,
                    OnClick = delegate
                    {
                        Intent i = new Intent(this, typeof(DeviceInformationActivity));
                        StartActivity(i);
                    }
                };
                widget = WidgetFactory.GetWidget(this, item);
                widget.LayoutParameters = new FrameLayout.LayoutParams((displayWidth / layout.ColumnCount), (displayHeight - this.titleBarHeight - this.statusBarHeight - this.navigationBarHeight - this.bottomHeight) / layout.RowCount);
                layout.AddView(widget, n++);

                item = new MenuItem
                {
                    WidgetWidth = widgetWidth,
                    WidgetHeight = widgetHeight,
                    RowCount = layout.RowCount,
                    ColumnCount = layout.ColumnCount,
                    Type = 99,
                    Image = Resource.Drawable.systemcommands.ToString(),
                    ClickImage = Resource.Drawable.systemcommandsc.ToString(),
                    Column = 1,
                    Row = 2,
                    PageNo = 0,
                    Name = this.GetString(Resource.String.card_menu_settings_08),
                    Place = 0,
                    IntBinding = 0,
                    OnClick = delegate
                    {
                        Intent i = new Intent(this, typeof(SystemCommandsActivity));
                        StartActivity(i);
                    }
                };
                widget = WidgetFactory.GetWidget(this, item);
                widget.LayoutParameters = new FrameLayout.LayoutParams((displayWidth / layout.ColumnCount), (displayHeight - this.titleBarHeight - this.statusBarHeight - this.navigationBarHeight - this.bottomHeight) / layout.RowCount);
                layout.AddView(widget, n++);

                item = new MenuItem
                {
                    WidgetWidth = widgetWidth,
                    WidgetHeight = widgetHeight,
                    RowCount = layout.RowCount,
                    ColumnCount = layout.ColumnCount,
                    Type = 99,
                    Image = Resource.Drawable.sound_settings.ToString(),
                    ClickImage = Resource.Drawable.sound_settings_c.ToString(),
                    Column = 2,
                    Row = 2,
                    PageNo = 0,
                    Name = this.GetString(Resource.String.card_menu_settings_05),
                    Place = 0,
                    IntBinding = 0,
                    OnClick = delegate
                    {
                        Intent i = new Intent(this, typeof(SoundSettingsActivity));
                        StartActivity(i);
                    }
                };
                widget = WidgetFactory.GetWidget(this, item);
                widget.LayoutParameters = new FrameLayout.LayoutParams((displayWidth / layout.ColumnCount), (displayHeight - this.titleBarHeight - this.statusBarHeight - this.navigationBarHeight - this.bottomHeight) / layout.RowCount);
                layout.AddView(widget, n++);

                item = new MenuItem
                {
                    WidgetWidth = widgetWidth,
                    WidgetHeight = widgetHeight,
                    RowCount = layout.RowCount,
                    ColumnCount = layout.ColumnCount,
                    Type = 99,
                    Image = Resource.Drawable.generalsettings1.ToString(),
                    ClickImage = Resource.Drawable.generalsettings1c.ToString(),
                    Column = 0,
                    Row = 3,
                    PageNo = 0,
                    Name = GetString(Resource.String.card_menu_settings_10),
                    Place = 0,
                    IntBinding = 0,
                    OnClick = delegate
                    {
                        Intent i = new Intent(this, typeof(GeneralSettingsActivity));
                        StartActivity(i);
                    }
                };
                widget = WidgetFactory.GetWidget(this, item);
                widget.LayoutParameters = new FrameLayout.LayoutParams((displayWidth / layout.ColumnCount), (displayHeight - this.titleBarHeight - this.statusBarHeight - this.navigationBarHeight - this.bottomHeight) / layout.RowCount);
                layout.AddView(widget, n++);

                // This tile opens the help document in an external viewer chosen by the app
                // language.
                item = new MenuItem
                {
                    WidgetWidth = widgetWidth,
                    WidgetHeight = widgetHeight,
                    RowCount = layout.RowCount,
                    ColumnCount = layout.ColumnCount,
                    Type = 99,
                    Image = Resource.Drawable.faq.ToString(),
                    ClickImage = Resource.Drawable.faqc.ToString(),
                    Column = 1,
                    Row = 3,
                    PageNo = 0,
                    Name = this.GetString(Resource.String.card_menu_settings_09),
                    Place = 0,
                    IntBinding = 0,
                    OnClick = delegate
                    {
                        try
                        {
                            string language = Util.GetLanguage();
                            Android.Net.Uri webaddress = null;
                            // Only the exact language string "pl" selects the first document.
                            // Every other value gets the second.
                            if (language.Equals("pl"))
                            {
                                webaddress = Android.Net.Uri.Parse("https://docs.vendor.example/files/app-manual.pdf");
                            }
                            else
                            {
                                webaddress = Android.Net.Uri.Parse("https://docs.vendor.example/files/app-manual_en.pdf");
                            }

                            Intent gotoPage = new Intent(Intent.ActionView, webaddress);
                            StartActivity(gotoPage);
                        }
                        catch (Exception)
                        {
                            // StartActivity throws when no app on the phone can handle the view
                            // intent. In that case the user gets an information alert.
                            this.RunOnUiThread(() =>
                            {
                                new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.btn_ok), (object sender, DialogClickEventArgs args) =>
                                    {
                                    })
                                    .SetMessage(GetString(Resource.String.dialog_info_app_faq))
                                    .SetTitle(GetString(Resource.String.card_menu_settings_09))
                                    .Show();
                            });
                        }
                    }
                };
                widget = WidgetFactory.GetWidget(this, item);
                widget.LayoutParameters = new FrameLayout.LayoutParams((displayWidth / layout.ColumnCount), (displayHeight - this.titleBarHeight - this.statusBarHeight - this.navigationBarHeight - this.bottomHeight) / layout.RowCount);
                layout.AddView(widget, n++);

                // This tile exports the license as a QR code, after a chain of checks on Con's
                // status and license fields.
                item = new MenuItem
                {
                    WidgetWidth = widgetWidth,
                    WidgetHeight = widgetHeight,
                    RowCount = layout.RowCount,
                    ColumnCount = layout.ColumnCount,
                    Type = 99,
                    Image = Resource.Drawable.licensenot.ToString(),
                    ClickImage = Resource.Drawable.licensenotc.ToString(),
                    Column = 2,
                    Row = 3,
                    PageNo = 0,
                    Name = GetString(Resource.String.card_menu_settings_11),
                    Place = 0,
                    IntBinding = 0,
                    OnClick = delegate
                    {
                        // Export is possible only when Con, its last status and the bridge flag
                        // are all present. Otherwise the user gets the same message as for an
                        // unsupported license type.
                        if (Con != null && Con.LastStatus != null && Con.LastStatus.UsingBridge)
                        {
                            // Only license types 1 and 2 can be exported. Any other type gets the
                            // export_04 message.
                            if (Con.LicenseType == 2 || Con.LicenseType == 1)
                            {
                                if (!String.IsNullOrEmpty(Con.LicenseId))
                                {
                                    // If the exported device id stored earlier matches this site's
                                    // device id, the QR code is shown at once with no
                                    // confirmation. For any other site, the user is asked first.
                                    var exportedLicenseId = Common.GetParamVals("exported.license.deviceid", null);
                                    if (exportedLicenseId != null && exportedLicenseId == Con.Site.DeviceId)
                                    {
                                        this.ShowLicenseQr(Con.Site.DeviceId, SiteConnection.Instance.LicenseType, SiteConnection.Instance.LicenseId, SiteConnection.Instance.LicenseTime);
                                    }
                                    else
                                    {
                                        this.RunOnUiThread(() =>
                                        {
                                            new AlertDialog.Builder(this)
                                                .SetPositiveButton(GetString(Resource.String.btn_ok), (sender, args) =>
                                                {
                                                    // Confirming stores this site's device id as the
                                                    // exported one. Later exports for the same site then
                                                    // skip the question.
                                                    Common.SetParamVals("exported.license.deviceid", Con.Site.DeviceId);
                                                    this.ShowLicenseQr(Con.Site.DeviceId, SiteConnection.Instance.LicenseType, SiteConnection.Instance.LicenseId, SiteConnection.Instance.LicenseTime);
                                                })
                                                .SetNegativeButton(GetString(Resource.String.btn_no), (sender, args) =>
                                                {
                                                })
                                                .SetMessage(this.GetString(Resource.String.dialog_info_license_export_03))
                                                .SetTitle(GetString(Resource.String.card_menu_settings_11))
                                                .Show();
                                        });
                                    }
                                }
                                else
                                {
                                    // A license type that qualifies but has an empty license id
                                    // gets its own message, and no QR code is made.
                                    this.RunOnUiThread(() =>
                                    {
                                        new AlertDialog.Builder(this)
                                            .SetPositiveButton(GetString(Resource.String.btn_ok), (sender, args) =>
                                            {
                                            })
                                            .SetMessage(GetString(Resource.String.dialog_info_license_export_02))
                                            .SetTitle(GetString(Resource.String.card_menu_settings_11))
                                            .Show();
                                    });
                                }
                            }
                            else
                            {
                                this.RunOnUiThread(() =>
                                {
                                    new AlertDialog.Builder(this)
                                        .SetPositiveButton(GetString(Resource.String.btn_ok), (sender, args) =>
                                        {
                                        })
                                        .SetMessage(GetString(Resource.String.dialog_info_license_export_04))
                                        .SetTitle(GetString(Resource.String.card_menu_settings_11))
                                        .Show();
                                });
                            }
                        }
                        else
                        {
                            this.RunOnUiThread(() =>
                            {
                                new AlertDialog.Builder(this)
                                    .SetPositiveButton(GetString(Resource.String.btn_ok), (object sender, DialogClickEventArgs args) =>
                                    {
                                    })
                                    .SetMessage(GetString(Resource.String.dialog_info_license_export_04))
                                    .SetTitle(GetString(Resource.String.card_menu_settings_11))
                                    .Show();
                            });
                        }
                    }
                };
                widget = WidgetFactory.GetWidget(this, item);
                widget.LayoutParameters = new FrameLayout.LayoutParams((displayWidth / layout.ColumnCount), (displayHeight - this.titleBarHeight - this.statusBarHeight - this.navigationBarHeight - this.bottomHeight) / layout.RowCount);
                layout.AddView(widget, n++);
            }
            else
            {

                // Page 1 holds a single tile in the first cell.
                item = new MenuItem
                {
                    WidgetWidth = widgetWidth,
                    WidgetHeight = widgetHeight,
                    RowCount = layout.RowCount,
                    ColumnCount = layout.ColumnCount,
                    Type = 99,
                    Image = Resource.Drawable.rollershutters1.ToString(),
                    ClickImage = Resource.Drawable.rollershutters1c.ToString(),
                    Column = 0,
                    Row = 0,
                    PageNo = 1,
                    Name = GetString(Resource.String.card_menu_settings_05_02),
                    Place = 0,
                    OnClick = delegate
                    {
                        Intent i = new Intent(this, typeof(RollerShuttersPresetsActivity));
                        // The roller-shutter presets screen is opened with an itemId of -1.
                        i.PutExtra("itemId", -1);
                        StartActivity(i);
                    }
                };
                widget = WidgetFactory.GetWidget(this, item);
                widget.LayoutParameters = new FrameLayout.LayoutParams((displayWidth / layout.ColumnCount), (displayHeight - this.titleBarHeight - this.statusBarHeight - this.navigationBarHeight - this.bottomHeight) / layout.RowCount);
                layout.AddView(widget, n++);
            }
        }

        /// <summary>
        /// Fills the display and bar size fields that GenerateMenu uses. It has to run before
        /// GenerateMenu, as both OnCreate and RefreshMenu make sure it does.
        /// </summary>
        private void CalculDimensions()
        {
            displayWidth = Util.DisplayWidth(this);
            displayHeight = Util.DisplayHeight(this);

            // In landscape, the reported width and height are swapped if width is the smaller one.
            // For example, 1080x1920 becomes 1920 wide and 1080 high.
            if (NeoApplication.Orientation == ScreenOrientation.Landscape || NeoApplication.Orientation == ScreenOrientation.ReverseLandscape)
            {
                if (displayWidth < displayHeight)
                {
                    displayWidth = displayHeight;
                    displayHeight = Util.DisplayWidth(this);
                }
            }

            // A stored margin, 50 by default, is taken off the height only when it is positive. A
            // value of zero or less leaves the height as measured.
            int extraMargin = Database.Instance.GetIntParameter("app.extra.margin", 50);
            if (extraMargin > 0)
            {
                displayHeight -= extraMargin;
            }

            // The bar heights are read on every call, so a rebuild after rotation uses the bars as
            // they are now.
            this.titleBarHeight = Util.TitleBarHeight(this);
            this.statusBarHeight = Util.StatusBarHeight(this);
            this.navigationBarHeight = Util.NavigationBarHeight(this);
        }

        /// <summary>
        /// The order matters here: the instance is published, the dimensions are measured, the
        /// layout containing the grid is set, and only then is page 0 built.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Instance is set before base.OnCreate, so code that base.OnCreate triggers can
            // already reach this activity through it.
            instance = this;
            base.OnCreate(savedInstanceState);
            CalculDimensions();
            SetContentView(Resource.Layout.activity_settings);
            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);
            GenerateMenu(0);
        }

        /// <summary>
        /// Clearing the static field lets other code see that no settings screen is alive.
        /// </summary>
        protected override void OnDestroy()
        {
            instance = null;
            base.OnDestroy();
        }

        /// <summary>
        /// An open code dialog is dismissed when the activity is no longer visible.
        /// </summary>
        protected override void OnStop()
        {
            base.OnStop();
            if (codeDialog != null && codeDialog.IsShowing)
            {
                codeDialog.Dismiss();
            }
        }

        /// <summary>
        /// Device status is passed to the code dialog only while it is showing, after the base
        /// class has handled it.
        /// </summary>
        public override void OnStatus(Site site, NeoModel model)
        {
            base.OnStatus(site, model);
            if (this.codeDialog != null && this.codeDialog.IsShowing)
            {
                this.codeDialog.OnStatus(model);
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            return base.OnCreateOptionsMenu(menu);
        }

        /// <summary>
        /// The action-bar home button closes this screen. Every other item goes to the base class.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// When the base class reports the site as closed, this screen finishes as well.
        /// </summary>
        protected override void OnClosed(Site site, int reason)
        {
            base.OnClosed(site, reason);
            Finish();
        }

        /// <summary>
        /// The config is passed to every grid widget on the UI thread, because widget handlers
        /// update views and show dialogs.
        /// </summary>
        protected override void OnConfig(Site site, Config config)
        {
            base.OnConfig(site, config);

            this.RunOnUiThread(() =>
            {
                var layout = this.FindViewById<GridLayout>(Resource.Id.content);
                if (layout != null)
                {
                    for (var i = 0; i < layout.ChildCount; i++)
                    {
                        var widget = layout.GetChildAt(i) as MenuItemWidget;
                        // Each widget gets its own try block, so an exception in one widget, or a
                        // child that isn't a MenuItemWidget and casts to null, doesn't stop the
                        // rest from getting the config.
                        try
                        {
                            widget.OnConfig(site, config);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Works the same way as OnConfig but with messages: each widget in the grid gets the
        /// message on the UI thread, and exceptions are swallowed one widget at a time.
        /// </summary>
        protected override void OnMessage(Site site, Message message)
        {
            base.OnMessage(site, message);

            this.RunOnUiThread(() =>
            {
                var layout = this.FindViewById<GridLayout>(Resource.Id.content);
                if (layout != null)
                {
                    for (var i = 0; i < layout.ChildCount; i++)
                    {
                        var widget = layout.GetChildAt(i) as MenuItemWidget;
                        try
                        {
                            widget.OnMessage(site, message);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Draws a 600x600 QR code from the license data and shows it in a new dialog.
        /// </summary>
        private void ShowLicenseQr(string deviceId, byte licenseType, string licenseId, DateTime licenseTime)
        {
            ZXing.Mobile.BarcodeWriter writer = new ZXing.Mobile.BarcodeWriter();
            writer.Format = BarcodeFormat.QR_CODE;
            writer.Options = new EncodingOptions
            {
                Width = 600,
                Height = 600
            };
            // The payload joins the device id, the license type as a decimal number, the current
            // local time as yyyyMMddHHmmss and the license id, with no separators. For example,
            // license type 2 adds the single character "2".
            StringBuilder builder = new StringBuilder();
            builder.Append(deviceId);
            builder.Append(licenseType.ToString());
            builder.Append(DateTime.Now.ToString("yyyyMMddHHmmss"));
            builder.Append(licenseId);
            // The text goes straight to the writer, so the bitmap matches exactly the string built
            // above.
            Android.Graphics.Bitmap bitmap = writer.Write(builder.ToString());

            // A new dialog is created on each call and nothing else holds a reference to it, so
            // only the user can close it.
            Dialog dialog = new Dialog(this);
            dialog.RequestWindowFeature(1);
            dialog.SetContentView(Resource.Layout.layout_qr_code);
            ImageView image = dialog.FindViewById<ImageView>(Resource.Id.qr_code);
            image.SetImageBitmap(bitmap);
            dialog.Show();
        }
    }
}
