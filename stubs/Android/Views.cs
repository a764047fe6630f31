// Stand-in for Android (Mono.Android): Android.Views (the view tree, events, touch and key input,
// windows, menus, layout inflation) and Android.Views.InputMethods.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.OS;
using Android.Runtime;
using Android.Widget;

namespace Android.Views
{
    /// <summary>
    /// Imitates Android's view layer for a host that drives it directly. The host aims touches and
    /// keys at views through the static View.Deliver and DispatchKeyEvent. LayoutInflater and
    /// MenuInflater build view trees and menus from the app's resource XML, and windows wrap
    /// content in a decor frame. Layout, drawing, padding, margins and the soft keyboard are not
    /// modelled.
    /// </summary>
    public class ContextThemeWrapper : ContextWrapper
    {
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 1,
        CenterVertical = 16,
        Center = 17
    }

    public enum SoundEffects
    {
        Click = 0
    }

    public enum WindowFeatures
    {
        NoTitle = 1
    }

    public interface IViewParent : IJavaObject
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }

    /// <summary>A node of the view tree: state the app sets and reads back, and its input events.</summary>
    public class View : Java.Lang.Object
    {
        static View focused;
        IOnClickListener clickListener;
        IOnTouchListener touchListener;
        bool pressed;

        public View(Context context)
        {
            Context = context;
        }

        public virtual Context Context { get; }

        public virtual Resources Resources => Resources.Shared;

        public virtual int Id { get; set; } = -1;

        public virtual Java.Lang.Object Tag { get; set; }

        public virtual ViewStates Visibility { get; set; }

        public virtual bool Enabled { get; set; } = true;

        public virtual bool Clickable { get; set; }

        public virtual IViewParent Parent { get; internal set; }

        public virtual ViewGroup.LayoutParams LayoutParameters { get; set; }

        public virtual Drawable Background { get; set; }

        /// <summary>The drawable resource last given to SetBackgroundResource (0 if none), for the host to show.</summary>
        public int BackgroundResourceId { get; private set; }

        public virtual int LabelFor { get; set; } = -1;

        public virtual bool SoundEffectsEnabled { get; set; } = true;

        public virtual float ScaleX { get; set; } = 1;

        public virtual float ScaleY { get; set; } = 1;

        /// <summary>
        /// Always 0 in this stub, since nothing is laid out; Android returns the view's top edge
        /// relative to its parent.
        /// </summary>
        public virtual int Top => 0;

        public virtual IBinder WindowToken => RootView is Window.Decor decor ? decor.Token : null;

        public virtual View RootView
        {
            get
            {
                var view = this;
                while (view.Parent is View parent)
                    view = parent;
                return view;
            }
        }

        public event EventHandler Click;

        public event EventHandler<LongClickEventArgs> LongClick;

        public event EventHandler<TouchEventArgs> Touch;

        public event EventHandler<KeyEventArgs> KeyPress;

        internal bool HasClickHandler => Click != null || clickListener != null;

        internal bool HasKeyHandler => KeyPress != null;

        public virtual void SetOnClickListener(IOnClickListener l)
        {
            clickListener = l;
        }

        public virtual void SetOnTouchListener(IOnTouchListener l)
        {
            touchListener = l;
        }

        /// <summary>Runs the click listener and the Click handlers; false when there are none.</summary>
        public virtual bool PerformClick()
        {
            bool handled = false;
            if (clickListener != null)
            {
                clickListener.OnClick(this);
                handled = true;
            }
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
                handled = true;
            }
            return handled;
        }

        public virtual bool PerformLongClick()
        {
            if (LongClick == null)
                return false;
            var args = new LongClickEventArgs(true);
            LongClick(this, args);
            return args.Handled;
        }

        /// <summary>The touch listener, then the Touch handlers, then OnTouchEvent (click on release).</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (Enabled && touchListener != null && touchListener.OnTouch(this, e))
                return true;
            if (Enabled && Touch != null)
            {
                var args = new TouchEventArgs(true, e);
                Touch(this, args);
                if (args.Handled)
                    return true;
            }
            return OnTouchEvent(e);
        }

        /// <summary>
        /// Unlike Android, holding a press never raises a long click here, and sliding off the view
        /// before release does not cancel the click: any Up after a Down clicks.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            bool clickable = Clickable || HasClickHandler;
            if (!clickable)
                return false;
            if (e.Action == MotionEventActions.Down)
                pressed = true;
            else if (e.Action == MotionEventActions.Up && pressed)
            {
                pressed = false;
                if (Enabled)
                    PerformClick();
            }
            return true;
        }

        /// <summary>The KeyPress handlers, then the view's own key handling (text editing).</summary>
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            if (Enabled && KeyPress != null)
            {
                var args = new KeyEventArgs(true, e.KeyCode, e);
                KeyPress(this, args);
                if (args.Handled)
                    return true;
            }
            return e.Action == KeyEventActions.Down ? OnKeyDown(e.KeyCode, e) : OnKeyUp(e.KeyCode, e);
        }

        public virtual bool OnKeyDown([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;

        public virtual bool OnKeyUp([GeneratedEnum] Keycode keyCode, KeyEvent e) => false;

        /// <summary>
        /// Always takes focus and returns true in this stub; Android returns false and keeps focus
        /// where it was for a view that is not focusable or not visible.
        /// </summary>
        public virtual bool RequestFocus()
        {
            focused = this;
            return true;
        }

        static View touchTarget;

        internal static View TouchedRow;

        /// <summary>A touch aimed at a view: the first of it and its parents to take the down gets the rest.</summary>
        internal static bool Deliver(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                touchTarget = TouchedRow = null;
                for (var v = e.Target; v != null; v = v.Parent as View)
                {
                    if (v.Parent is AdapterView)
                        TouchedRow = v;
                    if (v.DispatchTouchEvent(e))
                    {
                        touchTarget = v;
                        return true;
                    }
                }
                return false;
            }
            var target = touchTarget;
            if (e.Action != MotionEventActions.Move)
                touchTarget = null;
            return target != null && target.DispatchTouchEvent(e);
        }

        internal static View FocusIn(View root)
        {
            var view = focused;
            for (var v = view; v != null; v = v.Parent as View)
                if (v == root)
                    return view;
            return null;
        }

        public virtual View FindViewById(int id) => id == -1 ? null : FindViewTraversal(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;

        public virtual void SetBackgroundResource(int resid)
        {
            BackgroundResourceId = resid;
            Background = new ResourceDrawable();
        }

        /// <summary>
        /// Padding is dropped in this stub; Android stores it and uses it in measuring, layout and
        /// drawing.
        /// </summary>
        public virtual void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public virtual void SetPaddingRelative(int start, int top, int end, int bottom)
        {
        }

        /// <summary>
        /// Does nothing in this stub; Android schedules a redraw of the view.
        /// </summary>
        public virtual void Invalidate()
        {
        }

        /// <summary>
        /// Plays nothing in this stub; Android plays the sound when SoundEffectsEnabled is true.
        /// </summary>
        public virtual void PlaySoundEffect(SoundEffects soundConstant)
        {
        }

        /// <summary>
        /// Always false in this stub; Android reports whether the content can still scroll in that
        /// direction.
        /// </summary>
        public virtual bool CanScrollVertically(int direction) => false;

        /// <summary>
        /// Fills the whole display in this stub; Android leaves out areas covered by system
        /// decorations such as the status bar and an open soft keyboard.
        /// </summary>
        public virtual void GetWindowVisibleDisplayFrame(Rect outRect)
        {
            var metrics = Android.Util.DisplayMetrics.Current;
            outRect.Set(0, 0, metrics.WidthPixels, metrics.HeightPixels);
        }

        public interface IOnClickListener : IJavaObject
        {
            void OnClick(View v);
        }

        public interface IOnTouchListener : IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class KeyEventArgs : EventArgs
        {
            public KeyEventArgs(bool handled, Keycode keyCode, KeyEvent e)
            {
                Handled = handled;
                KeyCode = keyCode;
                Event = e;
            }

            public bool Handled { get; set; }

            public Keycode KeyCode { get; }

            public KeyEvent Event { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled)
            {
                Handled = handled;
            }

            public bool Handled { get; set; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }
    }

    /// <summary>A view that holds children in order.</summary>
    public abstract class ViewGroup : View, IViewParent
    {
        internal readonly List<View> Children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        public virtual int ChildCount => Children.Count;

        public virtual View GetChildAt(int index) => index >= 0 && index < ChildCount ? Children[index] : null;

        public virtual int IndexOfChild(View child) => Children.IndexOf(child);

        public virtual void AddView(View child)
        {
            AddView(child, -1);
        }

        public virtual void AddView(View child, int positionInParent)
        {
            AddView(child, positionInParent, child.LayoutParameters ?? GenerateDefaultLayoutParams());
        }

        public virtual void AddView(View child, LayoutParams @params)
        {
            AddView(child, -1, @params);
        }

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters = @params;
            if (index < 0 || index > Children.Count)
                Children.Add(child);
            else
                Children.Insert(index, child);
            child.Parent = this;
        }

        public virtual void RemoveView(View view)
        {
            if (Children.Remove(view))
                view.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in Children)
                child.Parent = null;
            Children.Clear();
        }

        public virtual void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
        {
        }

        /// <summary>The layout params a child of this group gets when added without any, or from layout XML.</summary>
        protected internal virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
                return this;
            for (int i = 0; i < ChildCount; i++)
            {
                var found = GetChildAt(i)?.FindViewTraversal(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            /// <summary>
            /// The sizes are dropped in this stub, while Android keeps them in Width and Height.
            /// LayoutParams built here therefore carry no size, whether passed in or read from XML.
            /// </summary>
            public LayoutParams(int width, int height)
            {
            }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            /// <summary>
            /// Margins are dropped in this stub; Android stores them in the margin fields.
            /// </summary>
            public virtual void SetMargins(int left, int top, int right, int bottom)
            {
            }
        }
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2
    }

    /// <summary>A touch at a point; the host aims it at a view (Target) and sends it through the activity.</summary>
    public sealed class MotionEvent : Java.Lang.Object
    {
        float x, y;

        public MotionEventActions Action { get; private set; }

        public long EventTime { get; private set; }

        internal View Target { get; set; }

        public float GetX() => x;

        public float GetY() => y;

        /// <summary>
        /// downTime and metaState are dropped in this stub, while Android stores them and returns
        /// them from DownTime and MetaState.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent { EventTime = eventTime, Action = action, x = x, y = y };
    }

    public enum KeyEventActions
    {
        Down = 0,
        Up = 1
    }

    public enum Keycode
    {
        Unknown = 0, Back = 4, Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11, Num5 = 12, Num6 = 13,
        Num7 = 14, Num8 = 15, Num9 = 16, Star = 17, Pound = 18, A = 29, B = 30, C = 31, D = 32, E = 33,
        F = 34, G = 35, H = 36, I = 37, J = 38, K = 39, L = 40, M = 41, N = 42, O = 43, P = 44, Q = 45,
        R = 46, S = 47, T = 48, U = 49, V = 50, W = 51, X = 52, Y = 53, Z = 54, Comma = 55, Period = 56,
        Space = 62, Enter = 66, Del = 67, Minus = 69, Menu = 82, Plus = 81
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code)
        {
            Action = action;
            KeyCode = code;
        }

        public KeyEventActions Action { get; }

        public Keycode KeyCode { get; }

        /// <summary>The character a key types, 0 for none.</summary>
        public int UnicodeChar
        {
            get
            {
                if (KeyCode >= Keycode.Num0 && KeyCode <= Keycode.Num9)
                    return '0' + (KeyCode - Keycode.Num0);
                if (KeyCode >= Keycode.A && KeyCode <= Keycode.Z)
                    return 'a' + (KeyCode - Keycode.A);
                switch (KeyCode)
                {
                    case Keycode.Space: return ' ';
                    case Keycode.Period: return '.';
                    case Keycode.Comma: return ',';
                    case Keycode.Minus: return '-';
                    case Keycode.Plus: return '+';
                    case Keycode.Star: return '*';
                    case Keycode.Pound: return '#';
                    default: return 0;
                }
            }
        }

        /// <summary>The key that types a character (digits, letters, a few signs), Unknown for others.</summary>
        internal static Keycode For(char c)
        {
            c = char.ToLowerInvariant(c);
            if (c >= '0' && c <= '9')
                return Keycode.Num0 + (c - '0');
            if (c >= 'a' && c <= 'z')
                return Keycode.A + (c - 'a');
            if (c == '\n')
                return Keycode.Enter;
            foreach (Keycode k in Enum.GetValues(typeof(Keycode)))
                if (new KeyEvent(KeyEventActions.Down, k).UnicodeChar == c)
                    return k;
            return Keycode.Unknown;
        }
    }

    /// <summary>Turns touch sequences into taps, scrolls and flings.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        const float Slop = 16, MinFlingVelocity = 100;
        readonly IOnGestureListener listener;
        MotionEvent down, last;
        bool moved;

        public GestureDetector(Context context, IOnGestureListener listener)
        {
            this.listener = listener;
        }

        static float Distance(MotionEvent a, MotionEvent b) => Math.Max(Math.Abs(a.GetX() - b.GetX()), Math.Abs(a.GetY() - b.GetY()));

        /// <summary>
        /// Android takes its slop and fling threshold from the display's ViewConfiguration and also
        /// detects long presses. This stub uses the fixed 16 and 100 pixels instead.
        /// </summary>
        public virtual bool OnTouchEvent(MotionEvent ev)
        {
            switch (ev.Action)
            {
                case MotionEventActions.Down:
                    down = last = ev;
                    moved = false;
                    return listener.OnDown(ev);
                case MotionEventActions.Move:
                    if (down == null)
                        return false;
                    moved |= Distance(down, ev) > Slop;
                    if (!moved)
                        return false;
                    var scrolled = listener.OnScroll(down, ev, last.GetX() - ev.GetX(), last.GetY() - ev.GetY());
                    last = ev;
                    return scrolled;
                case MotionEventActions.Up:
                    if (down == null)
                        return false;
                    var start = down;
                    down = null;
                    if (!moved && Distance(start, ev) <= Slop)
                        return listener.OnSingleTapUp(ev);
                    // Velocity is averaged over the whole gesture here, while Android's
                    // VelocityTracker weighs the last moments before release. For example, a 300
                    // px drag over 500 ms gives 600 px/s here however it slowed near the end. The
                    // Math.Max guard keeps the time at 1 ms or more, so there is no division by
                    // zero.
                    float seconds = Math.Max(1, ev.EventTime - start.EventTime) / 1000f;
                    float vx = (ev.GetX() - start.GetX()) / seconds, vy = (ev.GetY() - start.GetY()) / seconds;
                    if (Math.Abs(vx) > MinFlingVelocity || Math.Abs(vy) > MinFlingVelocity)
                        return listener.OnFling(start, ev, vx, vy);
                    return false;
            }
            return false;
        }

        public interface IOnGestureListener : IJavaObject
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            bool OnSingleTapUp(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener
        {
            public virtual bool OnDown(MotionEvent e) => false;

            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;

            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;

            public virtual bool OnSingleTapUp(MotionEvent e) => false;
        }
    }

    /// <summary>An activity's or dialog's window: a decor view holding the content frame (android.R.id.content).</summary>
    public class Window : Java.Lang.Object
    {
        readonly Activity owner;

        internal Window(Context context, Activity owner)
        {
            this.owner = owner;
            Root = new Decor(context);
            ContentParent = new FrameLayout(context) { Id = Android.Resource.Id.Content };
            Root.AddView(ContentParent, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        internal Decor Root { get; }

        internal FrameLayout ContentParent { get; }

        public virtual View DecorView => Root;

        /// <summary>An activity's title is shown in its action bar.</summary>
        public virtual void SetTitle(string title)
        {
            if (owner != null)
                owner.ActionBar.Title = title;
        }

        public virtual View FindViewById(int id) => Root.FindViewById(id);

        internal sealed class Decor : FrameLayout
        {
            internal readonly Binder Token = new Binder();

            internal Decor(Context context) : base(context)
            {
            }
        }
    }

    public class InflateException : Java.Lang.RuntimeException
    {
        public InflateException(string message) : base(message)
        {
        }
    }

    /// <summary>Builds views from the layout XML files of the app's resources.</summary>
    public class LayoutInflater : Java.Lang.Object
    {
        internal static readonly XNamespace Ns = "http://schemas.android.com/apk/res/android";

        internal LayoutInflater(Context context)
        {
            Context = context;
        }

        public virtual Context Context { get; }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public virtual View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public virtual View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Build(Context, AppResources.Xml("layout", resource), root);
            if (root == null || !attachToRoot)
                return view;
            root.AddView(view);
            return root;
        }

        static View Build(Context context, XElement e, ViewGroup parent)
        {
            View view;
            if (e.Name.LocalName == "include")
                view = Build(context, AppResources.Xml("layout", AppResources.Ref((string)e.Attribute("layout"))), null);
            else
            {
                view = Create(context, e);
                if (view is ViewGroup group)
                    foreach (var child in e.Elements().Where(c => c.Name.LocalName != "requestFocus"))
                        group.AddView(Build(context, child, group));
            }
            Apply(view, e);
            if (parent != null)
                view.LayoutParameters = parent.GenerateDefaultLayoutParams();
            return view;
        }

        /// <summary>The framework class a tag names (plain, android.widget./android.view. prefixed) or a custom view by full name.</summary>
        static View Create(Context context, XElement e)
        {
            var name = e.Name.LocalName;
            foreach (var prefix in new[] { "android.widget.", "android.view." })
                if (name.StartsWith(prefix))
                    name = name.Substring(prefix.Length);
            var own = typeof(View).Assembly;
            var type = name.Contains('.')
                ? own.GetTypes().Concat(ActivityStack.AppTypes()).FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase))
                : own.GetType("Android.Widget." + name) ?? own.GetType("Android.Views." + name);
            if (type != null && !type.IsAbstract && typeof(View).IsAssignableFrom(type))
            {
                try
                {
                    return (View)Activator.CreateInstance(type, context);
                }
                catch (MissingMethodException)
                {
                }
            }
            throw new InflateException("Binary XML file line #" + ((IXmlLineInfo)e).LineNumber + ": Error inflating class " + e.Name.LocalName);
        }

        static bool? Bool(string value) => bool.TryParse(value, out var b) ? b : (bool?)null;

        /// <summary>Reads id, text, hint, checked, enabled, visibility, orientation, src, background, columnCount, rowCount.</summary>
        static void Apply(View view, XElement e)
        {
            foreach (var a in e.Attributes().Where(a => a.Name.Namespace == Ns))
            {
                var value = a.Value;
                switch (a.Name.LocalName)
                {
                    case "id":
                        view.Id = AppResources.Ref(value);
                        break;
                    case "text" when view is TextView text:
                        text.Text = AppResources.Text(value);
                        break;
                    case "hint" when view is TextView hint:
                        hint.Hint = AppResources.Text(value);
                        break;
                    case "checked" when view is CompoundButton button && Bool(value) != null:
                        button.Checked = Bool(value).Value;
                        break;
                    case "enabled" when Bool(value) != null:
                        view.Enabled = Bool(value).Value;
                        break;
                    case "visibility":
                        view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
                        break;
                    case "orientation" when view is LinearLayout linear:
                        linear.Orientation = value == "vertical" ? Orientation.Vertical : Orientation.Horizontal;
                        break;
                    case "src" when view is ImageView image && (value.StartsWith("@drawable/") || value.StartsWith("@mipmap/")):
                        image.SetImageResource(AppResources.Ref(value));
                        break;
                    case "background" when value.StartsWith("@drawable/") || value.StartsWith("@mipmap/"):
                        view.SetBackgroundResource(AppResources.Ref(value));
                        break;
                    case "columnCount" when view is GridLayout grid && int.TryParse(value, out var columns):
                        grid.ColumnCount = columns;
                        break;
                    case "rowCount" when view is GridLayout grid && int.TryParse(value, out var rows):
                        grid.RowCount = rows;
                        break;
                }
            }
        }
    }

    public interface IMenu : IJavaObject
    {
        IMenuItem FindItem(int id);
    }

    public interface ISubMenu : IMenu
    {
    }

    public interface IMenuItem : IJavaObject
    {
        int ItemId { get; }

        bool IsVisible { get; }

        bool IsEnabled { get; }

        IMenuItem SetVisible(bool visible);

        IMenuItem SetIcon(int iconRes);
    }

    /// <summary>The menu behind options menus and popup menus; its items are readable by the host.</summary>
    public sealed class MenuBuilder : Java.Lang.Object, ISubMenu
    {
        readonly Context context;
        readonly Activity activity;

        internal MenuBuilder(Context context, Activity activity = null)
        {
            this.context = context;
            this.activity = activity ?? context as Activity;
        }

        public List<MenuItemImpl> Items { get; } = new List<MenuItemImpl>();

        public IMenuItem FindItem(int id)
        {
            foreach (var item in Items)
            {
                if (item.ItemId == id)
                    return item;
                var found = item.SubMenu?.FindItem(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// groupId and order are ignored in this stub, so items stay in the order they were added.
        /// Android records both and sorts items by order.
        /// </summary>
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItemImpl(itemId, title);
            Items.Add(item);
            return item;
        }

        internal MenuBuilder NewSubMenu() => new MenuBuilder(context, activity);

        /// <summary>An action-bar item as a view (as Android shows items with showAsAction); a click selects the item.</summary>
        internal View ActionView(int id)
        {
            var item = Items.FirstOrDefault(i => i.ItemId == id && i.ShowAsAction);
            if (item == null || activity == null)
                return null;
            if (item.View == null)
            {
                item.View = new View(activity) { Id = id };
                item.View.Click += (s, e) => activity.SelectMenuItem(item);
            }
            return item.View;
        }
    }

    public sealed class MenuItemImpl : Java.Lang.Object, IMenuItem
    {
        internal MenuItemImpl(int id, string title)
        {
            ItemId = id;
            Title = title;
        }

        internal View View;

        public int ItemId { get; }

        public string Title { get; }

        public int IconId { get; private set; }

        public bool ShowAsAction { get; internal set; }

        public bool IsVisible { get; private set; } = true;

        public bool IsEnabled { get; private set; } = true;

        public bool IsChecked { get; private set; }

        public ISubMenu SubMenu { get; internal set; }

        public IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return this;
        }

        public IMenuItem SetEnabled(bool enabled)
        {
            IsEnabled = enabled;
            return this;
        }

        public IMenuItem SetChecked(bool @checked)
        {
            IsChecked = @checked;
            return this;
        }

        public IMenuItem SetIcon(int iconRes)
        {
            IconId = iconRes;
            return this;
        }
    }

    /// <summary>Fills a menu from the menu XML files of the app's resources.</summary>
    public class MenuInflater : Java.Lang.Object
    {
        internal MenuInflater(Context context)
        {
        }

        public virtual void Inflate(int menuRes, IMenu menu)
        {
            Fill((MenuBuilder)menu, AppResources.Xml("menu", menuRes));
        }

        static string Attr(XElement e, string name) => e.Attributes().FirstOrDefault(a => a.Name.LocalName == name)?.Value;

        static void Fill(MenuBuilder menu, XElement e)
        {
            foreach (var c in e.Elements())
            {
                if (c.Name.LocalName == "group")
                {
                    Fill(menu, c);
                    continue;
                }
                if (c.Name.LocalName != "item")
                    continue;
                var id = Attr(c, "id");
                var item = (MenuItemImpl)menu.Add(0, id == null ? 0 : AppResources.Ref(id), 0, Attr(c, "title") == null ? null : AppResources.Text(Attr(c, "title")));
                var icon = Attr(c, "icon");
                if (icon != null)
                    item.SetIcon(AppResources.Ref(icon));
                item.SetVisible(Attr(c, "visible") != "false");
                item.SetEnabled(Attr(c, "enabled") != "false");
                item.SetChecked(Attr(c, "checked") == "true");
                var show = Attr(c, "showAsAction") ?? "";
                item.ShowAsAction = show.Contains("always") || show.Contains("ifRoom");
                var sub = c.Elements().FirstOrDefault(s => s.Name.LocalName == "menu");
                if (sub != null)
                {
                    var subMenu = menu.NewSubMenu();
                    Fill(subMenu, sub);
                    item.SubMenu = subMenu;
                }
            }
        }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object
    {
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags
    {
        None = 0,
        ImplicitOnly = 1
    }

    [Flags]
    public enum ShowFlags
    {
        Forced = 2
    }

    /// <summary>There is no soft keyboard; the host types into views directly.</summary>
    public sealed class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// Returns true for any non-null token in this stub. Android returns true only when a shown
        /// keyboard was actually hidden.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => windowToken != null;

        public bool ShowSoftInput(View view, ShowFlags flags) => true;

        /// <summary>
        /// Does nothing in this stub; Android shows the keyboard if it is hidden and hides it if it
        /// is shown.
        /// </summary>
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags)
        {
        }
    }
}
