// Stand-in for the phone's user and for what reaches the phone from outside (the host's part, not
// Android API): runs one action a line through Android.Host.AndroidHost and prints the screen after it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Appwidget;
using Android.Content;
using Android.Host;
using Android.Views;
using Android.Widget;

namespace DraviNor.Launcher
{
    /// <summary>
    /// A person at the phone: starts the app as Android does, then takes actions one a line
    /// ("click startDemo", "type loginSiteCode 1234", "back" ...) and prints the screen after each.
    /// The action words are listed in Help.
    /// </summary>
    public class Session
    {
        /// <summary>The action words with their arguments.</summary>
        public const string Help =
            "screen | click <id|#n|text> | double click <id|#n|text> | double widget tap [<widget id>] | longclick <id|#n|text> | touch <id|#n|text> [ms] | swipe left|right | " +
            "type <id|#n> <text> | key <id|#n> <key, e.g. enter> | slide <id|#n> <value> | check <id|#n> [on|off] | select <spinner id> <position> | item <list id> <position> | " +
            "menu [<item id>|up] | dialog <button or item text> | back | sms <from> <text> | " +
            "push <deviceId> <class> <title> <body> | scan <text> | speech <phrase> | widget add|tap <widget id> | " +
            "result ok|cancel [<data uri>] | wait <ms> | start [<activity>] [--es|--ei|--ez|--el <key> <value>]... [-a <action>] [-d <uri>] [-t <type>] | help | quit";

        readonly TextWriter output;
        readonly List<int> widgets = new List<int>();

        public Session(TextWriter output)
        {
            this.output = output;
        }

        /// <summary>
        /// How long the screen is watched after an action for it to stop changing before it is
        /// printed (the app often works on after the action, e.g. while it logs in); 0 prints at once.
        /// </summary>
        public int SettleMs { get; set; } = 3000;

        /// <summary>Starts the app (its Application class, then its MainLauncher activity) and prints the screen.</summary>
        public void Start(Assembly app)
        {
            AndroidHost.StartApp(app);
            Print(false);
        }

        /// <summary>Runs one action line and prints the screen after it (unless print is false); false after quit.</summary>
        public bool Execute(string line, bool print = true)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#"))
                return true;
            var word = line.Split(' ')[0].ToLowerInvariant();
            var rest = line.Substring(word.Length).Trim();
            // A double tap: the tap twice with no settle between ("double click <view>", "double widget tap").
            if (word == "double")
                return Execute(rest, false) && Execute(rest);
            bool withMenu = false;
            try
            {
                switch (word)
                {
                    case "screen":
                        break;
                    case "click":
                        if (!Tap(Target(rest), AndroidHost.Click))
                            Say("nothing took the tap");
                        break;
                    case "longclick":
                        if (!Tap(Target(rest), AndroidHost.LongClick))
                            Say("nothing took the long press");
                        break;
                    case "touch":
                        {
                            var (target, ms) = Split(rest);
                            int hold = int.TryParse(ms, out var given) ? given : 100;
                            if (!Tap(Target(int.TryParse(ms, out _) ? target : rest), v => AndroidHost.Touch(v, hold)))
                                Say("nothing took the touch");
                            break;
                        }
                    case "swipe":
                        AndroidHost.Swipe(rest.ToLowerInvariant() == "left");
                        break;
                    case "type":
                        {
                            var (target, text) = First(rest);
                            AndroidHost.Type(Target(target), Unquote(text));
                            break;
                        }
                    case "slide":
                        {
                            // A finger moved along a slider and lifted at the value, which snaps to the slider's step.
                            var (target, value) = Split(rest);
                            var slider = Target(target) as Com.Syncfusion.Sfrangeslider.SfRangeSlider ?? throw new ArgumentException("not a slider: " + target);
                            double at = double.Parse(value, System.Globalization.CultureInfo.InvariantCulture), step = slider.StepFrequency;
                            AndroidHost.Run(() => slider.Value = Math.Max(slider.Minimum, Math.Min(slider.Maximum, step > 0 ? Math.Round(at / step) * step : at)));
                            AndroidHost.WaitForIdle();
                            break;
                        }
                    case "key":
                        {
                            var (target, key) = Split(rest);
                            AndroidHost.Key(Target(target), Enum.Parse<Keycode>(key, true));
                            break;
                        }
                    case "check":
                        {
                            var (target, state) = Split(rest);
                            bool stated = state == "on" || state == "off";
                            var box = Target(stated ? target : rest) as CompoundButton ?? throw new ArgumentException("not a check box: " + rest);
                            if (!stated || box.Checked != (state == "on"))
                                AndroidHost.Click(box);
                            break;
                        }
                    case "select":
                        {
                            var (target, position) = Split(rest);
                            var spinner = Target(target) as AbsSpinner ?? throw new ArgumentException("not a spinner: " + target);
                            AndroidHost.Run(() => spinner.SetSelection(int.Parse(position)));
                            AndroidHost.WaitForIdle();
                            break;
                        }
                    case "item":
                        {
                            var (target, position) = Split(rest);
                            var list = Target(target) as AdapterView ?? throw new ArgumentException("not a list: " + target);
                            var row = AndroidHost.Run(() => list.GetChildAt(int.Parse(position))) ?? throw new ArgumentException("no row " + position);
                            AndroidHost.Click(row);
                            break;
                        }
                    case "menu":
                        if (rest.Length == 0)
                            withMenu = true;
                        else if (!AndroidHost.PressMenuItem(MenuItemId(rest)))
                            Say("menu item not shown: " + rest);
                        break;
                    case "dialog":
                        {
                            if (AndroidHost.Dialogs.Count == 0)
                                throw new ArgumentException("no dialog");
                            var view = AndroidHost.FindViewByText(Unquote(rest)) ?? throw new ArgumentException("no \"" + rest + "\" in the dialog");
                            AndroidHost.Click(view);
                            break;
                        }
                    case "back":
                        AndroidHost.Back();
                        break;
                    case "sms":
                        {
                            var (from, text) = First(rest);
                            Say("sms delivered to " + AndroidHost.DeliverSms(from, Unquote(text)) + " receiver(s)");
                            break;
                        }
                    case "push":
                        {
                            var (deviceId, more) = First(rest);
                            var (messageClass, titleBody) = First(more);
                            var (title, body) = First(titleBody);
                            var data = new Dictionary<string, string> { ["deviceId"] = deviceId, ["class"] = messageClass };
                            AndroidHost.DeliverPush(data, Unquote(title), Unquote(body));
                            break;
                        }
                    case "scan":
                        AndroidHost.QueueScan(Unquote(rest));
                        break;
                    case "widget":
                        Widget(rest);
                        break;
                    case "result":
                        {
                            var (result, data) = First(rest);
                            var intent = data.Length == 0 ? null : new Intent().SetData(Android.Net.Uri.Parse(Unquote(data)));
                            if (!AndroidHost.DeliverActivityResult(result.ToLowerInvariant() == "ok" ? Result.Ok : Result.Canceled, intent))
                                Say("no screen of another app waits for a result");
                            break;
                        }
                    case "speech":
                        if (!AndroidHost.DeliverSpeech(Unquote(rest)))
                            Say("no speech recognizer listens");
                        break;
                    case "wait":
                        Thread.Sleep(int.Parse(rest));
                        AndroidHost.WaitForIdle();
                        break;
                    case "start":
                        AndroidHost.StartActivity(StartIntent(rest));
                        break;
                    case "help":
                        Say(Help);
                        return true;
                    case "quit":
                        AndroidHost.Reset();
                        return false;
                    default:
                        Say("unknown action \"" + word + "\"; " + Help);
                        return true;
                }
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidOperationException)
            {
                Say(e.Message);
                return true;
            }
            catch (Exception e)
            {
                // Thrown by the app's own handler: on a phone the app would have crashed here.
                lock (output)
                    output.WriteLine("[crash] " + e);
            }
            if (print)
                Print(withMenu);
            return true;
        }

