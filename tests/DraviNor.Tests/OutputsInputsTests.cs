/*
 * Drives the app end to end through AppDriver and checks outputs and inputs in two places: on the
 * simulated controller's DeviceState and on the screen. LogIn and ShowTiles put the app on a known
 * page. ShowTiles writes tiles straight to the Database on the first free page and swipes to it.
 * Tile and Act then find views on the shown page and address them by their 1-based position in
 * ScreenText.Listed(), which is how the launcher's "#n" actions name views. Reads and writes of
 * the shared DeviceState take a lock on it.
 */
using System.Linq;
using Android.Host;
using Android.Views;
using Android.Widget;
using DraviNor.Device;
using DraviNor.Droid;
using DraviNor.Droid.Widgets;
using DraviNor.Launcher;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Xunit;

namespace DraviNor.Tests
{
    /// <summary>
    /// The output and input jobs (30-36): tiles, the outputs list and the inputs list, driven
    /// through the launcher against the controller stand-in. Tiles that the demo dashboard lacks
    /// are saved on an empty page, as the tile editor saves them, and reached by swiping.
    /// </summary>
    public class OutputsInputsTests : System.IDisposable
    {
        /// <summary>
        /// A new driver per test instance, so every test starts from its own app and controller and
        /// Dispose tears both down.
        /// </summary>
        private readonly AppDriver app = new AppDriver();

        public void Dispose() => app.Dispose();

        /// <summary>
        /// The controller's live state, which the tests seed before acting and read afterwards,
        /// always under lock.
        /// </summary>
        private DeviceState State => app.Controller.State;

        /// <summary>Logs in to the test site with the given code through the Login view.</summary>
        internal static void LogIn(AppDriver app, string code)
        {
            // The site must exist before Launch so that the Login view opens instead of the start
            // screen.
            app.AddSite();
            app.Launch();
            app.WaitForView("loginButton");
            app.Do("type loginSiteCode " + code).Do("click loginButton");
            // Waiting for the grid and then for the "Arm" text ensures the dashboard has loaded
            // and drawn, not merely been created.
            app.WaitForView("gridLayout");
            app.WaitForScreen("\"Arm\"");
        }

        /// <summary>Saves the tiles on the first empty page of the current site (one a cell) and swipes to it.</summary>
        internal static void ShowTiles(AppDriver app, params MenuItem[] items)
        {
            // Pages are scanned from 0 until GetMenuItems returns nothing for this site, so the
            // tiles never land on a page that already has tiles; for example, with pages 0 and 1
            // taken, page is 2.
            int siteId = SiteConnection.Instance.Site.Id;
            int page = 0;
            while (Database.Instance.GetMenuItems(siteId, 0, page).Any())
            {
                page++;
            }
            // Tiles fill a three-column grid row by row, each one cell: the fifth item (i = 4)
            // goes to column 1, row 1. SaveMenuItem's return is written back as Id so later code
            // sees the saved tile.
            for (int i = 0; i < items.Length; i++)
            {
                items[i].Site = siteId;
                items[i].PageNo = page;
                items[i].Column = i % 3;
                items[i].Row = i / 3;
                items[i].ColumnSpan = items[i].RowSpan = 1;
                items[i].Id = Database.Instance.SaveMenuItem(items[i]);
            }
            // Each left swipe moves one page on from page 0, so this assumes the dashboard is
            // showing its first page; page 2 needs two swipes.
            for (int i = 0; i < page; i++)
            {
                app.Do("swipe left");
            }
            // Waits for the first tile's name in quotes, so at least one item must be passed or
            // items[0] throws.
            app.WaitForScreen("\"" + items[0].Name + "\"");
        }

        /// <summary>The n-th tile of that type on the shown page.</summary>
        internal static T Tile<T>(int n = 0) where T : View =>
            AndroidHost.Run(() => AndroidHost.Descendants(AndroidHost.FindView("gridLayout")).OfType<T>().ElementAt(n));

        /// <summary>A launcher action on a view, named by its line on the screen.</summary>
        internal static void Act(AppDriver app, string action, View view, string args = "")
        {
            // IndexOf gives -1 for a view not listed, which makes n zero and fails the assert
            // before any action is sent; otherwise n is the 1-based position the launcher expects.
            int n = ScreenText.Listed().IndexOf(view) + 1;
            Assert.True(n > 0, "the view is not on the screen");
            app.Do(action + " #" + n + args);
        }

        /// <summary>
        /// Takes the same lock the tests use when changing State, so the event list is not read
        /// while it is being changed.
        /// </summary>
        private bool HasEvent(string text)
        {
            lock (State)
            {
                return State.Events.Any(e => e.Name.Contains(text));
            }
        }

