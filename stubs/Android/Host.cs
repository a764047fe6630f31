// Stand-in for Android (Mono.Android): the system side that a device would provide, for the
// launcher and the tests. Not Android API: it starts the app as Android does, runs user actions on
// the UI thread, shows what is on screen, and delivers what comes from outside (broadcasts, SMS,
// push messages, scanned codes, results of other apps). What a person would see or hear goes to
// Output as lines starting with a tag ("[toast] ...", "[intent] ...", "[notification 1] ...").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
    public static class AndroidHost
    {
        static readonly object printGate = new object();
        static string storage, packageName;
        static int widgetIds;

        /// <summary>Where toasts, notifications, speech, tones, intents to other apps and crashes are written.</summary>
        public static TextWriter Output { get; set; } = Console.Out;

        /// <summary>Where Android.Util.Log lines go (nowhere by default).</summary>
        public static TextWriter Log { get; set; }

        /// <summary>The app's res folder (layout/, menu/, values/); default AppContext.BaseDirectory/Resources.</summary>
        public static string ResourcesDirectory { get; set; }

        /// <summary>The folder that stands for external storage; default $HOME/sdcard.</summary>
        public static string StorageDirectory
        {
            get => storage ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "sdcard");
            set => storage = value;
        }

        public static string PackageName
        {
            get => packageName ?? ActivityStack.AppAssembly?.GetName().Name.ToLowerInvariant() ?? "app";
            set => packageName = value;
        }

        /// <summary>Actions of implicit intents that other apps take; others throw ActivityNotFoundException.</summary>
        public static ISet<string> ExternalActions { get; } = new HashSet<string> { Intent.ActionView, Intent.ActionSend, Intent.ActionSendto, Intent.ActionDial, Intent.ActionCall, Intent.ActionChooser, Android.Speech.RecognizerIntent.ActionRecognizeSpeech };

        /// <summary>The phone's Wi-Fi address, in 127.0.0.0/8 so LAN searches stay on this machine; null when Wi-Fi is off.</summary>
        public static string WifiAddress { get; set; } = "127.0.0.1";

        /// <summary>Exceptions that escaped work on the UI thread (the app would have crashed).</summary>
        public static List<Exception> Crashes { get; } = new List<Exception>();

        internal static void Print(string line)
        {
            lock (printGate)
                Output?.WriteLine(line);
        }

        internal static void ReportCrash(Exception e)
        {
            lock (Crashes)
                Crashes.Add(e);
            Print("[crash] " + e);
        }

        /// <summary>Creates the [Application] class of the assembly, runs OnCreate, then starts the MainLauncher activity.</summary>
        public static Application StartApp(Assembly app)
        {
            ActivityStack.AppAssembly = app;
            AppResources.Reset();
            var type = ActivityStack.AppTypes().FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.IsDefined(typeof(ApplicationAttribute), false));
            Run(() =>
            {
                ActivityStack.App = type == null ? new Application() : (Application)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
                ActivityStack.App.OnCreate();
            });
            var launcher = ActivityStack.AppTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && (t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher ?? false));
            if (launcher != null)
                StartActivity(new Intent(ActivityStack.App, launcher).SetAction(Intent.ActionMain).AddFlags(ActivityFlags.NewTask));
            WaitForIdle();
            return ActivityStack.App;
        }

        /// <summary>Starts an activity as the activity manager does (e.g. one named with Intent.SetComponent).</summary>
        public static void StartActivity(Intent intent)
        {
            ActivityStack.StartActivity(intent, -1, null);
            WaitForIdle();
        }

        /// <summary>Runs on the UI thread and waits for it; rethrows what the action throws.</summary>
        public static void Run(Action action) => UiThread.Run(action);

        public static T Run<T>(Func<T> func)
        {
            T result = default;
            UiThread.Run(() => result = func());
            return result;
        }

        /// <summary>Waits until the UI thread has no queued work; false on time-out.</summary>
        public static bool WaitForIdle(int timeoutMs = 10000) => UiThread.WaitIdle(timeoutMs);

        public static Activity TopActivity => ActivityStack.Top;

        public static IReadOnlyList<Activity> Activities
        {
            get
            {
                lock (ActivityStack.Stack)
                    return ActivityStack.Stack.ToList();
            }
        }

        /// <summary>The activity's content frame (android.R.id.content), holding what SetContentView set.</summary>
        public static ViewGroup ContentView(Activity activity) => activity.Window is Window w ? (ViewGroup)w.FindViewById(Android.Resource.Id.Content) : null;

        /// <summary>The options menu the top activity created (null if none).</summary>
        public static MenuBuilder OptionsMenu => TopActivity?.OptionsMenu;

        /// <summary>Shown windows over the top activity (its dialogs and popups, and those of no activity), the last on top.</summary>
        static List<object> Windows()
        {
            var top = TopActivity;
            lock (WindowStack.Windows)
                return WindowStack.Windows.Where(w => (w is Dialog d ? d.Owner : ((PopupMenu)w).Owner) is Activity owner ? owner == top : true).ToList();
        }

        /// <summary>Shown dialogs over the top activity, the last on top.</summary>
        public static IReadOnlyList<Dialog> Dialogs => Windows().OfType<Dialog>().ToList();

        /// <summary>Shown popup menus over the top activity, the last on top.</summary>
        public static IReadOnlyList<PopupMenu> PopupMenus => Windows().OfType<PopupMenu>().ToList();

        /// <summary>The content of what is on top: the last shown dialog, else the top activity.</summary>
        public static View TopView
        {
            get
            {
                var dialog = Dialogs.LastOrDefault();
                if (dialog != null)
                    return dialog.Window.DecorView;
                var activity = TopActivity;
                return activity == null ? null : ContentView(activity);
            }
        }

        /// <summary>The view and all below it, list rows included.</summary>
        public static IEnumerable<View> Descendants(View root)
        {
            if (root == null)
                yield break;
            yield return root;
            if (root is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    foreach (var view in Descendants(group.GetChildAt(i)))
                        yield return view;
        }

        /// <summary>The name of a resource id (view ids, drawables ...), "android:name" for framework ids.</summary>
        public static string IdName(int id) => AppResources.IdName(id);

        /// <summary>A visible view in the top window with that id name.</summary>
        public static View FindView(string idName) => Run(() => Descendants(TopView).FirstOrDefault(v => v.Id != -1 && IdName(v.Id) == idName && Shown(v)));

        /// <summary>A visible view in the top window whose text is that text.</summary>
        public static View FindViewByText(string text) => Run(() => Descendants(TopView).FirstOrDefault(v => v is TextView t && t.Text == text && Shown(v)));

        /// <summary>Whether the view and all its parents are visible.</summary>
        public static bool Shown(View view)
        {
            for (var v = view; v != null; v = v.Parent as View)
                if (v.Visibility != ViewStates.Visible)
                    return false;
            return true;
        }

        static MotionEvent Event(MotionEventActions action, float x, float y, long down, View target)
        {
            var e = MotionEvent.Obtain(down, Environment.TickCount64, action, x, y, 0);
            e.Target = target;
            return e;
        }

        /// <summary>A finger tap: down and up through the top activity to the view (Touch handlers, then click, or a list's item click).</summary>
        public static bool Click(View view) => Touch(view, 30);

        /// <summary>A finger held on the view for holdMs, then lifted: as Click, the view's Touch handlers tell a tap from a long press.</summary>
        public static bool Touch(View view, int holdMs)
        {
            if (!Shown(view))
                return false;
            long down = Environment.TickCount64;
            var activity = TopActivity;
            bool handled = Run(() => activity?.DispatchTouchEvent(Event(MotionEventActions.Down, 10, 10, down, view)) ?? View.Deliver(Event(MotionEventActions.Down, 10, 10, down, view)));
            Thread.Sleep(holdMs);
            Run(() => activity?.DispatchTouchEvent(Event(MotionEventActions.Up, 10, 10, down, view)) ?? View.Deliver(Event(MotionEventActions.Up, 10, 10, down, view)));
            WaitForIdle();
            return handled;
        }

        /// <summary>A long press: the view's (or its parents') long-click handling, or a list's item long click.</summary>
        public static bool LongClick(View view)
        {
            bool handled = Run(() =>
            {
                for (var v = view; v != null; v = v.Parent as View)
                {
                    if (v.PerformLongClick())
                        return true;
                    if (v.Parent is AdapterView list)
                        return list.PerformItemLongClick(v, list.PositionOf(v), list.GetItemIdAtPosition(list.PositionOf(v)));
                }
                return false;
            });
            WaitForIdle();
            return handled;
        }

        /// <summary>A swipe across the top activity (right to left when toLeft).</summary>
        public static void Swipe(bool toLeft)
        {
            var activity = TopActivity;
            if (activity == null)
                return;
            long down = Environment.TickCount64;
            float from = toLeft ? 900 : 100, to = toLeft ? 100 : 900;
            Run(() => activity.DispatchTouchEvent(Event(MotionEventActions.Down, from, 900, down, null)));
            Thread.Sleep(20);
            Run(() => activity.DispatchTouchEvent(Event(MotionEventActions.Move, (from + to) / 2, 900, down, null)));
            Thread.Sleep(20);
            Run(() => activity.DispatchTouchEvent(Event(MotionEventActions.Up, to, 900, down, null)));
            WaitForIdle();
        }

        /// <summary>Types into a text field: as key presses where the app listens to keys (paced as a person types), else sets the text.</summary>
        public static void Type(View view, string text)
        {
            if (!view.Enabled || !Shown(view))
                return;
            if (!view.HasKeyHandler)
            {
                Run(() => ((TextView)view).Text = text);
                WaitForIdle();
                return;
            }
            foreach (var c in text)
            {
                Thread.Sleep(80);
                Key(view, KeyEvent.For(c));
            }
        }

        /// <summary>A key pressed and released on a view; the release is lost if the press closed its window.</summary>
        public static void Key(View view, Keycode key)
        {
            Run(() => view.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, key)));
            Run(() =>
            {
                var root = view.RootView;
                if (Dialogs.Any(d => d.Window.DecorView == root) || TopActivity?.Window.DecorView == root)
                    view.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, key));
            });
            WaitForIdle();
        }

        /// <summary>The back key: ends another app's screen, closes a popup or a cancelable dialog, else goes to the top activity.</summary>
        public static void Back()
        {
            if (OtherApps.Return(Result.Canceled, null))
            {
                WaitForIdle();
                return;
            }
            Run(() =>
            {
                var top = Windows().LastOrDefault();
                if (top is PopupMenu popup)
                    popup.Dismiss();
                else if (top is Dialog dialog)
                {
                    if (dialog.Cancelable)
                        dialog.Cancel();
                }
                else if (TopActivity is Activity activity)
                {
                    activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Down, Keycode.Back));
                    activity.DispatchKeyEvent(new KeyEvent(KeyEventActions.Up, Keycode.Back));
                }
            });
            WaitForIdle();
        }

        /// <summary>Presses a menu item: of the shown popup menu, else of the top activity's options menu (Android.Resource.Id.Home is the up button).</summary>
        public static bool PressMenuItem(int itemId)
        {
            bool pressed = Run(() =>
            {
                if (PopupMenus.LastOrDefault() is PopupMenu popup)
                {
                    var item = popup.Menu.FindItem(itemId);
                    if (item == null || !item.IsVisible || !item.IsEnabled)
                        return false;
                    popup.Press(item);
                    return true;
                }
                var activity = TopActivity;
                if (activity == null)
                    return false;
                var menuItem = itemId == Android.Resource.Id.Home ? new MenuItemImpl(itemId, "up") : activity.OptionsMenu?.FindItem(itemId);
                if (menuItem == null || !menuItem.IsVisible || !menuItem.IsEnabled)
                    return false;
                activity.SelectMenuItem(menuItem);
                return true;
            });
            WaitForIdle();
            return pressed;
        }

        /// <summary>Delivers a broadcast to the receivers the app declares for its action (or the one it names).</summary>
        public static int SendBroadcast(Intent intent)
        {
            int count = ActivityStack.SendBroadcast(intent);
            WaitForIdle();
            return count;
        }

        /// <summary>An incoming SMS (SMS_RECEIVED with the message in its "pdus" extra).</summary>
        public static int DeliverSms(string from, string body)
        {
            var intent = new Intent(Android.Provider.Telephony.Sms.Intents.SmsReceivedAction);
            intent.Put("pdus", new[] { Android.Telephony.SmsMessage.Pdu(from, body) });
            intent.PutExtra("format", "3gpp");
            return SendBroadcast(intent);
        }

        /// <summary>A push message for the app's FirebaseMessagingService (OnMessageReceived runs on this thread, a worker as on Android).</summary>
        public static void DeliverPush(IDictionary<string, string> data, string title, string body, string from = "push-sender")
        {
            var type = ActivityStack.AppTypes().FirstOrDefault(t => typeof(Firebase.Messaging.FirebaseMessagingService).IsAssignableFrom(t) && !t.IsAbstract)
                ?? throw new InvalidOperationException("the app has no FirebaseMessagingService");
            var service = Run(() => (Firebase.Messaging.FirebaseMessagingService)ActivityStack.GetService(type));
            service.OnMessageReceived(new Firebase.Messaging.RemoteMessage(from, data, title, body));
            WaitForIdle();
        }

        /// <summary>The code the camera sees: ends a waiting scan, or waits for the next.</summary>
        public static void QueueScan(string text)
        {
            ZXing.Mobile.MobileBarcodeScanner.Give(text);
            WaitForIdle();
        }

        /// <summary>The result of another app started for a result (see ExternalActions); false if none waits.</summary>
        public static bool DeliverActivityResult(Result result, Intent data)
        {
            bool delivered = OtherApps.Return(result, data);
            WaitForIdle();
            return delivered;
        }

        /// <summary>What the speech recognizer heard: the result (RecognizerIntent's results extra) of the recognizer the app started; false if none waits.</summary>
        public static bool DeliverSpeech(string phrase) =>
            DeliverActivityResult(Result.Ok, new Intent().PutStringArrayListExtra(Android.Speech.RecognizerIntent.ExtraResults, new List<string> { phrase }));

        /// <summary>Places a home-screen widget of that provider and sends it APPWIDGET_UPDATE; returns its id.</summary>
        public static int PlaceWidget(Type provider)
        {
            int id = Interlocked.Increment(ref widgetIds);
            lock (AppWidgetManager.Placed)
                AppWidgetManager.Placed[id] = provider;
            SendBroadcast(new Intent(ActivityStack.App, provider).SetAction(AppWidgetManager.ActionAppwidgetUpdate).PutExtra(AppWidgetManager.ExtraAppwidgetIds, new[] { id }));
            return id;
        }

        /// <summary>The views a widget shows now (null before its first update).</summary>
        public static RemoteViews Widget(int appWidgetId)
        {
            lock (AppWidgetManager.Placed)
                return AppWidgetManager.Views.TryGetValue(appWidgetId, out var views) ? views : null;
        }

        /// <summary>The ids of a widget's views that take a tap (none before its first update).</summary>
        public static IReadOnlyList<int> WidgetClickViews(int appWidgetId) => Widget(appWidgetId)?.Clicks.Keys.ToList() ?? new List<int>();

        /// <summary>A tap on a widget's view: sends its click PendingIntent.</summary>
        public static bool ClickWidget(int appWidgetId, int viewId)
        {
            var views = Widget(appWidgetId);
            if (views == null || !views.Clicks.TryGetValue(viewId, out var pending))
                return false;
            pending.Send();
            WaitForIdle();
            return true;
        }

        /// <summary>Test hook: the store then holds this purchase. Nothing else makes one.</summary>
        public static void AddPurchase(string productId, Plugin.InAppBilling.ItemType type)
        {
            lock (Plugin.InAppBilling.CrossInAppBilling.Purchases)
                Plugin.InAppBilling.CrossInAppBilling.Purchases.Add(Tuple.Create(type, new Plugin.InAppBilling.InAppBillingPurchase
                {
                    ProductId = productId,
                    PurchaseToken = Guid.NewGuid().ToString("N"),
                    State = Plugin.InAppBilling.PurchaseState.Purchased,
                    TransactionDateUtc = DateTime.UtcNow,
                    IsAcknowledged = true
                }));
        }

        /// <summary>Ends every activity, dialog and service and forgets what came from outside, for the next test.</summary>
        public static void Reset()
        {
            ActivityStack.FinishAll();
            WaitForIdle();
            Run(() =>
            {
                List<object> all;
                lock (WindowStack.Windows)
                    all = WindowStack.Windows.ToList();
                foreach (var window in all)
                    (window as Dialog)?.Dismiss();
                lock (WindowStack.Windows)
                    WindowStack.Windows.Clear();
                foreach (var service in ActivityStack.Services.Values.ToList())
                    service.OnDestroy();
                ActivityStack.Services.Clear();
                ActivityStack.Landscape = false;
            });
            OtherApps.Waiting = null;
            lock (ZXing.Mobile.MobileBarcodeScanner.Codes)
            {
                ZXing.Mobile.MobileBarcodeScanner.Codes.Clear();
                ZXing.Mobile.MobileBarcodeScanner.Waiting = null;
            }
            lock (NotificationManager.Posted)
                NotificationManager.Posted.Clear();
            lock (Plugin.InAppBilling.CrossInAppBilling.Purchases)
                Plugin.InAppBilling.CrossInAppBilling.Purchases.Clear();
            lock (AppWidgetManager.Placed)
            {
                AppWidgetManager.Placed.Clear();
                AppWidgetManager.Views.Clear();
            }
            lock (Crashes)
                Crashes.Clear();
            WifiAddress = "127.0.0.1";
        }
    }
}
