// Stand-in for Android (Mono.Android): Android.App (activities, application, services, dialogs,
// notifications, manifest attributes).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1
    }

    public class Activity : ContextThemeWrapper
    {
        internal bool Started, Resumed, Stopped, Destroyed, WindowAttached;
        internal Activity ResultTarget;
        internal int RequestCode = -1;
        internal readonly List<Tuple<int, Result, Intent>> PendingResults = new List<Tuple<int, Result, Intent>>();
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal MenuBuilder OptionsMenu;
        internal ScreenOrientation Orientation;
        readonly Window window;
        readonly ActionBar actionBar;
        string title;

        public Activity()
        {
            window = new Window(this, this);
            actionBar = new ActionBar();
            var attribute = (ActivityAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ActivityAttribute));
            Orientation = attribute?.ScreenOrientation ?? ScreenOrientation.Unspecified;
            title = attribute?.Label != null ? Android.Content.Res.AppResources.Label(attribute.Label) : AndroidHost.PackageName;
            actionBar.Title = title;
        }

        public virtual Intent Intent { get; set; }

        public virtual Application Application => (Application)Application.Context;

        public virtual Window Window => window;

        public virtual ActionBar ActionBar => actionBar;

        public virtual bool IsFinishing { get; internal set; }

        public virtual string Title
        {
            get => title;
            set
            {
                title = value;
                window.SetTitle(value);
            }
        }

        public virtual LayoutInflater LayoutInflater => new LayoutInflater(this);

        public virtual MenuInflater MenuInflater => new MenuInflater(this);

        public virtual View CurrentFocus => View.FocusIn(window.DecorView);

        /// <summary>Starts at the manifest value; a change of the display orientation re-creates the activity.</summary>
        public virtual ScreenOrientation RequestedOrientation
        {
            get => Orientation;
            set
            {
                Orientation = value;
                if (ActivityStack.ApplyOrientation(value) && Started && !IsFinishing && !Destroyed)
                    UiThread.Post(() => ActivityStack.Recreate(this));
            }
        }

        public void RunOnUiThread(Action action)
        {
            if (UiThread.IsCurrent)
                action();
            else
                UiThread.Post(action);
        }

        public virtual void SetContentView(int layoutResID)
        {
            window.ContentParent.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, window.ContentParent, true);
        }

        /// <summary>Searches the window, then the action-bar items of the options menu.</summary>
        public virtual View FindViewById(int id) => window.FindViewById(id) ?? OptionsMenu?.ActionView(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public virtual void Finish()
        {
            ActivityStack.Finish(this);
        }

        public virtual void FinishAffinity()
        {
            ActivityStack.FinishAll();
        }

        public virtual void FinishAndRemoveTask()
        {
            ActivityStack.FinishAll();
        }

        public virtual void StartActivityForResult(Intent intent, int requestCode)
        {
            ActivityStack.StartActivity(intent, requestCode, this);
        }

        public void SetResult(Result resultCode)
        {
            SetResult(resultCode, null);
        }

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e)
        {
            if (keyCode != Keycode.Back)
                return false;
            OnBackPressed();
            return true;
        }

        public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;

        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            var focus = CurrentFocus;
            if (focus != null && focus.DispatchKeyEvent(e))
                return true;
            return e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);
        }

        /// <summary>Hands the event to the view it was aimed at (the host sets it), then to OnTouchEvent.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent ev)
        {
            return View.Deliver(ev) || OnTouchEvent(ev);
        }

        public virtual bool OnTouchEvent(MotionEvent e) => false;

        public virtual void RequestPermissions(string[] permissions, int requestCode)
        {
            UiThread.Post(() => OnRequestPermissionsResult(requestCode, permissions, permissions.Select(p => Permission.Granted).ToArray()));
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
        }

        public virtual void SetFinishOnTouchOutside(bool finish)
        {
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        public virtual void OnCreate(Bundle savedInstanceState, PersistableBundle persistentState)
        {
            OnCreate(savedInstanceState);
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
        }

        public virtual void OnAttachedToWindow()
        {
        }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;

        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;

        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

        internal void PerformCreate(Bundle state) => OnCreate(state);

        internal void PerformStart()
        {
            if (Stopped)
                OnRestart();
            OnStart();
            Started = true;
            Stopped = false;
        }

        internal void PerformResume()
        {
            ActivityStack.ApplyOrientation(Orientation);
            foreach (var r in PendingResults.ToList())
                OnActivityResult(r.Item1, r.Item2, r.Item3);
            PendingResults.Clear();
            OnResume();
            Resumed = true;
            if (!WindowAttached && !IsFinishing)
            {
                WindowAttached = true;
                OnAttachedToWindow();
                CreateOptionsMenu();
            }
        }

        internal void PerformPause()
        {
            OnPause();
            Resumed = false;
        }

        internal void PerformStop()
        {
            OnStop();
            Stopped = true;
        }

        internal void PerformDestroy()
        {
            OnDestroy();
            Destroyed = true;
            WindowStack.RemoveOwnedBy(this);
        }

        internal void PerformNewIntent(Intent intent) => OnNewIntent(intent);

        internal void CreateOptionsMenu()
        {
            var menu = new MenuBuilder(this);
            OptionsMenu = OnCreateOptionsMenu(menu) && OnPrepareOptionsMenu(menu) ? menu : null;
        }

        /// <summary>A press of an options-menu item (or of the action bar's up button).</summary>
        internal bool SelectMenuItem(IMenuItem item) => OnOptionsItemSelected(item);
    }

    /// <summary>The activity manager: the task's activity stack, services and broadcast delivery.</summary>
    internal static class ActivityStack
    {
        internal static readonly List<Activity> Stack = new List<Activity>();
        internal static readonly Dictionary<Type, Service> Services = new Dictionary<Type, Service>();
        internal static Application App;
        internal static System.Reflection.Assembly AppAssembly;
        internal static bool Landscape;
        static int startId;

        internal static Activity Top
        {
            get
            {
                lock (Stack)
                    return Stack.Count > 0 ? Stack[Stack.Count - 1] : null;
            }
        }

        /// <summary>An app class by full name, short name or manifest name ([Activity(Name = ...)]).</summary>
        internal static Type FindAppType(string name) => name == null ? null : AppTypes().FirstOrDefault(t =>
            t.FullName == name || t.Name == name || (Attribute.GetCustomAttribute(t, typeof(ActivityAttribute)) as ActivityAttribute)?.Name == name);

        internal static IEnumerable<Type> AppTypes()
        {
            if (AppAssembly == null)
                return Enumerable.Empty<Type>();
            try
            {
                return AppAssembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        internal static void StartActivity(Intent intent, int requestCode, Activity caller)
        {
            var type = intent.ComponentType ?? (intent.Component == null ? Resolve(intent) : null);
            if (type != null && typeof(Activity).IsAssignableFrom(type))
            {
                var copy = new Intent(intent) { ComponentType = type };
                UiThread.Post(() => Launch(copy, requestCode, caller));
                return;
            }
            OtherApps.Take(intent, requestCode, caller);
        }

        /// <summary>The app activity with an intent filter that takes this implicit intent, as the package manager resolves it; null if none.</summary>
        static Type Resolve(Intent intent) => AppTypes().FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t)
            && Attribute.GetCustomAttributes(t, typeof(IntentFilterAttribute)).Cast<IntentFilterAttribute>().Any(f => f.Matches(intent)));

        static void Launch(Intent intent, int requestCode, Activity caller)
        {
            var type = intent.ComponentType;
            var flags = intent.Flags;
            Activity existing;
            lock (Stack)
                existing = Stack.LastOrDefault(a => a.GetType() == type && !a.IsFinishing);
            if (existing != null && (flags & ActivityFlags.ClearTop) != 0)
            {
                foreach (var above in Stack.Skip(Stack.IndexOf(existing) + 1).Reverse().ToList())
                    Remove(above, false);
                if ((flags & ActivityFlags.SingleTop) != 0)
                {
                    ResumeTop(existing, intent);
                    return;
                }
                Remove(existing, false);
            }
            else if (existing != null && existing == Top && (flags & ActivityFlags.SingleTop) != 0)
            {
                existing.PerformPause();
                ResumeTop(existing, intent);
                return;
            }
            var previous = Top;
            var activity = (Activity)Activator.CreateInstance(type, true);
            activity.Intent = intent;
            activity.RequestCode = requestCode;
            activity.ResultTarget = requestCode >= 0 ? caller : null;
            lock (Stack)
                Stack.Add(activity);
            if (previous != null && previous.Resumed)
                previous.PerformPause();
            ApplyOrientation(activity.Orientation);
            activity.PerformCreate(null);
            if (!activity.IsFinishing)
            {
                activity.PerformStart();
                activity.PerformResume();
            }
            if (previous != null && previous.Started && !previous.Stopped && Top != previous)
                previous.PerformStop();
        }

        static void ResumeTop(Activity activity, Intent intent)
        {
            activity.Intent = intent;
            activity.PerformNewIntent(intent);
            if (activity.Stopped)
                activity.PerformStart();
            if (!activity.Resumed)
                activity.PerformResume();
        }

        internal static void Finish(Activity activity)
        {
            if (activity.IsFinishing)
                return;
            activity.IsFinishing = true;
            UiThread.Post(() => Remove(activity, true));
        }

        internal static void FinishAll()
        {
            foreach (var activity in Stack.ToList())
                activity.IsFinishing = true;
            UiThread.Post(() =>
            {
                foreach (var activity in Stack.AsEnumerable().Reverse().ToList())
                    Remove(activity, false);
            });
        }

        /// <summary>Pauses, stops and destroys an activity; the one below resumes with any result.</summary>
        static void Remove(Activity activity, bool resumeNext)
        {
            if (activity.Destroyed)
                return;
            activity.IsFinishing = true;
            bool wasTop = Top == activity;
            if (activity.Resumed)
                activity.PerformPause();
            lock (Stack)
                Stack.Remove(activity);
            var target = activity.ResultTarget;
            if (target != null && !target.Destroyed)
                target.PendingResults.Add(Tuple.Create(activity.RequestCode, activity.ResultCode, activity.ResultData));
            var next = Top;
            if (wasTop && resumeNext && next != null && !next.IsFinishing)
            {
                if (next.Stopped)
                    next.PerformStart();
                next.PerformResume();
            }
            if (activity.Started && !activity.Stopped)
                activity.PerformStop();
            activity.PerformDestroy();
        }

        /// <summary>Sets the display orientation an activity asks for; true when the display turned.</summary>
        internal static bool ApplyOrientation(ScreenOrientation orientation)
        {
            bool landscape;
            switch (orientation)
            {
                case ScreenOrientation.Landscape:
                case ScreenOrientation.ReverseLandscape:
                case ScreenOrientation.SensorLandscape:
                    landscape = true;
                    break;
                case ScreenOrientation.Portrait:
                case ScreenOrientation.ReversePortrait:
                case ScreenOrientation.SensorPortrait:
                    landscape = false;
                    break;
                default:
                    return false;
            }
            if (landscape == Landscape)
                return false;
            Landscape = landscape;
            return true;
        }

        /// <summary>A configuration change: the top activity is destroyed and built anew with the same intent.</summary>
        internal static void Recreate(Activity old)
        {
            if (old.Destroyed || old.IsFinishing || Top != old)
                return;
            if (old.Resumed)
                old.PerformPause();
            if (!old.Stopped)
                old.PerformStop();
            old.PerformDestroy();
            var activity = (Activity)Activator.CreateInstance(old.GetType(), true);
            activity.Intent = old.Intent;
            activity.RequestCode = old.RequestCode;
            activity.ResultTarget = old.ResultTarget;
            activity.Orientation = old.Orientation;
            lock (Stack)
                Stack[Stack.IndexOf(old)] = activity;
            activity.PerformCreate(new Bundle());
            if (!activity.IsFinishing)
            {
                activity.PerformStart();
                activity.PerformResume();
            }
        }

        /// <summary>The process is gone: every activity and service ends.</summary>
        internal static void Kill()
        {
            AndroidHost.Print("[process] killed");
            FinishAll();
            UiThread.Post(() =>
            {
                foreach (var service in Services.Values.ToList())
                    service.OnDestroy();
                Services.Clear();
            });
        }

        static Type ServiceType(Intent intent)
        {
            if (intent.ComponentType != null)
                return intent.ComponentType;
            return AppTypes().FirstOrDefault(t => typeof(Service).IsAssignableFrom(t) && Declares(t, intent.Action));
        }

        static bool Declares(Type type, string action) =>
            Attribute.GetCustomAttributes(type, typeof(IntentFilterAttribute)).Cast<IntentFilterAttribute>().Any(f => f.Actions.Contains(action));

        internal static Service GetService(Type type)
        {
            if (!Services.TryGetValue(type, out var service))
            {
                service = (Service)Activator.CreateInstance(type, true);
                Services[type] = service;
                service.OnCreate();
            }
            return service;
        }

        internal static ComponentName StartService(Intent intent)
        {
            var type = ServiceType(intent);
            if (type == null)
                return null;
            UiThread.Post(() => GetService(type).OnStartCommand(intent, 0, ++startId));
            return new ComponentName(AndroidHost.PackageName, type.FullName);
        }

        /// <summary>Delivers to a new instance of each declared receiver that takes the intent.</summary>
        internal static int SendBroadcast(Intent intent)
        {
            var types = intent.ComponentType != null ? new[] { intent.ComponentType } : AppTypes().Where(t =>
                typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract &&
                ((BroadcastReceiverAttribute)Attribute.GetCustomAttribute(t, typeof(BroadcastReceiverAttribute)))?.Enabled == true &&
                Declares(t, intent.Action)).ToArray();
            foreach (var type in types)
            {
                var copy = new Intent(intent);
                UiThread.Post(() => ((BroadcastReceiver)Activator.CreateInstance(type, true)).OnReceive(Application.Context, copy));
            }
            return types.Length;
        }
    }

    /// <summary>Implicit intents go to other apps: printed; a result may come back from the host.</summary>
    internal static class OtherApps
    {
        internal static Tuple<Activity, int> Waiting;

        internal static void Take(Intent intent, int requestCode, Activity caller)
        {
            if (intent.Action == null || !AndroidHost.ExternalActions.Contains(intent.Action))
                throw new ActivityNotFoundException("No Activity found to handle " + intent);
            var target = intent.Action == Intent.ActionChooser ? intent.GetParcelableExtra(Intent.ExtraIntent) ?? intent : intent;
            AndroidHost.Print("[intent] " + target);
            if (requestCode >= 0 && caller != null)
            {
                Waiting = Tuple.Create(caller, requestCode);
                UiThread.Post(() =>
                {
                    if (caller.Resumed)
                        caller.PerformPause();
                });
            }
        }

        internal static bool Return(Result result, Intent data)
        {
            var waiting = Waiting;
            if (waiting == null)
                return false;
            Waiting = null;
            UiThread.Post(() =>
            {
                var caller = waiting.Item1;
                if (caller.Destroyed)
                    return;
                caller.PendingResults.Add(Tuple.Create(waiting.Item2, result, data));
                if (!caller.Resumed && ActivityStack.Top == caller)
                    caller.PerformResume();
            });
            return true;
        }
    }

    /// <summary>Shown dialogs and popup menus, in the order they were shown (last is on top).</summary>
    internal static class WindowStack
    {
        internal static readonly List<object> Windows = new List<object>();

        internal static void Add(object window)
        {
            lock (Windows)
            {
                Windows.Remove(window);
                Windows.Add(window);
            }
        }

        internal static void Remove(object window)
        {
            lock (Windows)
                Windows.Remove(window);
        }

        internal static void RemoveOwnedBy(Activity activity)
        {
            List<Dialog> owned;
            lock (Windows)
                owned = Windows.OfType<Dialog>().Where(d => d.Owner == activity).ToList();
            foreach (var dialog in owned)
                dialog.Dismiss();
            lock (Windows)
                Windows.RemoveAll(w => w is PopupMenu p && p.Owner == activity);
        }
    }

    public class Application : ContextWrapper
    {
        public Application()
        {
        }

        protected Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        /// <summary>The running app's Application object.</summary>
        public static Context Context => ActivityStack.App ??= new Application();

        public override Context ApplicationContext => this;

        public virtual void OnCreate()
        {
        }

        public virtual void OnTerminate()
        {
        }

        public interface IActivityLifecycleCallbacks : IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public enum StartCommandResult
    {
        Sticky = 1,
        NotSticky = 2
    }

    [Flags]
    public enum StartCommandFlags
    {
    }

    public class Service : ContextWrapper
    {
        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, [GeneratedEnum] StartCommandFlags flags, int startId) => StartCommandResult.Sticky;

        public virtual IBinder OnBind(Intent intent) => null;

        public virtual void OnDestroy()
        {
        }
    }

    /// <summary>A window over an activity; Show runs OnCreate once, then OnStart.</summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        readonly Window window;
        bool created, added;

        public Dialog(Context context)
        {
            Context = context;
            window = new Window(context, null);
        }

        public virtual Context Context { get; }

        internal Activity Owner => Context as Activity;

        internal bool Cancelable { get; private set; } = true;

        public virtual Window Window => window;

        public virtual bool IsShowing { get; private set; }

        public virtual View CurrentFocus => View.FocusIn(window.DecorView);

        public virtual LayoutInflater LayoutInflater => new LayoutInflater(Context);

        public event EventHandler DismissEvent;

        public event EventHandler CancelEvent;

        public event EventHandler ShowEvent;

        public bool RequestWindowFeature(int featureId) => true;

        public bool RequestWindowFeature(WindowFeatures featureId) => true;

        public virtual void SetContentView(int layoutResID)
        {
            window.ContentParent.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, window.ContentParent, true);
        }

        public virtual void SetContentView(View view)
        {
            window.ContentParent.RemoveAllViews();
            window.ContentParent.AddView(view);
        }

        public View FindViewById(int id) => window.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public virtual void SetTitle(string title)
        {
            window.SetTitle(title);
        }

        public virtual void SetCancelable(bool flag)
        {
            Cancelable = flag;
        }

        public virtual void SetCanceledOnTouchOutside(bool cancel)
        {
        }

        public virtual void Show()
        {
            if (IsShowing)
                return;
            if (!created)
            {
                created = true;
                OnCreate(null);
            }
            OnStart();
            IsShowing = true;
            added = true;
            WindowStack.Add(this);
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Hide()
        {
            IsShowing = false;
            WindowStack.Remove(this);
        }

        public virtual void Dismiss()
        {
            if (!added)
                return;
            added = false;
            IsShowing = false;
            WindowStack.Remove(this);
            OnStop();
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }

        public virtual void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }
    }

    /// <summary>Builds its content as views (title, message, items, custom view, buttons) so it can be read and pressed.</summary>
    public class AlertDialog : Dialog
    {
        internal string title, message;
        internal View custom;
        readonly SortedDictionary<int, Tuple<string, EventHandler<DialogClickEventArgs>>> buttons = new SortedDictionary<int, Tuple<string, EventHandler<DialogClickEventArgs>>>();
        TextView titleView, messageView;

        protected internal AlertDialog(Context context) : base(context)
        {
        }

        public override void SetTitle(string title)
        {
            this.title = title;
            if (titleView != null)
            {
                titleView.Text = title;
                titleView.Visibility = ViewStates.Visible;
            }
            base.SetTitle(title);
        }

        public virtual void SetMessage(string message)
        {
            this.message = message;
            if (messageView != null)
            {
                messageView.Text = message;
                messageView.Visibility = ViewStates.Visible;
            }
        }

        public void SetView(View view)
        {
            custom = view;
        }

        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler)
        {
            buttons[-whichButton] = Tuple.Create(text, handler);
        }

        static int ButtonId(int which) => which == -1 ? Android.Resource.Id.Button1 : which == -2 ? Android.Resource.Id.Button2 : Android.Resource.Id.Button3;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var root = new LinearLayout(Context) { Orientation = Orientation.Vertical };
            titleView = new TextView(Context) { Id = Android.Resource.Id.Title, Text = title, Visibility = title == null ? ViewStates.Gone : ViewStates.Visible };
            root.AddView(titleView);
            messageView = new TextView(Context) { Id = Android.Resource.Id.Message, Text = message, Visibility = message == null ? ViewStates.Gone : ViewStates.Visible };
            root.AddView(messageView);
            if (custom != null)
            {
                (custom.Parent as ViewGroup)?.RemoveView(custom);
                root.AddView(custom);
            }
            var bar = new LinearLayout(Context) { Orientation = Orientation.Horizontal };
            foreach (var pair in buttons)
            {
                int which = -pair.Key;
                var handler = pair.Value.Item2;
                var button = new Button(Context) { Id = ButtonId(which), Text = pair.Value.Item1 };
                button.Click += (s, e) =>
                {
                    handler?.Invoke(this, new DialogClickEventArgs());
                    Dismiss();
                };
                bar.AddView(button);
            }
            root.AddView(bar);
            SetContentView(root);
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog dialog;

            public Builder(Context context)
            {
                dialog = new AlertDialog(context);
            }

            public virtual Builder SetTitle(string title)
            {
                dialog.SetTitle(title);
                return this;
            }

            public virtual Builder SetTitle(int titleId) => SetTitle(dialog.Context.GetString(titleId));

            public virtual Builder SetMessage(string message)
            {
                dialog.SetMessage(message);
                return this;
            }

            public virtual Builder SetMessage(int messageId) => SetMessage(dialog.Context.GetString(messageId));

            public virtual Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton(-1, text, handler);
                return this;
            }

            public virtual Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                dialog.SetButton(-2, text, handler);
                return this;
            }

            public virtual AlertDialog Create() => dialog;

            public virtual AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    public enum ProgressDialogStyle
    {
        Spinner = 0
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context)
        {
        }

        public virtual bool Indeterminate { get; set; }

        public virtual void SetProgressStyle(ProgressDialogStyle style)
        {
        }

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate) => Show(context, title, message, indeterminate, false);

        public static ProgressDialog Show(Context context, string title, string message, bool indeterminate, bool cancelable)
        {
            var dialog = new ProgressDialog(context) { Indeterminate = indeterminate };
            dialog.SetTitle(title);
            dialog.SetMessage(message);
            dialog.SetCancelable(cancelable);
            dialog.Show();
            return dialog;
        }
    }

    public class TimePickerDialog : AlertDialog
    {
        readonly TimePicker picker;

        public TimePickerDialog(Context context, IOnTimeSetListener listener, int hourOfDay, int minute, bool is24HourView) : base(context)
        {
            picker = new TimePicker(context) { Hour = hourOfDay, Minute = minute };
            SetView(picker);
            SetButton(-1, "OK", (s, e) => listener?.OnTimeSet(picker, picker.Hour, picker.Minute));
            SetButton(-2, "Cancel", null);
        }

        public interface IOnTimeSetListener : IJavaObject
        {
            void OnTimeSet(TimePicker view, int hourOfDay, int minute);
        }
    }

    public class Fragment : Java.Lang.Object
    {
        public virtual Activity Activity { get; }
    }

    public class DialogFragment : Fragment
    {
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);
    }

    public class ActionBar : Java.Lang.Object
    {
        internal ActionBar()
        {
        }

        public virtual string Title { get; set; }

        public virtual string Subtitle { get; set; }

        public virtual bool IsShowing { get; } = true;

        public Drawable Background { get; private set; }

        public virtual void SetBackgroundDrawable(Drawable d)
        {
            Background = d;
        }

        public virtual void SetDisplayHomeAsUpEnabled(bool showHomeAsUp)
        {
        }

        public virtual void SetHomeButtonEnabled(bool enabled)
        {
        }
    }

    public class Notification : Java.Lang.Object
    {
        internal string Title, Text;
    }

    /// <summary>Posts notifications to the host's output and keeps them by id.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly Dictionary<int, Notification> Posted = new Dictionary<int, Notification>();

        public virtual void Notify(int id, Notification notification)
        {
            lock (Posted)
                Posted[id] = notification;
            AndroidHost.Print("[notification " + id + "] " + notification.Title + ": " + notification.Text);
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        UpdateCurrent = 134217728,
        Immutable = 67108864
    }

    /// <summary>An intent to start an activity or send a broadcast later, by whoever holds it.</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        readonly Intent intent;
        readonly bool broadcast;

        PendingIntent(Intent intent, bool broadcast)
        {
            this.intent = new Intent(intent);
            this.broadcast = broadcast;
        }

        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent, false);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(intent, true);

        public void Send()
        {
            if (broadcast)
                ActivityStack.SendBroadcast(intent);
            else
                ActivityStack.StartActivity(intent, -1, null);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public string Theme { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; } = ScreenOrientation.Unspecified;
        public bool ExcludeFromRecents { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
        public string Label { get; set; }
        public string Name { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string[] DataSchemes { get; set; }
        public string DataMimeType { get; set; }

        /// <summary>
        /// Android's test for an activity started by an implicit intent: the action, the default
        /// category (startActivity adds it), the data scheme and the MIME type ("a/*" and "*/*"
        /// match by wildcard; a filter without one takes only intents without a type).
        /// </summary>
        internal bool Matches(Intent intent)
        {
            var schemes = DataSchemes ?? (DataScheme == null ? new string[0] : new[] { DataScheme });
            if (intent.Action == null || !Actions.Contains(intent.Action) || Categories == null || !Categories.Contains(Intent.CategoryDefault))
                return false;
            if (schemes.Length > 0 ? !schemes.Contains(intent.Scheme) : intent.Data != null && (DataMimeType == null || intent.Scheme != "content" && intent.Scheme != "file"))
                return false;
            if (DataMimeType == null || intent.Type == null)
                return DataMimeType == null && intent.Type == null;
            return DataMimeType == "*/*" || DataMimeType == intent.Type || DataMimeType.EndsWith("/*") && intent.Type.StartsWith(DataMimeType.Substring(0, DataMimeType.Length - 1));
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MetaDataAttribute : Attribute
    {
        public MetaDataAttribute(string name)
        {
        }

        public string Resource { get; set; }
    }
}

namespace Android.App.Job
{
    public class JobScheduler : Java.Lang.Object
    {
    }
}