        /// <summary>
        /// Background resource ids are read on the UI thread; the tests compare them to drawables
        /// to tell on, off and locked icons apart.
        /// </summary>
        private static int Background(View view) => AndroidHost.Run(() => view.BackgroundResourceId);

        [Fact]
        public void AnOutputTileTogglesOnlyItsOutputAndItsIconFollowsTheStatus()
        {
            app.LogInToDemo();
            lock (State)
            {
                // Output 5 is turned on beforehand so that the final assert can show that toggling
                // output 1 left it alone.
                State.Outputs[4].On = true;
            }
            ShowTiles(app, new MenuItem { Type = 17, Name = "Hall bulb", OutputNo = 0, InputNo = -1 });
            // The tile's first child is the button that both takes the click and carries the icon
            // checked below.
            var button = Tile<BulbWidget>().GetChildAt(0);
            app.WaitFor(() => Background(button) == Resource.Drawable.svg_widget_relaybulbhq_phone, "the off icon");

            // Each click must first change the controller's output and then the icon, so the wait
            // order checks that the icon follows the reported status rather than the click.
            Act(app, "click", button);
            app.WaitFor(() => State.Outputs[0].On, "output 1 on");
            app.WaitFor(() => Background(button) == Resource.Drawable.svg_widget_relaybulbhq, "the on icon");
            Act(app, "click", button);
            app.WaitFor(() => !State.Outputs[0].On, "output 1 off");
            app.WaitFor(() => Background(button) == Resource.Drawable.svg_widget_relaybulbhq_phone, "the off icon again");
            // 'x' everywhere else: the other outputs kept their states.
            Assert.True(State.Outputs[4].On);
            Assert.False(HasEvent("refused"));
        }

        [Fact]
        public void AnOutputTileOutsideTheUsersZonesOrWithACodeNumberAbove31SendsNothing()
        {
            // Piotr (2222) may use zone 1 only; output 2 (Garden light) belongs to zone 4.
            LogIn(app, "2222");
            // Three tiles at grid positions 0, 1 and 2: one outside the user's zones, and two that
            // require a code.
            ShowTiles(app,
                new MenuItem { Type = 16, Name = "Garden", OutputNo = 1, InputNo = -1 },
                new MenuItem { Type = 16, Name = "Hall", OutputNo = 0, InputNo = -1, CodeRequired = true },
                new MenuItem { Type = 16, Name = "Heating", OutputNo = 3, InputNo = -1, CodeRequired = true });
            // Touching a tile for an output outside the user's zones must open no code dialog at
            // all.
            Act(app, "click", Tile<OneZeroWidget>(0).GetChildAt(0));
            Assert.Empty(AndroidHost.Dialogs);

            // A user numbered above 31 is refused after the code; the stand-in numbers its users
            // 0-31, so the number is set on the link's rights.
            SiteConnection.Instance.Access.UserNo = 40;
            Act(app, "click", Tile<OneZeroWidget>(1).GetChildAt(0));
            app.EnterCode("2222");
            // No dialog after the code shows that the refusal was silent and sent no command.
            Assert.Empty(AndroidHost.Dialogs);

            // A wrong code is refused with a message.
            SiteConnection.Instance.Access.UserNo = 2;
            Act(app, "click", Tile<OneZeroWidget>(1).GetChildAt(0));
            app.EnterCode("1234");
            Assert.Equal(AppDriver.Text(Resource.String.user_not_found), app.WaitForDialogMessage());
            // The message dialog is dismissed so that the next tile press is not blocked by it.
            app.Do("dialog " + AppDriver.Text(Resource.String.Ok));

            // The right code switches an output: the first and only command the controller got.
            Act(app, "click", Tile<OneZeroWidget>(2).GetChildAt(0));
            app.EnterCode("2222");
            app.WaitFor(() => State.Outputs[3].On, "output 4 on");
            lock (State)
            {
                // Exactly one "Outputs by" event proves the earlier refused presses sent nothing,
                // and outputs 1 and 2 stay off.
                Assert.Single(State.Events, e => e.Name.StartsWith("Outputs by"));
                Assert.False(State.Outputs[0].On || State.Outputs[1].On);
            }
        }

        [Fact]
        public void ASmallerControllerGetsCommandsOf32Positions()
        {
            // A driver of its own with a Neo controller, disposed by the using block; the demo
            // tile and the inputs list must both work with it, and no refused event may appear.
            using (var neo = new AppDriver(DeviceType.Neo))
            {
                neo.LogInToDemo();
                var neoState = neo.Controller.State;
                neo.Do("click \"Hall light\"");
                neo.WaitFor(() => neoState.Outputs[0].On, "output 1 on");
                neo.Do("click Inputs");
                neo.WaitForView("inputs_listView");
                neo.Do("check inputlistitem_checkbox");
                neo.WaitFor(() => neoState.Inputs[0].Locked, "input 1 locked");
                lock (neoState)
                {
                    Assert.DoesNotContain(neoState.Events, e => e.Name.Contains("refused"));
                }
            }
        }

