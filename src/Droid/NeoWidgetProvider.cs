/*
 * Drives home-screen widgets that each show and act on one stored menu item keyed by the widget
 * id. Update broadcasts redraw every widget, and each redraw attaches a tap PendingIntent that
 * returns to this receiver as ActionClick, carrying the widget id. OnReceive handles a tap
 * according to the stored desktop.widget.mode and the item's site and type, starting other
 * activities; ActionReconfigured redraws a single widget. A static clickTime shared by all widgets
 * separates a single tap, acted on after a 300 ms wait, from a double tap, which opens the item
 * editor instead. UpdateWidgetState picks the label and icon and pushes them to the widget
 * manager.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Widget;
using Java.Util.Concurrent;
using DraviNor.Model;

namespace DraviNor.Droid
{
    /// <summary>
    /// Registered as an unexported receiver with a filter for the standard widget update action and
    /// its provider description in the neodesktopwidget XML resource.
    /// </summary>
    [BroadcastReceiver(Label = "DraviNor", Exported = false)]
    [IntentFilter(new[] { AppWidgetManager.ActionAppwidgetUpdate })]
    [MetaData("android.appwidget.provider", Resource = "@xml/neodesktopwidget")]
    public class NeoWidgetProvider: AppWidgetProvider
    {
        // Action names compared with Intent.Action in OnReceive; ActionClick is the action
        // BuildPendingIntent stamps on every widget's tap intent.
        public static string ActionReconfigured = "NeoDesktopWidgetReconfigured";
        static string ActionClick = "NeoDesktopWidgetClicked";
        public static string ActionFire = "NeoDesktopFire";
        // Time of the last tap that started a delayed open. Being static, it is shared by all
        // widgets while the process lives; DateTime.MinValue marks that a double tap cancelled the
        // pending open.
        static DateTime clickTime = new DateTime();
        // Milliseconds used both as the longest gap that still counts as a double tap and as the
        // wait before a single tap acts.
        static int DoubleClickDelay = 300;

        // Redraws every id the system passes, wiring its tap intent first so the widget responds
        // even when no item is stored for it.
        public override void OnUpdate(Context context, AppWidgetManager appWidgetManager, int[] appWidgetIds)
        {
            // A single RemoteViews is reused for all ids; each pass sets the tap intent for its
            // own id before pushing it.
            var remoteViews = new RemoteViews(context.PackageName, Resource.Layout.neodesktopwidget);

            for (int i = 0, l = appWidgetIds.Length; i < l; ++i)
            {
                // Errors are caught per widget, so one failing id is logged and the loop goes on
                // to the next.
                try
                {
                    var appWidgetId = appWidgetIds[i];
                    Database.Instance.SaveLogItem(new Model.Beans.LogItem { Place = "NeoDesktopWidget.OnUpdate", Message = "WidgetId: " + appWidgetId.ToString(), Type = 5, Time = DateTime.Now });
                    remoteViews.SetOnClickPendingIntent(Resource.Id.ibIcon, BuildPendingIntent(context, appWidgetId, ActionClick));
                
                    // Null when no item is stored for this widget; UpdateWidgetState then shows a
                    // placeholder label.
                    var item = Database.Instance.GetMenuItemWidget(appWidgetId);
                    UpdateWidgetState(context, remoteViews, appWidgetId, item);
                }
                catch (Exception ex)
                {
                    Database.Instance.SaveLogItem(new Model.Beans.LogItem { Place = "NeoDesktopWidget.OnUpdate", Message = ex.Message, Type = Model.Beans.LogItem.TYPE_ERROR, Time = DateTime.Now });
                }
            }
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // The base AppWidgetProvider turns the standard update broadcast into the OnUpdate
            // call; the custom actions below are handled by this method.
            base.OnReceive(context, intent);

            System.Console.WriteLine("---------------Action: " + intent.Action);
            RemoteViews remoteViews = new RemoteViews(context.PackageName, Resource.Layout.neodesktopwidget);
            // The id travels as the extra set in BuildPendingIntent; it is 0 when the extra is
            // absent.
            int appWidgetId = intent.GetIntExtra("appWidgetId", 0);
            Database.Instance.SaveLogItem(new Model.Beans.LogItem { Place = "NeoDesktopWidget.OnReceive", Message = "WidgetId: " + appWidgetId.ToString(), Type = 5, Time = DateTime.Now });

            // Sent after a widget's item has been changed elsewhere: reloads that one item and
            // redraws only this widget.
            if (intent.Action == ActionReconfigured)
            {
                try
                {
                    var item = Database.Instance.GetMenuItemWidget(appWidgetId);
                    remoteViews.SetOnClickPendingIntent(Resource.Id.ibIcon, BuildPendingIntent(context, appWidgetId, ActionClick));
                    UpdateWidgetState(context, remoteViews, appWidgetId, item);
                }
                catch (Exception ex)
                {
                    Database.Instance.SaveLogItem(new Model.Beans.LogItem { Place = "NeoDesktopWidget.ActionReconfigured", Message = ex.Message, Type = Model.Beans.LogItem.TYPE_ERROR, Time = DateTime.Now });
                }
            }
            else if (intent.Action == ActionClick)
            {
                try
                {

                    // In widget mode 0 every tap opens the same screen with itemId -1, without
                    // looking up the item or redrawing the widget.
                    if (Database.Instance.GetIntParameter("desktop.widget.mode", 0) == 0)
                    {
                        var at = new Intent(context, typeof(NeoWidgetActivity));
                        at.PutExtra("itemId", -1);
                        at.SetFlags(ActivityFlags.NewTask);
                        context.StartActivity(at);
                    }
                    else
                    {
                        // In the other modes the stored item decides the action; a missing item is
                        // created as a placeholder first.
                        var item = Database.Instance.GetMenuItemWidget(appWidgetId);
                        if (item == null)
                        {
                            // The placeholder has Site 0, uses the widget id as its page number
                            // with column and row 0, and gets a matching page row, so later
                            // lookups find it and the next check sends the user to site selection.
                            item = new Model.Beans.MenuItem { Site = 0, Place = (int)PlaceType.DesktopWidget, PageNo = appWidgetId, Column = 0, Row = 0 };
                            Database.Instance.SaveMenuItem(item);
                            Database.Instance.SavePageItem(new Model.Beans.PageItem { Site = 0, Place = (int)PlaceType.DesktopWidget, No = appWidgetId });
                        }
                        // Site 0 means no site is chosen yet: the sites screen opens with this
                        // widget id and action 3.
                        if (item.Site == 0)
                        {
                            var at = new Intent(context, typeof(SitesActivity));
                            at.PutExtra("widgetId", appWidgetId);
                            at.PutExtra("action", 3);
                            at.SetFlags(ActivityFlags.NewTask);
                            context.StartActivity(at);
                        }
                        else
                        {
                            // Type 0 means no action is assigned: the editor opens at once,
                            // without the double-tap wait.
                            if (item.Type == 0)
                            {
                                StartWidgetEditActivity(context, item, appWidgetId);
                            }
                            else
                            {
                                if (intent.Action == ActionClick)
                                {
                                    // A tap more than 300 ms after the last recorded one starts
                                    // the delayed open. Example: tap at t=0 records 0 and
                                    // schedules a check at t=300; a second tap at t=200 falls in
                                    // the window, goes to the else branch, resets clickTime and
                                    // opens the editor, and the check at t=300 then finds MinValue
                                    // and does nothing.
                                    if (clickTime < DateTime.Now.AddMilliseconds(-DoubleClickDelay))
                                    {
                                        clickTime = DateTime.Now;
                                        // The task runs in the background and its result is
                                        // discarded; it captures the item and context read for
                                        // this tap.
                                        _ = Task.Factory.StartNew(() =>
                                            {
                                                Thread.Sleep(DoubleClickDelay);
                                                // MinValue here means a second tap arrived during
                                                // the sleep and already opened the editor.
                                                if (clickTime != DateTime.MinValue)
                                                {
                                                    if (item != null)
                                                        if (item.Type != 0 && item.Site > 0)
                                                        {
                                                            // Positive ids are stored items: type 94 opens the
                                                            // logs screen, type 41 opens messages with the site
                                                            // id, and any other type goes through the site check
                                                            // below.
                                                            if (item.Id > 0)
                                                            {
                                                                if (item.Type == 94)
                                                                {
                                                                    var at = new Intent(context, typeof(LogsActivity));
                                                                    at.PutExtra("itemId", item.Id);
                                                                    at.SetFlags(ActivityFlags.NewTask);
                                                                    context.StartActivity(at);
                                                                }
                                                                else if (item.Type == 41)
                                                                {
                                                                    var at = new Intent(context, typeof(MessagesActivity));
                                                                    at.PutExtra("itemId", item.Id);
                                                                    at.PutExtra("siteId", item.Site);
                                                                    at.SetFlags(ActivityFlags.NewTask);
                                                                    context.StartActivity(at);
                                                                }
                                                                else
                                                                {
                                                                    // The item's site is reloaded so a deleted site or a
                                                                    // code that is not 4 characters long is caught
                                                                    // before the action screen opens.
                                                                    var site = Database.Instance.GetSite(item.Site);
                                                                    if (site != null)
                                                                    {
                                                                        if (site.Code != null && site.Code.Length == 4)
                                                                        {
                                                                            // Valid site: the action screen gets the item's own
                                                                            // id.
                                                                            var at = new Intent(context, typeof(NeoWidgetActivity));
                                                                            at.PutExtra("itemId", item.Id);
                                                                            at.SetFlags(ActivityFlags.NewTask);
                                                                            context.StartActivity(at);
                                                                        }
                                                                        else
                                                                        {
                                                                            // The site code is null or not 4 characters long:
                                                                            // itemId -2 is passed together with the site name
                                                                            // for the action screen to show.
                                                                            var at = new Intent(context, typeof(NeoWidgetActivity));
                                                                            at.PutExtra("itemId", -2);
                                                                            at.PutExtra("siteName", site.Name);
                                                                            at.SetFlags(ActivityFlags.NewTask);
                                                                            context.StartActivity(at);
                                                                        }
                                                                    }
                                                                    else
                                                                    {
                                                                        // The item points at a site that is no longer
                                                                        // stored: itemId -3.
                                                                        var at = new Intent(context, typeof(NeoWidgetActivity));
                                                                        at.PutExtra("itemId", -3);
                                                                        at.SetFlags(ActivityFlags.NewTask);
                                                                        context.StartActivity(at);
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Non-positive ids: -1 is passed on unchanged, any
                                                                // other value becomes -4.
                                                                if (item.Id == -1)
                                                                {
                                                                    var at = new Intent(context, typeof(NeoWidgetActivity));
                                                                    at.PutExtra("itemId", -1);
                                                                    at.SetFlags(ActivityFlags.NewTask);
                                                                    context.StartActivity(at);
                                                                }
                                                                else
                                                                {
                                                                    var at = new Intent(context, typeof(NeoWidgetActivity));
                                                                    at.PutExtra("itemId", -4);
                                                                    at.SetFlags(ActivityFlags.NewTask);
                                                                    context.StartActivity(at);
                                                                }
                                                            }
                                                        }
                                                }
                                            });
                                    }
                                    else
                                    {
                                        // Second tap inside the window: resetting to MinValue
                                        // cancels the pending open, and the next tap counts as a
                                        // first tap again because MinValue is always older than
                                        // the window.
                                        clickTime = DateTime.MinValue;
                                        StartWidgetEditActivity(context, item, appWidgetId);
                                    }
                                }
                            }
                        }

                        // Rewires the tap intent and redraws after every non-zero-mode tap, so a
                        // newly stored placeholder item shows up on the widget.
                        remoteViews.SetOnClickPendingIntent(Resource.Id.ibIcon, BuildPendingIntent(context, appWidgetId, ActionClick));
                        UpdateWidgetState(context, remoteViews, appWidgetId, item);
                    }
                }
                catch (Exception ex)
                {
                    Database.Instance.SaveLogItem(new Model.Beans.LogItem { Place = "NeoDesktopWidget.ActionClick", Message = ex.Message, Type = Model.Beans.LogItem.TYPE_ERROR, Time = DateTime.Now });
                }
            }
        }

        // Passes the item's own id as widgetId and the home-screen widget id as both pageNo and
        // desktopWidgetId, with column and row 0, matching how placeholder items are keyed.
        static private void StartWidgetEditActivity(Context context, Model.Beans.MenuItem item, int appWidgetId)
        {
            var ineo = new Intent(context, typeof(WidgetEditActivity));
            ineo.PutExtra("widgetId", item.Id);
            ineo.PutExtra("siteId", item.Site);
            ineo.PutExtra("place", (int)PlaceType.DesktopWidget);
            ineo.PutExtra("pageNo", appWidgetId); // widget id
            ineo.PutExtra("column", 0);
            ineo.PutExtra("row", 0);
            ineo.PutExtra("desktopWidgetId", appWidgetId);
            ineo.SetFlags(ActivityFlags.NewTask);
            context.StartActivity(ineo);
        }

        // Builds the explicit broadcast back to this receiver that a widget fires on tap, carrying
        // the widget id and the given action.
        static public PendingIntent BuildPendingIntent(Context context, int appWidgetId, string action)
        {
            Intent intent = new Intent(context, typeof(NeoWidgetProvider));
            intent.PutExtra("appWidgetId", appWidgetId);
            intent.SetAction(action);

            // The widget id is also the request code, so widgets get separate PendingIntents
            // instead of sharing one whose extras would be overwritten; Immutable keeps the
            // intent's content fixed.
            return PendingIntent.GetBroadcast(context, appWidgetId, intent, PendingIntentFlags.Immutable);
        }

        // With an item, shows its name in white and picks the icon by item type; without one,
        // shows a placeholder label. Then pushes the views to this widget id.
        private void UpdateWidgetState(Context context, RemoteViews remoteViews, int appWidgetId, Model.Beans.MenuItem item)
        {
            if (item != null)
            {
                remoteViews.SetTextViewText(Resource.Id.widget_text, item.Name);
                remoteViews.SetTextColor(Resource.Id.widget_text, Android.Graphics.Color.White);

                // When an Image is stored it is converted to an index into that widget type's
                // Icons, and Item3 of that entry is the drawable; e.g. Image "2" uses
                // Icons[2].Item3. Otherwise each type has a fixed default drawable. A non-numeric
                // value or an out-of-range index throws, and the caller's try block logs it.
                switch (item.Type)
                {
                    case 1:
                        if (item.Image != null)
                        {
                            int index = Convert.ToInt32(item.Image);
                            Widgets.ArmWidget widget = new Widgets.ArmWidget(context, item);
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, widget.Icons[index].Item3);
                        }
                        else
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, Resource.Drawable.arm_process);
                        break;
                    case 2:
                        if (item.Image != null)
                        {
                            int index = Convert.ToInt32(item.Image);
                            Widgets.ArmNightWidget widget = new Widgets.ArmNightWidget(context, item);
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, widget.Icons[index].Item3);
                        }
                        else
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, Resource.Drawable.stay_arm_process);
                        break;
                    case 3:
                        if (item.Image != null)
                        {
                            int index = Convert.ToInt32(item.Image);
                            Widgets.DisarmWidget widget = new Widgets.DisarmWidget(context, item);
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, widget.Icons[index].Item3);
                        }
                        else
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, Resource.Drawable.disarm_process);
                        break;
                   case 33:
                        if (item.Image != null)
                        {
                            int index = Convert.ToInt32(item.Image);
                            Widgets.WicketWidget widget = new Widgets.WicketWidget(context, item);
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, widget.Icons[index].Item3);
                        }
                        else
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, Resource.Drawable.wicket_open);
                        break;
                   case 93:
                        if (item.Image != null)
                        {
                            int index = Convert.ToInt32(item.Image);
                            Widgets.RollerShutterWidget widget = new Widgets.RollerShutterWidget(context, item);
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, widget.Icons[index].Item3);
                        }
                        else
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, Resource.Drawable.roller_process);
                        break;
                    case 38:
                        if (item.Image != null)
                        {
                            int index = Convert.ToInt32(item.Image);
                            Widgets.FireWidget widget = new Widgets.FireWidget(context, item);
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, widget.Icons[index].Item3);
                        }
                        else
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, Resource.Drawable.fire_quit);
                        break;
                    case 39:
                        if (item.Image != null)
                        {
                            int index = Convert.ToInt32(item.Image);
                            Widgets.PanicWidget widget = new Widgets.PanicWidget(context, item);
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, widget.Icons[index].Item3);
                        }
                        else
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, Resource.Drawable.panic_quit);
                        break;
                   case 34:
                        if (item.Image != null)
                        {
                            int index = Convert.ToInt32(item.Image);
                            Widgets.OutputGroupOnWidget widget = new Widgets.OutputGroupOnWidget(context, item);
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, widget.Icons[index].Item3);
                        }
                        else
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, Resource.Drawable.outgroup_on);
                        break;
                    case 35:
                        if (item.Image != null)
                        {
                            int index = Convert.ToInt32(item.Image);
                            Widgets.OutputGroupOffWidget widget = new Widgets.OutputGroupOffWidget(context, item);
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, widget.Icons[index].Item3);
                        }
                        else
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, Resource.Drawable.outgroup_off);
                        break;
                    case 98:
                        if (item.Image != null)
                        {
                            int index = Convert.ToInt32(item.Image);
                            Widgets.MacroWidget widget = new Widgets.MacroWidget(context, item);
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, widget.Icons[index].Item3);
                        }
                        else
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, Resource.Drawable.macro);
                        break;
                    case 94:
                        if (item.Image != null)
                        {
                            int index = Convert.ToInt32(item.Image);
                            Widgets.LogsWidget widget = new Widgets.LogsWidget(context, item);
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, widget.Icons[index].Item3);
                        }
                        else
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, Resource.Drawable.system_logs);
                        break;
                    case 41:
                        if (item.Image != null)
                        {
                            int index = Convert.ToInt32(item.Image);
                            Widgets.MessagesWidget widget = new Widgets.MessagesWidget(context, item);
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, widget.Icons[index].Item3);
                        }
                        else
                            remoteViews.SetImageViewResource(Resource.Id.ibIcon, Resource.Drawable.system_messages);
                        break;
                    // Any type not listed above gets the no_widget icon, whatever Image holds.
                    default:
                        remoteViews.SetImageViewResource(Resource.Id.ibIcon, Resource.Drawable.no_widget);
                        break;
                }


            }
            else
            {
                // Only the label is set here; the icon keeps whatever the RemoteViews already
                // holds.
                remoteViews.SetTextViewText(Resource.Id.widget_text, "DraviNor widget");
                remoteViews.SetTextColor(Resource.Id.widget_text, Android.Graphics.Color.White);
            }
            // Nothing reaches the home screen until this call replaces the widget's views.
            AppWidgetManager.GetInstance(context).UpdateAppWidget(appWidgetId, remoteViews);
        }
    }

}
