// Stand-in for the phone's display (the host's part, not Android API): writes what is on screen as
// text, one view per line, indented by depth: the top activity's views, then the dialogs and popup
// menus over it, and on request the options menu.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.App;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Views;
using Android.Widget;

namespace DraviNor.Launcher
{
    /// <summary>
    /// The screen as text. A line is "type id-name "text" [x] disabled src=... bg=..."; views with no
    /// id are named #n (their place among the shown views, counted from the activity's content), which
    /// the actions take as well. Plain layout containers of Android with no id and no background are
    /// left out, their children standing at their depth.
    /// </summary>
    public static class ScreenText
    {
        /// <summary>The screen now, read on the UI thread; with the options menu when menu is true.</summary>
        public static string Render(bool menu = false) => AndroidHost.Run(() =>
        {
            var text = new StringBuilder();
            var activity = AndroidHost.TopActivity;
            if (activity == null)
                return "== (no activity)\n";
            var bar = activity.ActionBar;
            text.Append("== ").Append(activity.GetType().Name);
            if (bar != null && bar.IsShowing)
            {
                text.Append(" \"").Append(bar.Title).Append('"');
                if (!string.IsNullOrEmpty(bar.Subtitle))
                    text.Append(" \"").Append(bar.Subtitle).Append('"');
                if (bar.Background != null)
                    text.Append(" bar=").Append(Drawable(bar.Background));
            }
            if (activity.RequestedOrientation != Android.Content.PM.ScreenOrientation.Unspecified)
                text.Append(' ').Append(activity.RequestedOrientation.ToString().ToLowerInvariant());
            text.Append('\n');
            var icons = AndroidHost.OptionsMenu?.Items.Where(i => i.IsVisible && i.ShowAsAction).Select(Item).ToList();
            if (icons != null && icons.Count > 0)
                text.Append("  [bar] ").Append(string.Join("  ", icons)).Append('\n');
            int number = 0;
            Window(text, AndroidHost.ContentView(activity), ref number);
            foreach (var dialog in AndroidHost.Dialogs)
            {
                text.Append("== dialog ").Append(dialog.GetType().Name).Append('\n');
                Window(text, dialog.Window.DecorView, ref number);
            }
            foreach (var popup in AndroidHost.PopupMenus)
            {
                text.Append("== popup menu\n");
                Menu(text, (MenuBuilder)popup.Menu, 1);
            }
            if (menu && AndroidHost.OptionsMenu != null)
            {
                text.Append("== options menu\n");
                Menu(text, AndroidHost.OptionsMenu, 1);
            }
            return text.ToString();
        });

        /// <summary>The shown views of the top window in the order the screen lists them (the #n of a line is its index + 1).</summary>
        public static List<View> Listed() => AndroidHost.Run(() =>
        {
            var views = new List<View>();
            var activity = AndroidHost.TopActivity;
            if (activity != null)
                Collect(views, Content(AndroidHost.ContentView(activity)));
            foreach (var dialog in AndroidHost.Dialogs)
                Collect(views, Content(dialog.Window.DecorView));
            return views;
        });

        static View Content(View root) => AndroidHost.Descendants(root).FirstOrDefault(v => v.Id == Android.Resource.Id.Content) ?? root;

        static void Collect(List<View> views, View content)
        {
            if (content is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    Walk(group.GetChildAt(i), v => views.Add(v));
        }

        /// <summary>Visits the shown views that get a line (left-out containers pass through).</summary>
        static void Walk(View view, Action<View> visit)
        {
            if (view.Visibility != ViewStates.Visible)
                return;
            if (!LeftOut(view))
                visit(view);
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    Walk(group.GetChildAt(i), visit);
        }

        static bool LeftOut(View view) =>
            view is ViewGroup && !(view is AdapterView) && !(view is NumberPicker) && view.GetType().Assembly == typeof(View).Assembly && view.Id == -1 && view.BackgroundResourceId == 0 && !(view.Background is ColorDrawable) && !view.Clickable;

        static void Window(StringBuilder text, View root, ref int number)
        {
            var content = Content(root);
            if (content is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    Tree(text, group.GetChildAt(i), 1, ref number);
        }

        static void Tree(StringBuilder text, View view, int depth, ref int number)
        {
            if (view.Visibility != ViewStates.Visible)
                return;
            if (!LeftOut(view))
            {
                number++;
                text.Append(' ', depth * 2).Append(Line(view, number)).Append('\n');
                depth++;
            }
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    Tree(text, group.GetChildAt(i), depth, ref number);
        }

        /// <summary>One view: its type, id name (or #n), text, state and images.</summary>
        public static string Line(View view, int number)
        {
            var line = new StringBuilder(view.GetType().Name).Append(' ');
            line.Append(view.Id != -1 ? AndroidHost.IdName(view.Id) : "#" + number);
            if (view is TextView textView)
            {
                if (!string.IsNullOrEmpty(textView.Text))
                    line.Append(" \"").Append(textView.Text.Replace("\n", "\\n")).Append('"');
                else if (!string.IsNullOrEmpty(textView.Hint))
                    line.Append(" hint=\"").Append(textView.Hint).Append('"');
            }
            if (view is CompoundButton button)
                line.Append(button.Checked ? " [x]" : " [ ]");
            if (!view.Enabled)
                line.Append(" disabled");
            if (view is AbsSpinner spinner)
                line.Append(" selected=").Append(spinner.SelectedItemPosition);
            else if (view is AdapterView list)
                line.Append(" rows=").Append(list.Count);
            if (view is NumberPicker picker)
                line.Append(" \"").Append(picker.DisplayedValues?.ElementAtOrDefault(picker.Value - picker.MinValue) ?? picker.Value.ToString()).Append('"');
            if (view is ProgressBar progress)
                line.Append(" progress=").Append(progress.Progress).Append('/').Append(progress.Max);
            if (view is ImageView image)
            {
                if (image.ImageResourceId != 0)
                    line.Append(" src=").Append(AndroidHost.IdName(image.ImageResourceId));
                else if (image.ImageBitmap != null)
                    line.Append(" src=bitmap");
            }
            if (view.BackgroundResourceId != 0)
                line.Append(" bg=").Append(AndroidHost.IdName(view.BackgroundResourceId));
            else if (view.Background is ColorDrawable color)
                line.Append(" bg=").Append(color.Color);
            if (view.Background?.ColorFilter is Android.Graphics.Color filter)
                line.Append(" filter=").Append(filter);
            return line.ToString();
        }

        static string Drawable(Drawable drawable) => drawable is ColorDrawable color ? color.Color.ToString() : drawable.GetType().Name;

        static string Item(MenuItemImpl item)
        {
            var line = AndroidHost.IdName(item.ItemId);
            if (item.IconId != 0)
                line += "=" + AndroidHost.IdName(item.IconId);
            return line;
        }

        static void Menu(StringBuilder text, MenuBuilder menu, int depth)
        {
            foreach (var item in menu.Items.Where(i => i.IsVisible))
            {
                text.Append(' ', depth * 2).Append(AndroidHost.IdName(item.ItemId));
                if (item.Title != null)
                    text.Append(" \"").Append(item.Title).Append('"');
                if (item.IconId != 0)
                    text.Append(" icon=").Append(AndroidHost.IdName(item.IconId));
                if (item.IsChecked)
                    text.Append(" [x]");
                if (!item.IsEnabled)
                    text.Append(" disabled");
                text.Append('\n');
                if (item.SubMenu is MenuBuilder sub)
                    Menu(text, sub, depth + 1);
            }
        }
    }
}