        [Fact]
        public void TheSwitchTileSwitchesItsOutputOnAndOff()
        {
            app.LogInToDemo();
            ShowTiles(app, new MenuItem { Type = 32, Name = "Heating", OutputNo = 3, InputNo = -1 });
            // The Switch view sits inside the SwitchWidget; it is looked up on the UI thread and
            // must be shown and enabled before it is checked.
            var sw = AndroidHost.Run(() => AndroidHost.Descendants(Tile<SwitchWidget>()).OfType<Switch>().First());
            app.WaitFor(() => AndroidHost.Shown(sw) && sw.Enabled, "the switch shown");
            Act(app, "check", sw);
            app.WaitFor(() => State.Outputs[3].On, "output 4 on");
            Act(app, "check", sw);
            app.WaitFor(() => !State.Outputs[3].On, "output 4 off");
        }

        [Fact]
        public void ACodeProtectedSwitchTileStaysOffUntilTheCodeSwitchesItsOutput()
        {
            app.LogInToDemo();
            ShowTiles(app, new MenuItem { Type = 32, Name = "Heating", OutputNo = 3, InputNo = -1, CodeRequired = true });
            var sw = AndroidHost.Run(() => AndroidHost.Descendants(Tile<SwitchWidget>()).OfType<Switch>().First());
            app.WaitFor(() => AndroidHost.Shown(sw) && sw.Enabled, "the switch shown");
            Act(app, "check", sw);
            // Right after the check, with the code not yet entered, the switch must still read
            // unchecked.
            Assert.False(AndroidHost.Run(() => sw.Checked));
            // EnterCode with no argument is expected to carry a code the controller accepts, since
            // output 4 must then turn on.
            app.EnterCode();
            app.WaitFor(() => State.Outputs[3].On, "output 4 on");
            // The switch turns on only after the output does, following the controller rather than
            // the user's tap.
            app.WaitFor(() => sw.Checked, "the switch on with the output");
        }

        [Fact]
        public void TheWicketTileOpensTheWicketOrTogglesItsOutput()
        {
            app.LogInToDemo();
            // The demo dashboard's wicket tile sends the wicket command.
            app.Do("click Wicket");
            // The demo tile must produce a wicket event and no outputs command, which tells the
            // two commands apart.
            app.WaitFor(() => HasEvent("Wicket opened by Manager"), "the wicket opened");
            Assert.False(HasEvent("Outputs by"));

            ShowTiles(app, new MenuItem { Type = 33, Name = "Gate", OutputNo = 2, InputNo = -1 });
            Act(app, "click", Tile<WicketWidget>().GetChildAt(0));
            app.WaitFor(() => State.Outputs[2].On, "output 3 on");
        }

        [Fact]
        public void OutputGroupTilesSwitchTheControllableOutputsOfTheirSetInTheUsersZones()
        {
            // Anna (1111) may use zones 1 and 2.
            LogIn(app, "1111");
            // The set holds outputs 1, 2, 4, 6 and 8 (indices 0, 1, 3, 5, 7); only those the user
            // may control and that are in the user's zones should switch.
            var set = new OutputSet { Site = SiteConnection.Instance.Site.Id };
            foreach (int no in new[] { 0, 1, 3, 5, 7 })
            {
                set.Set(no, true);
            }
            int setId = Database.Instance.SaveOutputSet(set);
            lock (State)
            {
                // Output 3 is on and not in the set, so it must still be on after "All off".
                State.Outputs[2].On = true;
            }
            ShowTiles(app,
                new MenuItem { Type = 34, Name = "All on", OutputSetId = setId },
                new MenuItem { Type = 35, Name = "All off", OutputSetId = setId });

            app.Do("click \"All on\"");
            app.WaitFor(() => State.Outputs[0].On && State.Outputs[3].On && State.Outputs[5].On, "outputs 1, 4 and 6 on");
            app.Do("click \"All off\"");
            app.WaitFor(() => !State.Outputs[0].On && !State.Outputs[3].On && !State.Outputs[5].On, "outputs 1, 4 and 6 off");
            // Garden light (zone 4) and the siren (no control) were left out; output 3 is not in the set.
            Assert.False(HasEvent("has no rights"));
            Assert.False(State.Outputs[1].On || State.Outputs[7].On);
            Assert.True(State.Outputs[2].On);
        }

        [Fact]
        public void TheOutputsListSwitchesOneOutput()
        {
            app.LogInToDemo();
            app.Do("click Lights");
            app.WaitForView("outputsActivity_outputsList");
            Assert.Contains("TextView outputItem_Name \"Garden light\"", app.Screen);
            // FindView returns the first outputItem_Switch, the row for output 1; only that output
            // may change.
            var sw = AndroidHost.FindView("outputItem_Switch");
            Act(app, "click", sw);
            app.WaitFor(() => State.Outputs[0].On, "output 1 on");
            // The row image must switch to the on drawable once the status comes back.
            app.WaitForScreen("outputItem_Image src=on32");
            Assert.False(State.Outputs[1].On);
        }

