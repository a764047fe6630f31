// Stand-in for Android (Mono.Android): Android.Widget (text, buttons, images, layouts, lists and
// their adapters, spinners, toasts, popup menus, pickers, home-screen widget views).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Runtime;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public class TextView : View
    {
        string text = "";

        public TextView(Context context) : base(context)
        {
        }

        public string Text
        {
            get => text;
            set
            {
                var before = text;
                text = value ?? "";
                TextChanged?.Invoke(this, new TextChangedEventArgs());
            }
        }

        public virtual string Hint { get; set; }

        public virtual float TextSize { get; set; } = 14;

        public virtual GravityFlags Gravity { get; set; }

        public virtual InputTypes InputType { get; set; }

        public virtual TextPaint Paint { get; } = new TextPaint(PaintFlags.AntiAlias);

        /// <summary>The colour last set, for the host to show.</summary>
        public Color TextColor { get; private set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;

        public virtual void SetTextColor(Color color)
        {
            TextColor = color;
        }

        /// <summary>
        /// Empty, as are SetMaxLines and SetMaxWidth below. On Android these change how the text is
        /// drawn (typeface, line limit, width limit); here the call only returns.
        /// </summary>
        public virtual void SetTypeface(Typeface tf, TypefaceStyle style)
        {
        }

        public virtual void SetMaxLines(int maxLines)
        {
        }

        public virtual void SetMaxWidth(int maxPixels)
        {
        }
    }

    /// <summary>Typed keys edit the text: Del removes the last character, others append theirs.</summary>
    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
            Background = new ResourceDrawable();
        }

        /// <summary>
        /// Does nothing, unlike Android, which moves the cursor to index. With no cursor here,
        /// OnKeyDown always deletes or appends at the end of the text.
        /// </summary>
        public virtual void SetSelection(int index)
        {
        }

        /// <summary>
        /// On Android, Del removes the character before the cursor. This stub edits only the end of
        /// Text, and each change raises TextChanged through the Text setter.
        /// </summary>
        public override bool OnKeyDown(Keycode keyCode, KeyEvent e)
        {
            if (keyCode == Keycode.Del)
            {
                if (Text.Length > 0)
                    Text = Text.Substring(0, Text.Length - 1);
                return true;
            }
            if (e.UnicodeChar == 0)
                return false;
            Text += (char)e.UnicodeChar;
            return true;
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
            Clickable = true;
            Background = new ResourceDrawable();
        }
    }

    public abstract class CompoundButton : Button
    {
        bool isChecked;
        bool broadcasting;

        protected CompoundButton(Context context) : base(context)
        {
        }

        /// <summary>
        /// CheckedChange fires only when the value changes and, as on Android, not again for a
        /// change made while it runs (the value still changes).
        /// </summary>
        public virtual bool Checked
        {
            get => isChecked;
            set
            {
                if (isChecked == value)
                    return;
                isChecked = value;
                if (broadcasting)
                    return;
                broadcasting = true;
                if (value && this is RadioButton && Parent is RadioGroup group)
                    group.ChildChecked(this);
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
                broadcasting = false;
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public virtual void Toggle()
        {
            Checked = !Checked;
        }

        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked)
            {
                IsChecked = isChecked;
            }

            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context)
        {
        }

        public override void Toggle()
        {
            if (!Checked)
                Checked = true;
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        /// <summary>The drawable resource last set (0 if none), for the host to show.</summary>
        public int ImageResourceId { get; private set; }

        /// <summary>The bitmap last set, for the host to read.</summary>
        public Bitmap ImageBitmap { get; private set; }

        public virtual void SetImageResource(int resId)
        {
            ImageResourceId = resId;
            ImageBitmap = null;
        }

        public virtual void SetImageBitmap(Bitmap bm)
        {
            ImageBitmap = bm;
            ImageResourceId = 0;
        }

        /// <summary>
        /// Ignored, unlike Android, which rescales the image by the given ScaleType. Here ScaleType
        /// offers only FitXy.
        /// </summary>
        public virtual void SetScaleType(ScaleType scaleType)
        {
        }

        public sealed class ScaleType : Java.Lang.Object
        {
            ScaleType()
            {
            }

            public static ScaleType FitXy { get; } = new ScaleType();
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
            Clickable = true;
            Background = new ResourceDrawable();
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }

        protected internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public virtual Orientation Orientation { get; set; }

        /// <summary>
        /// Empty, unlike Android, where the gravity positions the children inside the layout.
        /// </summary>
        public virtual void SetGravity(GravityFlags gravity)
        {
        }

        protected internal override ViewGroup.LayoutParams GenerateDefaultLayoutParams() =>
            Orientation == Orientation.Horizontal ? new LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent) : new LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            /// <summary>
            /// The weight is dropped. Android's LinearLayout.LayoutParams keeps it, to share the
            /// spare space among the children.
            /// </summary>
            public LayoutParams(int width, int height, float weight) : base(width, height)
            {
            }
        }
    }

    /// <summary>Keeps one checked radio button among its children.</summary>
    public class RadioGroup : LinearLayout
    {
        public RadioGroup(Context context) : base(context)
        {
            Orientation = Orientation.Vertical;
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        public override void AddView(View child, int index, ViewGroup.LayoutParams @params)
        {
            base.AddView(child, index, @params);
            if (child is RadioButton button && button.Checked)
                ChildChecked(button);
        }

        internal void ChildChecked(CompoundButton button)
        {
            foreach (var other in Children.OfType<RadioButton>().Where(b => b != button))
                other.Checked = false;
            // The arguments carry no checked id. Android's RadioGroup.CheckedChangeEventArgs tells
            // which button is now checked.
            CheckedChange?.Invoke(this, new CheckedChangeEventArgs());
        }

        public class CheckedChangeEventArgs : EventArgs
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context)
        {
        }
    }

    public class GridLayout : ViewGroup
    {
        public GridLayout(Context context) : base(context)
        {
        }

        public virtual int ColumnCount { get; set; }

        public virtual int RowCount { get; set; }
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context)
        {
        }

        public virtual int Hour { get; set; }

        public virtual int Minute { get; set; }
    }

    public class NumberPicker : LinearLayout
    {
        int value;

        public NumberPicker(Context context) : base(context)
        {
        }

        public virtual int MinValue { get; set; }

        public virtual int MaxValue { get; set; }

        public string[] DisplayedValues { get; private set; }

        public virtual int Value
        {
            get => value;
            set => this.value = Math.Max(MinValue, Math.Min(MaxValue, value));
        }

        public virtual void SetDisplayedValues(string[] displayedValues)
        {
            DisplayedValues = displayedValues;
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public virtual int Progress { get; set; }

        public virtual int Max { get; set; } = 100;
    }

    /// <summary>Plays nothing: starting a video prints its address.</summary>
    public class VideoView : SurfaceView
    {
        Android.Net.Uri uri;

        public VideoView(Context context) : base(context)
        {
        }

        public virtual void SetVideoURI(Android.Net.Uri uri)
        {
            this.uri = uri;
        }

        /// <summary>
        /// Both listener setters keep nothing, so the listeners are never called. Android reports
        /// when the video is prepared and when it ends.
        /// </summary>
        public virtual void SetOnCompletionListener(Android.Media.MediaPlayer.IOnCompletionListener l)
        {
        }

        public virtual void SetOnPreparedListener(Android.Media.MediaPlayer.IOnPreparedListener l)
        {
        }

        public virtual void Start()
        {
            AndroidHost.Print("[video] " + uri);
        }
    }

    public interface IAdapter : IJavaObject
    {
        int Count { get; }

        Java.Lang.Object GetItem(int position);

        long GetItemId(int position);

        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter
    {
    }

    public interface ISpinnerAdapter : IAdapter
    {
    }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
    {
        internal event Action Changed;

        public abstract int Count { get; }

        public abstract Java.Lang.Object GetItem(int position);

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        public virtual void NotifyDataSetChanged()
        {
            Changed?.Invoke();
        }
    }

    /// <summary>GetItem wraps this[position] in an object whose Instance property holds it.</summary>
    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }

        public override Java.Lang.Object GetItem(int position) => new JavaObject(this[position]);
    }

    /// <summary>Shows each item's text in a TextView row (the framework's simple layouts or an app layout).</summary>
    public class ArrayAdapter : BaseAdapter
    {
        internal readonly List<object> Items;
        readonly Context context;
        readonly int resource;

        internal ArrayAdapter(Context context, int resource, System.Collections.IEnumerable objects)
        {
            this.context = context;
            this.resource = resource;
            Items = objects.Cast<object>().ToList();
        }

        public static ArrayAdapter CreateFromResource(Context context, int textArrayResId, int textViewResId) =>
            new ArrayAdapter(context, textViewResId, context.Resources.GetStringArray(textArrayResId));

        /// <summary>
        /// Empty, unlike Android, which uses this layout for the rows of a spinner's open drop-down
        /// list.
        /// </summary>
        public virtual void SetDropDownViewResource(int resource)
        {
        }

        public override int Count => Items.Count;

        public override Java.Lang.Object GetItem(int position) => Items[position] as Java.Lang.Object ?? new JavaObject(Items[position]);

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A framework layout id (top byte 0x01) gives a bare TextView here. Android inflates
            // that framework row layout instead.
            var view = convertView ?? (resource >> 24 == 0x01 ? new TextView(context) : LayoutInflater.From(context).Inflate(resource, parent, false));
            var text = view as TextView ?? FirstText(view);
            text.Text = Items[position]?.ToString();
            return view;
        }

        static TextView FirstText(View view)
        {
            if (view is TextView text)
                return text;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    if (FirstText(group.GetChildAt(i)) is TextView found)
                        return found;
            return null;
        }
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, objects)
        {
        }

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, objects)
        {
        }
    }

    /// <summary>Asks its adapter for rows (GetView) in a layout pass after the adapter is set or changes.</summary>
    public abstract class AdapterView : ViewGroup
    {
        IAdapter adapter;
        bool dirty;
        internal int Selected = -1, Notified = -1;

        protected AdapterView(Context context) : base(context)
        {
        }

        internal IAdapter RawAdapter
        {
            get => adapter;
            set
            {
                if (adapter is BaseAdapter old)
                    old.Changed -= Invalidated;
                adapter = value;
                if (adapter is BaseAdapter now)
                    now.Changed += Invalidated;
                Selected = adapter != null && adapter.Count > 0 ? 0 : -1;
                Notified = -1;
                Invalidated();
            }
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public event EventHandler<NothingSelectedEventArgs> NothingSelected;

        public virtual int Count => adapter?.Count ?? 0;

        public virtual int SelectedItemPosition => Selected;

        public virtual Java.Lang.Object GetItemAtPosition(int position) => adapter == null || position < 0 || position >= adapter.Count ? null : adapter.GetItem(position);

        public virtual long GetItemIdAtPosition(int position) => adapter?.GetItemId(position) ?? -1;

        public virtual void SetSelection(int position)
        {
            Selected = position;
            Invalidated();
        }

        void Invalidated()
        {
            if (dirty)
                return;
            dirty = true;
            UiThread.Post(Layout);
        }

        /// <summary>The layout pass: rows from the adapter, reusing the old row at each position.</summary>
        internal virtual void Layout()
        {
            if (!dirty)
                return;
            dirty = false;
            var old = Children.ToList();
            RemoveAllViews();
            int count = adapter?.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                if (!ShowsRow(i))
                    continue;
                var row = adapter.GetView(i, i < old.Count ? old[i] : null, this);
                if (row != null && row.Parent == null)
                {
                    Children.Add(row);
                    row.Parent = this;
                }
            }
            if (this is AbsSpinner)
            {
                if (Selected >= count)
                    Selected = count - 1;
                if (Selected != Notified)
                {
                    Notified = Selected;
                    if (Selected >= 0)
                        ItemSelected?.Invoke(this, new ItemSelectedEventArgs(Selected));
                    else
                        NothingSelected?.Invoke(this, new NothingSelectedEventArgs());
                }
            }
            (this as AbsListView)?.Scrolled();
        }

        internal virtual bool ShowsRow(int position) => true;

        internal int PositionOf(View row) => this is AbsSpinner ? Selected : IndexOfChild(row);

        public virtual bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null)
                return false;
            ItemClick(this, new ItemClickEventArgs(position));
            return true;
        }

        internal bool PerformItemLongClick(View view, int position, long id)
        {
            if (ItemLongClick == null)
                return false;
            var args = new ItemLongClickEventArgs(true, position);
            ItemLongClick(this, args);
            return args.Handled;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, int position)
            {
                Handled = handled;
                Position = position;
            }

            public bool Handled { get; set; }
            public int Position { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public class NothingSelectedEventArgs : EventArgs
        {
        }
    }

    public abstract class AdapterView<T> : AdapterView where T : IAdapter
    {
        protected AdapterView(Context context) : base(context)
        {
        }

        public virtual T Adapter
        {
            get => (T)RawAdapter;
            set => RawAdapter = value;
        }
    }

    public enum ScrollState
    {
        Idle = 0
    }

    /// <summary>All rows count as shown, so the list is always scrolled to its end.</summary>
    public abstract class AbsListView : AdapterView<IListAdapter>
    {
        IOnScrollListener scrollListener;

        protected AbsListView(Context context) : base(context)
        {
        }

        public virtual void SetOnScrollListener(IOnScrollListener l)
        {
            scrollListener = l;
        }

        /// <summary>A tap on a row (see View.Deliver) is an item click.</summary>
        public override bool OnTouchEvent(MotionEvent e)
        {
            var row = TouchedRow;
            if (row == null || row.Parent != this)
                return base.OnTouchEvent(e);
            if (e.Action == MotionEventActions.Up && Enabled)
                PerformItemClick(row, PositionOf(row), GetItemIdAtPosition(PositionOf(row)));
            return true;
        }

        /// <summary>
        /// Only OnScroll is ever called, once per layout pass, with every row counted as visible.
        /// Android also calls OnScrollStateChanged as scrolling starts and stops, which never
        /// happens here.
        /// </summary>
        internal void Scrolled() => scrollListener?.OnScroll(this, 0, ChildCount, Count);

        public interface IOnScrollListener : IJavaObject
        {
            void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount);

            void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState);
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }
    }

    /// <summary>Shows the selected row; a change of selection raises ItemSelected in the next layout pass.</summary>
    public abstract class AbsSpinner : AdapterView<ISpinnerAdapter>
    {
        protected AbsSpinner(Context context) : base(context)
        {
        }

        internal override bool ShowsRow(int position) => position == Selected;
    }

    public class Spinner : AbsSpinner
    {
        public Spinner(Context context) : base(context)
        {
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    /// <summary>A toast is printed on the host's output when shown.</summary>
    public class Toast : Java.Lang.Object
    {
        string text;

        /// <summary>
        /// The context and duration are ignored; Android shows the text on screen for a short or
        /// long time.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast { text = text };

        public virtual void Show()
        {
            AndroidHost.Print("[toast] " + text);
        }
    }

    /// <summary>A menu shown over a view; the host presses its items.</summary>
    public class PopupMenu : Java.Lang.Object
    {
        readonly Context context;

        /// <summary>
        /// The anchor is ignored here; Android places the menu next to it.
        /// </summary>
        public PopupMenu(Context context, View anchor)
        {
            this.context = context;
            Menu = new MenuBuilder(context);
        }

        internal Activity Owner => context as Activity;

        public virtual IMenu Menu { get; }

        public virtual MenuInflater MenuInflater => new MenuInflater(context);

        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;

        public event EventHandler<DismissEventArgs> DismissEvent;

        public virtual void Inflate(int menuRes)
        {
            MenuInflater.Inflate(menuRes, Menu);
        }

        public virtual void Show()
        {
            WindowStack.Add(this);
        }

        public virtual void Dismiss()
        {
            WindowStack.Remove(this);
            DismissEvent?.Invoke(this, new DismissEventArgs());
        }

        internal void Press(IMenuItem item)
        {
            Dismiss();
            MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(item));
        }

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(IMenuItem item)
            {
                Item = item;
            }

            public IMenuItem Item { get; }
        }

        public class DismissEventArgs : EventArgs
        {
        }
    }

    /// <summary>The views of a home-screen widget, as set; the host reads and clicks them.</summary>
    public class RemoteViews : Java.Lang.Object
    {
        internal readonly Dictionary<int, string> Texts = new Dictionary<int, string>();
        internal readonly Dictionary<int, int> Images = new Dictionary<int, int>();
        internal readonly Dictionary<int, PendingIntent> Clicks = new Dictionary<int, PendingIntent>();

        /// <summary>
        /// The package name is ignored here; Android uses it to find the layout of the widget.
        /// </summary>
        public RemoteViews(string packageName, int layoutId)
        {
            LayoutId = layoutId;
        }

        public int LayoutId { get; }

        public virtual void SetTextViewText(int viewId, string text)
        {
            Texts[viewId] = text;
        }

        /// <summary>
        /// Empty, unlike Android, which records the colour in the update and applies it to the text
        /// view. Here the colour is dropped, so AppliedOn and ToString never carry it.
        /// </summary>
        public virtual void SetTextColor(int viewId, Color color)
        {
        }

        public virtual void SetImageViewResource(int viewId, int srcId)
        {
            Images[viewId] = srcId;
        }

        public virtual void SetOnClickPendingIntent(int viewId, PendingIntent pendingIntent)
        {
            Clicks[viewId] = pendingIntent;
        }

        /// <summary>
        /// The views as the home screen holds them after this update: a copy (the update is
        /// parcelled), applied onto the shown views when they have the same layout, as the home
        /// screen reapplies an update onto the views it shows, so what the update leaves unset
        /// (e.g. a click intent) stays.
        /// </summary>
        internal RemoteViews AppliedOn(RemoteViews shown)
        {
            var views = new RemoteViews(null, LayoutId);
            foreach (var source in shown != null && shown.LayoutId == LayoutId ? new[] { shown, this } : new[] { this })
            {
                foreach (var p in source.Texts)
                    views.Texts[p.Key] = p.Value;
                foreach (var p in source.Images)
                    views.Images[p.Key] = p.Value;
                foreach (var p in source.Clicks)
                    views.Clicks[p.Key] = p.Value;
            }
            return views;
        }

        public override string ToString() =>
            string.Join(", ", Texts.Select(p => Android.Content.Res.AppResources.IdName(p.Key) + "=\"" + p.Value + "\"")
                .Concat(Images.Select(p => Android.Content.Res.AppResources.IdName(p.Key) + "=@" + Android.Content.Res.AppResources.IdName(p.Value))));
    }
}