        void Say(string text)
        {
            lock (output)
                output.WriteLine("-- " + text);
        }

        /// <summary>
        /// Waits for the UI thread and for the screen to stop changing and show no progress dialog
        /// (at most SettleMs), then prints it.
        /// </summary>
        void Print(bool withMenu)
        {
            AndroidHost.WaitForIdle();
            var screen = ScreenText.Render(withMenu);
            for (var until = DateTime.UtcNow.AddMilliseconds(SettleMs); DateTime.UtcNow < until;)
            {
                Thread.Sleep(250);
                AndroidHost.WaitForIdle();
                var now = ScreenText.Render(withMenu);
                if (now == screen && !(AndroidHost.Dialogs.LastOrDefault() is ProgressDialog))
                    break;
                screen = now;
            }
            lock (output)
                output.Write(screen);
        }

        /// <summary>
        /// A finger on the view; if neither it nor its parents take it, the views beneath it in a
        /// FrameLayout (whose children lie on one another) get it, as on the phone's screen.
        /// </summary>
        static bool Tap(View view, Func<View, bool> tap)
        {
            if (tap(view))
                return true;
            if (view.Parent is FrameLayout frame)
                for (int i = frame.IndexOfChild(view) - 1; i >= 0; i--)
                    if (AndroidHost.Shown(frame.GetChildAt(i)) && tap(frame.GetChildAt(i)))
                        return true;
            return false;
        }

        /// <summary>A shown view by "#n" (its line on the screen), id name, or text; else an action-bar item.</summary>
        static View Target(string target)
        {
            target = Unquote(target);
            if (target.StartsWith("#") && int.TryParse(target.Substring(1), out var n))
            {
                var listed = ScreenText.Listed();
                return n >= 1 && n <= listed.Count ? listed[n - 1] : throw new ArgumentException("no view " + target);
            }
            var view = AndroidHost.FindView(target) ?? AndroidHost.FindViewByText(target);
            if (view != null)
                return view;
            int id = FindMenuItem(target);
            var item = id == 0 || AndroidHost.Dialogs.Count > 0 ? null : AndroidHost.Run(() => AndroidHost.TopActivity?.FindViewById(id));
            return item ?? throw new ArgumentException("no shown view \"" + target + "\"");
        }