        [Fact]
        public void ADoubleTapOnAnInputTileLocksAndUnlocksTheInput()
        {
            app.LogInToDemo();
            ShowTiles(app, new MenuItem { Type = 5, Name = "Front door", InputNo = 0, OutputNo = -1, AllowLock = true });
            var tile = Tile<InputWidget>();
            var button = tile.GetChildAt(0);
            // The button is the first child and the state image the last, whatever lies between
            // them.
            var image = tile.GetChildAt(tile.ChildCount - 1);
            app.WaitFor(() => Background(image) == Resource.Drawable.in_grey, "the closed input icon");

            // Two clicks in a row make the double tap; a single click is not enough to change the
            // lock.
            Act(app, "click", button);
            Act(app, "click", button);
            app.WaitFor(() => State.Inputs[0].Locked, "input 1 locked");
            app.WaitFor(() => Background(image) == Resource.Drawable.in_locked, "the locked icon");
            Act(app, "click", button);
            Act(app, "click", button);
            app.WaitFor(() => !State.Inputs[0].Locked, "input 1 unlocked");
        }

        [Fact]
        public void WithoutTheLockRightNoInputIsLockedFromTheTileOrTheList()
        {
            // Piotr (2222) may not lock inputs.
            LogIn(app, "2222");
            ShowTiles(app, new MenuItem { Type = 5, Name = "Front door", InputNo = 0, OutputNo = -1, AllowLock = true });
            var button = Tile<InputWidget>().GetChildAt(0);
            Act(app, "click", button);
            Act(app, "click", button);

            // The list shows his zone's inputs, with the boxes disabled.
            for (int i = 0; i < 10 && !app.Screen.Contains("\"Inputs\""); i++)
            {
                app.Do("swipe right");
            }
            app.Do("click Inputs");
            app.WaitForView("inputs_listView");
            var screen = app.Screen;
            Assert.Contains("\"Smoke detector\"", screen);
            Assert.DoesNotContain("\"Bedroom motion\"", screen);
            // No line for an unchecked box followed directly by a line break means no box on the
            // list was shown in the plain enabled form.
            Assert.DoesNotContain("inputlistitem_checkbox [ ]\n", screen);

            // A command that follows is answered after any that went before.
            app.Do("back").Do("click \"Hall light\"");
            app.WaitFor(() => State.Outputs[0].On, "output 1 on");
            Assert.False(HasEvent("Inputs by"));
            Assert.False(HasEvent("may not lock inputs"));
        }

        [Fact]
        public void TickingBoxesInTheInputsListSendsTheWholeMaskAndTheListShowsTheLocks()
        {
            app.LogInToDemo();
            lock (State)
            {
                // Inputs 5 and 6 start locked so that the list has to show read locks, and so that
                // the untouched input 5 can show that the mask was sent whole.
                State.Inputs[4].Locked = State.Inputs[5].Locked = true;
            }
            app.Do("click Inputs");
            app.WaitForView("inputs_listView");
            var list = (ListView)AndroidHost.FindView("inputs_listView");
            // Rows are addressed by their position among the ListView's children, which assumes
            // every row of interest is laid out on screen.
            View Box(int row) => AndroidHost.Run(() => list.GetChildAt(row).FindViewById(Resource.Id.inputlistitem_checkbox));
            app.WaitFor(() => ((CheckBox)Box(5)).Checked, "input 6 shown locked");

            Act(app, "check", Box(0));
            Act(app, "check", Box(2));
            Act(app, "check", Box(5));
            // Ticking rows 0 and 2 locks inputs 1 and 3, and unticking row 5 unlocks input 6.
            app.WaitFor(() => State.Inputs[0].Locked && State.Inputs[2].Locked && !State.Inputs[5].Locked, "inputs 1 and 3 locked, 6 unlocked");
            app.WaitFor(() => AndroidHost.Run(() => ((ImageView)list.GetChildAt(2).FindViewById(Resource.Id.inputlistitem_stateicon)).ImageResourceId) == Resource.Drawable.ic_padlock_outline_locked_white_24dp, "input 3 shown locked");
            lock (State)
            {
                Assert.True(State.Inputs[4].Locked);
                Assert.False(State.Inputs[1].Locked);
                // With a single "Inputs by" event, input 5 still locked and input 2 still
                // unlocked, the one command sent must have carried every lock state.
                Assert.Single(State.Events, e => e.Name.StartsWith("Inputs by"));
            }
        }
    }
}
