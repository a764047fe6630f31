/*
 * Provides the base Android view for one configurable menu tile. Subclasses override the empty On…
 * callbacks to react to a site's status, messages, contacts, config or closure; the base class
 * supplies text fitting, error dialogs and an edit popup. When the hosting context implements
 * IWidgetMenu and is in menu-defining mode, ShowWidgetEditing offers edit, delete, cut, copy,
 * paste and page moves. These actions share the activity's Clipboard and regenerate the current
 * page after changes. Errors go through OnError or through the handler built by
 * CreatetDefaultErrorHandler; when the user confirms the dialog, both close the connection if
 * there is one and finish the activity.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Widget;
using DraviNor.Droid.Widgets;
using DraviNor.Model;
using DraviNor.Model.Beans;
using AlertDialog = Android.App.AlertDialog;
using MenuItem = DraviNor.Model.Beans.MenuItem;
using ImageView = Android.Widget.ImageView;
using TextView = Android.Widget.TextView;

namespace DraviNor.Droid
{
    public class MenuItemWidget : FrameLayout
    {
        /// <summary>
        /// Subclasses override this to report their own display name; the base returns a shared
        /// resource string.
        /// </summary>
        public virtual string TypeName => Resources.GetString(Resource.String.widget_default);
        public Context Ctx { get; set; }

        /// <summary>
        /// Yields null when Ctx is not an Activity; OnError and its dialog buttons call through
        /// this property, so the widget must be built with an Activity context for them to work.
        /// </summary>
        public Activity Activity
        {
            get
            {
                return  Ctx as Activity;
            }
        }

        public MenuItem Item { get; set; }

        public Site Site { get; set; }
        
        public SiteConnection Con { get; set; }

        /// <summary>
        /// Shared with GetFitTextSize, which overwrites its TextSize, so its size after a call is
        /// whatever the last fitted text needed.
        /// </summary>
        protected TextPaint paint = new TextPaint(PaintFlags.AntiAlias);

        /// <summary>
        /// Logs the failure, then marshals to the UI thread because AlertDialog must be built
        /// there. Either dialog's button closes Con if present and finishes the hosting activity.
        /// </summary>
        public virtual void OnError(Exception ex)
        {
            var s = $"---Wystąpił błąd w widget: {Item?.Type} {ex.Message}";
            System.Console.WriteLine(s);
            Activity.RunOnUiThread(() =>
            {
                // Login failures get their own message and title and a different close code from
                // other errors.
                if (ex is NotLoggedException)
                {
                    new AlertDialog.Builder(Ctx).SetPositiveButton(Ctx.GetString(Resource.String.cancel), delegate
                    {
                        if (Con != null)
                        {
                            Con.Close(3);
                        }
                        Activity.Finish();  
                    }).SetMessage(string.Format(Ctx.GetString(Resource.String.auto_problem_message),ex.Message)).SetTitle(Ctx.GetString(Resource.String.auto_close)).Show();
                    
                    // Without this return, a NotLoggedException would also fall through and show
                    // the generic connection dialog.
                    return;
                        
                }
                new AlertDialog.Builder(Ctx).SetPositiveButton(Ctx.GetString(Resource.String.cancel), delegate
                {
                    if (Con != null)
                    {
                        Con.Close(6);
                    }
                    Activity.Finish();  
                }).SetMessage(string.Format(Ctx.GetString(Resource.String.auto_connection_message),ex.Message)).SetTitle(Ctx.GetString(Resource.String.auto_closee)).Show();
            });
        }

        /// <summary>
        /// Keeps the context separately in Ctx so error dialogs and resource lookups use the same
        /// object the widget was created with.
        /// </summary>
        public MenuItemWidget(Context context, MenuItem item) : base(context)
        {
            Ctx = context;
            Item = item;
        }

        /// <summary>
        /// The notification hooks below are deliberately empty in the base, so a subclass overrides
        /// only the events it displays.
        /// </summary>
        public virtual void OnStatus(Site site, NeoModel model)
        {
        }
        
        public virtual void OnExtStatus(Site site, NeoModelExt model)
        {
        }

        public virtual void OnMessage(Site site, Message message)
        {
        }
        
        public virtual void OnSmsMessage(Android.Telephony.SmsMessage message) 
        {

        }

        public virtual void OnPhones(Site site, List<Contact> phones)
        {

        }

        public virtual void OnConfig(Site site, Config config)
        {

        }

        public virtual void OnClosed(Site site, int reason)
        {
            
        }

        /// <summary>
        /// Scales the paint's current size by the ratio of available width (divided by screen
        /// density) to measured text width. For example, width 300 at density 2 with text measuring
        /// 100 at size 20 gives 150 / 100 * 20 = 30. The new size is stored in the paint and
        /// returned truncated to int.
        /// </summary>
        protected int GetFitTextSize(TextPaint paint, double width, string text)
        {
           var textwidth = paint.MeasureText(text);
           var size = (float)(width / Util.GetDensity(Ctx)) / textwidth * paint.TextSize;
           paint.TextSize = size;
           return (int)size;
        }

        /// <summary>
        /// Set when the widget object is created; ShowWidgetEditing uses it to ignore events
        /// arriving right after the widget was rebuilt.
        /// </summary>
        protected DateTime createTime = DateTime.Now;
        
        /// <summary>
        /// Returns true only when an edit popup was actually shown, so a caller can skip its normal
        /// click action; dimissEvent runs when that popup closes.
        /// </summary>
        protected bool ShowWidgetEditing(Action dimissEvent)
        {
            if (Context is IWidgetMenu)
            {
                var activity = Context as IWidgetMenu;
                if (activity.MenuDefining)
                {
                    // Suppresses the popup during the first 100 ms of the widget's life: a widget
                    // created at t and asked at t+50 ms returns false.
                    if (createTime > DateTime.Now.AddMilliseconds(-100))
                    {
                        return false;
                    }
                    PopupMenu popupMenu = new PopupMenu(Context, this);
                    popupMenu.Inflate(Resource.Menu.popup_menu);
                    // A stored, non-empty tile gets tile actions; anything else (no item, Id ≤ 0
                    // or Type 0) is treated as an empty slot below.
                    if (Item != null && Item.Id > 0 && Item.Type != 0)
                    {
                       popupMenu.Menu.FindItem(Resource.Id.dodaj_imgbackground).SetVisible(false); 
                       popupMenu.Menu.FindItem(Resource.Id.popup_insert).SetVisible(false); 
                       // Type 43 offers a next page only below page 9, and type 44 offers a
                       // previous page only above page 0, keeping the page index within 0..9.
                       popupMenu.Menu.FindItem(Resource.Id.popup_nextpage).SetVisible(Item.Type == 43 && activity.CurrentPageNo < 9); 
                       popupMenu.Menu.FindItem(Resource.Id.popup_backpage).SetVisible(Item.Type == 44 && activity.CurrentPageNo > 0); 
                       
                    }
                    else
                    {
                       // An empty slot can only receive content, so move, cut, edit, delete and
                       // copy are hidden; paste stays visible only while something is on the
                       // clipboard.
                       popupMenu.Menu.FindItem(Resource.Id.popup_backpage).SetVisible(false); 
                       popupMenu.Menu.FindItem(Resource.Id.popup_nextpage).SetVisible(false);  
                       popupMenu.Menu.FindItem(Resource.Id.popup_cut).SetVisible(false);
                       popupMenu.Menu.FindItem(Resource.Id.popup_edit).SetVisible(false);
                       popupMenu.Menu.FindItem(Resource.Id.popup_delete).SetVisible(false); 
                       if (activity.Clipboard == null)
                       {
                           popupMenu.Menu.FindItem(Resource.Id.popup_insert).SetVisible(false);
                       } 
                       popupMenu.Menu.FindItem(Resource.Id.popup_copy).SetVisible(false); 
                        
                    }
                    // Each branch that changes stored items calls GenerateMenu afterwards, because
                    // the on-screen widgets are rebuilt from the stored menu rather than updated
                    // in place.
                    popupMenu.MenuItemClick += (s, arg) =>
                    {
                        if (arg.Item.ItemId == Resource.Id.popup_nomenu)
                        {
                            activity.MenuDefining = false;
                            // Leaving definition mode replays the connection's last status so the
                            // regenerated tiles show live state at once.
                            if (activity is NeoActivity)
                            {
                                (activity as NeoActivity).OnStatus(Con.Site, Con.LastStatus);
                            }
                            activity.GenerateMenu(activity.CurrentPageNo); 
                        } else if (arg.Item.ItemId == Resource.Id.popup_edit || arg.Item.ItemId == Resource.Id.dodaj_imgbackground)
                        {
                            // The edit screen receives the tile's id and position rather than the
                            // object, so it works from the stored record.
                            var intent = new Intent(Context, typeof(WidgetEditActivity));
                            intent.PutExtra("widgetId", Item.Id);
                            intent.PutExtra("place", Item.Place);
                            intent.PutExtra("pageNo", Item.PageNo);
                            intent.PutExtra("column", Item.Column);
                            intent.PutExtra("row", Item.Row);
                            Context.StartActivity(intent); 
                        } else if (arg.Item.ItemId == Resource.Id.popup_delete)
                        {
                            Common.DeleteMenuItem(Item);
                            activity.GenerateMenu(activity.CurrentPageNo);
                        } else if (arg.Item.ItemId == Resource.Id.popup_cut)
                        {
                            // Cut removes the stored tile, then detaches the object: position -1
                            // and Id 0 mark it as not placed, so pasting later inserts it as a new
                            // record.
                            Common.DeleteMenuItem(Item);
                            Item.Column = -1;
                            Item.Row = -1;
                            Item.PageNo = -1;
                            Item.Id = 0;
                            activity.Clipboard = Item;
                            activity.GenerateMenu(activity.CurrentPageNo);
                        } else if (arg.Item.ItemId == Resource.Id.popup_insert)
                        {
                            // Paste moves the clipboard item to this slot's row and column on the
                            // current page and clears its Id so it is added as a new record.
                            if (activity.Clipboard != null)
                            {
                                activity.Clipboard.Column = Item.Column;
                                activity.Clipboard.Row = Item.Row;
                                activity.Clipboard.PageNo = activity.CurrentPageNo;
                                activity.Clipboard.Id = 0;
                                // A Type 0 slot occupies a record of its own, which is deleted
                                // first so the pasted item replaces it rather than sharing its
                                // position.
                                if (Item.Type == 0) 
                                {
                                    Database.Instance.DeleteMenuItem(Item.Id);
                                }
                                Common.AddMenuItem(activity.Clipboard);
                                activity.GenerateMenu(activity.CurrentPageNo);
                            }
                        } else if (arg.Item.ItemId == Resource.Id.popup_copy)
                        {
                            // Copy leaves the original stored; the clone is unplaced and passed
                            // through ResetMenuItem before it goes on the clipboard.
                            var widget = Item.Clone();
                            widget.Column = -1;
                            widget.Row = -1;
                            widget.PageNo = -1;
                            Common.ResetMenuItem(widget);
                            activity.Clipboard = widget;
                        } else if (arg.Item.ItemId == Resource.Id.popup_nextpage)
                        {
                           activity.NextPage();
                        } else if (arg.Item.ItemId == Resource.Id.popup_backpage)
                        {
                            activity.PrevPage();
                        }
                    };
                    // The caller's callback runs on every dismissal, whether or not a menu entry
                    // was chosen.
                    popupMenu.DismissEvent += (s, args) =>
                    {
                        dimissEvent?.Invoke();
                    };
                    popupMenu.Show();
                    return true;
                }
            }

            // Also reached when the context is not an IWidgetMenu or is not in definition mode.
            return false;
        }

        /// <summary>
        /// Builds an error callback bound to one activity for code that has no widget instance; it
        /// uses the static NeoActivity.Con instead of a widget's Con.
        /// </summary>
        public static Action<Exception> CreatetDefaultErrorHandler(Activity activity)
        {
            void HandleError(Exception ex)
            {

                // Each listener is created on first use by the ?? assignment and then reused for
                // later dialogs from the same handler.
                EventHandler<DialogClickEventArgs> okListener = null;
                EventHandler<DialogClickEventArgs> cancelListener = null;
                if (ex is NotLoggedException)
                {
                    activity.RunOnUiThread(() =>
                    {
                        new AlertDialog.Builder(activity)
                            .SetPositiveButton(activity.GetString(Resource.String.cancel),
                                okListener ?? (okListener = delegate
                                {
                                    // MainActivity is finished only when a connection existed; the
                                    // given activity is finished in every case.
                                    if (NeoActivity.Con != null)
                                    {
                                        NeoActivity.Con.Close(3);
                                        MainActivity.Instance.Finish();
                                    }

                                    activity.Finish();
                                })).SetMessage(string.Format(
                                activity.GetString(Resource.String.alarms_auto_access_failed_with_error),
                                ex.Message)).SetTitle(activity.GetString(Resource.String.widget_notlogged_title))
                            .Show();
                    });
                }
                else
                {
                    activity.RunOnUiThread(() =>
                    {
                        new AlertDialog.Builder(activity)
                            .SetPositiveButton(activity.GetString(Resource.String.cancel),
                                cancelListener ?? (cancelListener = delegate
                                {
                                    if (NeoActivity.Con != null)
                                    {
                                        NeoActivity.Con.Close(6);
                                        MainActivity.Instance.Finish();
                                    }
                                    activity.Finish();
                                })).SetMessage(
                                string.Format(activity.GetString(Resource.String.widget_connection_message), ex.Message))
                            .SetTitle(activity.GetString(Resource.String.auto_closee)).Show();
                    });
                }
            }
            return HandleError;
        }    
        
    }
}