        /// <summary>The id of a menu item by its id name, in the shown popup or the options menu ("up" is the home button).</summary>
        static int MenuItemId(string name)
        {
            int id = FindMenuItem(name);
            return id != 0 ? id : throw new ArgumentException("no menu item " + name);
        }

        static int FindMenuItem(string name)
        {
            if (name == "up")
                return Android.Resource.Id.Home;
            var menus = AndroidHost.PopupMenus.Select(p => (MenuBuilder)p.Menu).Reverse().Append(AndroidHost.OptionsMenu).Where(m => m != null);
            return menus.SelectMany(All).FirstOrDefault(i => AndroidHost.IdName(i.ItemId) == name)?.ItemId ?? 0;
        }

        static IEnumerable<MenuItemImpl> All(MenuBuilder menu) =>
            menu.Items.SelectMany(i => new[] { i }.Concat(i.SubMenu is MenuBuilder sub ? All(sub) : Enumerable.Empty<MenuItemImpl>()));

        void Widget(string rest)
        {
            var (what, id) = Split(rest);
            switch (what)
            {
                case "add":
                    var provider = Application.Context.GetType().Assembly.GetTypes().FirstOrDefault(t => typeof(AppWidgetProvider).IsAssignableFrom(t) && !t.IsAbstract) ?? throw new InvalidOperationException("the app has no widget");
                    widgets.Add(AndroidHost.PlaceWidget(provider));
                    Say("widget " + widgets.Last() + " placed");
                    break;
                case "tap":
                    int widgetId = id.Length > 0 ? int.Parse(id) : widgets.LastOrDefault();
                    var views = AndroidHost.WidgetClickViews(widgetId);
                    if (views.Count == 0 || !AndroidHost.ClickWidget(widgetId, views[0]))
                        Say("widget " + widgetId + " takes no tap");
                    break;
                default:
                    throw new ArgumentException("widget add | widget tap <widget id>");
            }
        }

        /// <summary>An explicit intent as Android's activity manager takes it: am start -n &lt;activity&gt; --es key value ...</summary>
        static Intent StartIntent(string rest)
        {
            var words = Words(rest);
            if (words.Count == 0)
                throw new ArgumentException("start [<activity>] [--es|--ei|--ez|--el <key> <value>]... [-a <action>] [-d <uri>] [-t <type>]");
            // Without an activity name the intent is implicit: Android picks the activity by its intent filter.
            bool named = !words[0].StartsWith("-");
            var intent = named ? new Intent().SetComponent(new ComponentName(AndroidHost.PackageName, words[0])) : new Intent();
            if (named && intent.Component == null)
                throw new ArgumentException("no activity " + words[0]);
            for (int i = named ? 1 : 0; i < words.Count; i++)
            {
                string Next() => i + 1 < words.Count ? words[++i] : throw new ArgumentException("missing value after " + words[i]);
                switch (words[i])
                {
                    case "--es": intent.PutExtra(Next(), Next()); break;
                    case "--ei": intent.PutExtra(Next(), int.Parse(Next())); break;
                    case "--ez": intent.PutExtra(Next(), bool.Parse(Next())); break;
                    case "--el": intent.PutExtra(Next(), long.Parse(Next())); break;
                    case "-a": intent.SetAction(Next()); break;
                    case "-d": intent.SetData(Android.Net.Uri.Parse(Next())); break;
                    case "-t": intent.SetType(Next()); break;
                    default: throw new ArgumentException("unknown option " + words[i]);
                }
            }
            return intent;
        }

        /// <summary>The words of a line; "double quotes" hold spaces.</summary>
        static List<string> Words(string text)
        {
            var words = new List<string>();
            for (int i = 0; i < text.Length;)
            {
                if (text[i] == ' ')
                {
                    i++;
                    continue;
                }
                int end = text[i] == '"' ? text.IndexOf('"', i + 1) : text.IndexOf(' ', i);
                if (end < 0)
                    end = text.Length;
                words.Add(text[i] == '"' ? text.Substring(i + 1, end - i - 1) : text.Substring(i, end - i));
                i = end + 1;
            }
            return words;
        }

        /// <summary>The first word (quoted or not) and the rest of the line.</summary>
        static (string, string) First(string text)
        {
            text = text.Trim();
            int end = text.StartsWith("\"") ? text.IndexOf('"', 1) + 1 : text.IndexOf(' ');
            if (end <= 0)
                end = text.Length;
            return (Unquote(text.Substring(0, end)), text.Substring(end).Trim());
        }

        /// <summary>The rest of the line and its last word.</summary>
        static (string, string) Split(string text)
        {
            text = text.Trim();
            int space = text.LastIndexOf(' ');
            return space < 0 ? (text, "") : (text.Substring(0, space).Trim(), text.Substring(space + 1));
        }

        static string Unquote(string text) => text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\"") ? text.Substring(1, text.Length - 2) : text;
    }
}
