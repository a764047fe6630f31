/*
 * Each test drives the app end to end through AppDriver. It logs into the demo site, sends text
 * commands such as "click", "menu", "type", "swipe", "item", "check" and "dialog", then waits on
 * or asserts three things: the shown views, the rows in Database, and the DeviceState behind
 * app.Controller. View lookups run on the UI side through AndroidHost.Run and are turned into the
 * "#n" references that commands take. Tests take a lock on app.Controller.State whenever they
 * change it and in most places where they read it. Helpers that add or change tiles redraw or
 * swipe to the page before acting on it.
 */
using System.Collections.Generic;
using System.Linq;
using Android.Host;
using Android.Views;
using Android.Widget;
using DraviNor.Droid;
using DraviNor.Droid.Views;
using DraviNor.Launcher;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Xunit;
using MenuItem = DraviNor.Model.Beans.MenuItem;

namespace DraviNor.Tests
{
    /// <summary>
    /// Dashboard editing and alarm control (jobs 19-29): define mode and the tile popup, the tile
    /// and macro editors, rebuilding from the controller's config, grid size, the code dialog,
    /// arming, the zone screen, fire and panic, app and controller macros; driven through the
    /// launcher against the controller stand-in.
    /// </summary>
    public class DashboardTests : System.IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test, so each test starts with its
        /// own AppDriver.
        /// </summary>
        private readonly AppDriver app = new AppDriver();

        /// <summary>
        /// xUnit calls this after each test because the class implements IDisposable, so the driver
        /// is released even when a test fails.
        /// </summary>
        public void Dispose() => app.Dispose();

        /// <summary>The "#n" reference the launcher gives a shown view.</summary>
        private static string Ref(View view) => "#" + (AndroidHost.Run(() => ScreenText.Listed().IndexOf(view)) + 1);

        /// <summary>
        /// Gives nothing while another activity is on top, so Captions then returns an empty list
        /// and Tile throws from First; that is why tests wait for gridLayout or MainActivity before
        /// using them.
        /// </summary>
        private static IEnumerable<MenuItemWidget> Tiles() =>
            AndroidHost.TopActivity is MainActivity main ? AndroidHost.Descendants(main.FindViewById(Resource.Id.gridLayout)).OfType<MenuItemWidget>() : Enumerable.Empty<MenuItemWidget>();

        /// <summary>The captions of the dashboard's tiles in grid order ("" for an empty cell).</summary>
        private static List<string> Captions() => AndroidHost.Run(() =>
            Tiles().Select(t => AndroidHost.Descendants(t).OfType<TextView>().FirstOrDefault()?.Text ?? "").ToList());

        /// <summary>The tile's button, by the tile's caption.</summary>
        private static View Tile(string caption) => AndroidHost.Run(() =>
            Tiles().First(t => AndroidHost.Descendants(t).OfType<TextView>().Any(v => v.Text == caption)).GetChildAt(0));

        /// <summary>
        /// Empty cells are the tiles whose item Type is 0, counted in grid order from 0, so
        /// EmptyCell(0) is the first free cell of the shown page; child 0 is the tile's button, as
        /// in Tile.
        /// </summary>
        private static View EmptyCell(int n) => AndroidHost.Run(() => Tiles().Where(t => t.Item.Type == 0).ElementAt(n).GetChildAt(0));

        /// <summary>A check box of the shown picker of that type, by its text.</summary>
        private static CheckBox Box<T>(string text) where T : View => AndroidHost.Run(() =>
            AndroidHost.Descendants(AndroidHost.TopActivity.Window.DecorView).OfType<T>().SelectMany(p => AndroidHost.Descendants(p)).OfType<CheckBox>().First(b => b.Text == text));

        /// <summary>
        /// The first ListView under widgetEditSettings is the macro editor's step list; "item"
        /// commands pick its rows by index from 0.
        /// </summary>
        private static ListView StepList() => AndroidHost.Run(() => AndroidHost.Descendants(AndroidHost.FindView("widgetEditSettings")).OfType<ListView>().First());

        /// <summary>The macro editor's step rows as shown.</summary>
        private static List<string> Steps() => AndroidHost.Run(() => AndroidHost.Descendants(StepList()).OfType<TextView>().Select(v => v.Text).ToList());

        /// <summary>
        /// Calls GetSiteDemo on every use; the tests only need its Id to query the demo site's
        /// tiles and macro steps.
        /// </summary>
        private static Site Demo => Database.Instance.GetSiteDemo();

        /// <summary>
        /// Taps a tile in define mode once its page has been shown a moment (a tap within 100 ms
        /// of drawing is taken as the tap that drew it), then presses the popup's item.
        /// </summary>
        private void Popup(System.Func<View> tile, string item)
        {
            // The tile is passed as a Func so it is looked up only after this wait, against the
            // grid as it is drawn now rather than as it was before the last change.
            app.WaitForTilesDrawn();
            app.Do("click " + Ref(tile()));
            // The popup item is named by its resource name, for example popup_delete, popup_cut,
            // popup_copy, popup_insert or popup_edit.
            app.Do("menu " + item);
        }

        /// <summary>Changes a dashboard tile as stored, then redraws the page.</summary>
        private void ChangeTile(string name, System.Action<MenuItem> change)
        {
            // Place 0 with third argument 0 lists the tiles of the first page, the one the tests
            // start on; First throws if no tile there has that name.
            var item = Database.Instance.GetMenuItems(Demo.Id, 0, 0).First(i => i.Name == name);
            change(item);
            Database.Instance.SaveMenuItem(item);
            // Swiping away and back redraws the first page from the stored tiles, and the wait on
            // the caption confirms the redraw before the test goes on.
            app.Do("swipe left").Do("swipe right");
            app.WaitForScreen("\"" + name + "\"");
        }

        /// <summary>
        /// Opens the tile editor on a new tile in the first empty cell of page 2 and steps back to
        /// the macro type; returns the previous-type tile's reference.
        /// </summary>
        private string NewMacroTile()
        {
            app.LogInToDemo();
            app.EnterDefineMode();
            app.Do("swipe left").Do("swipe left");
            // Waiting for the Battery limits caption shows the two swipes have reached that page
            // before its empty cell is looked up.
            app.WaitForScreen("\"Battery limits\"");
            // dodaj_imgbackground is the popup item an empty cell offers for adding a tile.
            Popup(() => EmptyCell(0), "dodaj_imgbackground");
            app.WaitForView("widgetEditName");
            // The previous-type arrow in widgetEditTiles; one click steps the new tile back to the
            // macro type. The macro editor test clicks the same reference again inside the step
            // editor to step back through step types.
            string prev = Ref(AndroidHost.Run(() => AndroidHost.Descendants(AndroidHost.FindView("widgetEditTiles")).OfType<Droid.Widgets.PrevWidget>().First().GetChildAt(0)));
            app.Do("click " + prev);
            app.WaitForScreen("MacroView");
            return prev;
        }

        [Fact]
        public void DefineModeDeletesCutsCopiesAndPastesTilesThatStayAfterARestart()
        {
            app.LogInToDemo();
            app.EnterDefineMode();
            // Trace of the first page: "Arm, Night arm, Disarm, Lights" becomes "", Night arm,
            // Disarm, Lights after the delete. Cutting Night arm into the first empty cell gives
            // Night arm, "", and copying Disarm into the then-first empty cell gives Night arm,
            // Disarm, Disarm.
            Popup(() => Tile("Arm"), "popup_delete");
            app.WaitFor(() => Captions().FirstOrDefault() == "", "the first cell empty");
            Popup(() => Tile("Night arm"), "popup_cut");
            Popup(() => EmptyCell(0), "popup_insert");
            app.WaitFor(() => Captions().Take(2).SequenceEqual(new[] { "Night arm", "" }), "the cut tile pasted into the first cell");
            Popup(() => Tile("Disarm"), "popup_copy");
            Popup(() => EmptyCell(0), "popup_insert");
            app.WaitFor(() => Captions().Take(3).SequenceEqual(new[] { "Night arm", "Disarm", "Disarm" }), "the copy pasted");

            // Edit opens the tile editor on the tile.
            Popup(() => Tile("Lights"), "popup_edit");
            // Backing out of the editor saves nothing, which is why Lights is still the fourth
            // caption after the restart.
            Assert.Equal("Lights", ((EditText)app.WaitForView("widgetEditName")).Text);
            app.Do("back");
            // Define mode is ended from the site menu; the title check shows the define-mode title
            // is no longer shown.
            app.Do("click menu_site").Do("menu site_menu_define_end");
            app.WaitFor(() => app.Top.Title != AppDriver.Text(Resource.String.info_prog_mode), "define mode left");

            // After Reset and Launch the app starts again from its start screen, so the captions
            // checked after logging into the demo come from what was stored, not from views left
            // open.
            AndroidHost.Reset();
            app.Launch();
            app.WaitForView("startDemo");
            app.Do("click startDemo");
            app.WaitForView("gridLayout");
            app.WaitFor(() => Captions().Take(4).SequenceEqual(new[] { "Night arm", "Disarm", "Disarm", "Lights" }), "the edited page after a restart");
        }

        [Fact]
        public void TheTileEditorSetsTheTypeNameAndSetsOfATile()
        {
            app.LogInToDemo();
            app.EnterDefineMode();
            Popup(() => Tile("Hall light"), "popup_edit");
            app.WaitForView("widgetEditName");
            // The next type (1/0 switch) starts blank: its output, input and code flag are set anew.
            app.Do("click " + Ref(AndroidHost.Run(() => AndroidHost.Descendants(AndroidHost.FindView("widgetEditTiles")).OfType<Droid.Widgets.NextWidget>().First().GetChildAt(0))));
            app.WaitForScreen("OneZeroWidget");
            app.Do("type widgetEditName Porch");
            // "click" toggles a box of the blank 1/0 switch from unchecked, while "check ...
            // on/off" sets a box outright whatever state it had.
            app.Do("click " + Ref(Box<SelectOutputsView>("Garden light")));
            app.Do("click " + Ref(Box<SelectInputsView>("Terrace door")));
            app.Do("check " + Ref(AndroidHost.FindViewByText(AppDriver.Text(Resource.String.label_code_required))) + " on");
            app.Do("menu miSave");
            app.WaitForScreen("\"Porch\"");
            var porch = Database.Instance.GetMenuItems(Demo.Id, 0, 0).Single(i => i.Name == "Porch");
            // Pickers number from 0, so the test expects Garden light as output 1 and Terrace door
            // as input 13; type 16 is the 1/0 switch the next arrow stepped to.
            Assert.Equal(new object[] { (byte)16, 1, 13, true }, new object[] { porch.Type, porch.OutputNo, porch.InputNo, porch.CodeRequired });

            // A set: the lights tile switches outputs 2 and 4 instead of 1 and 2.
            Popup(() => Tile("Lights"), "popup_edit");
            app.WaitForView("widgetEditName");
            // Trace of the output set: it starts as {0, 1}, Hall light off leaves {1}, and Heating
            // on gives {1, 3}. That is outputs 2 and 4 when counted from 1.
            app.Do("check " + Ref(Box<SelectOutputsView>("Hall light")) + " off");
            app.Do("check " + Ref(Box<SelectOutputsView>("Heating")) + " on");
            app.Do("menu miSave");
            app.WaitForView("gridLayout");
            var lights = Database.Instance.GetMenuItems(Demo.Id, 0, 0).Single(i => i.Name == "Lights");
            var set = Database.Instance.GetOutputSet(lights.OutputSetId);
            // set.Get serves as the filter over indexes 0 to 47, so the result lists every set
            // output in ascending order.
            Assert.Equal(new[] { 1, 3 }, Enumerable.Range(0, 48).Where(set.Get));
        }

        [Fact]
        public void TheMacroEditorAddsEditsMovesAndDeletesSteps()
        {
            string prev = NewMacroTile();
            app.Do("type widgetEditName Evening");
            // The first ImageView under widgetEditSettings is taken as the add-step button and is
            // reused for both steps.
            string add = Ref(AndroidHost.Run(() => AndroidHost.Descendants(AndroidHost.FindView("widgetEditSettings")).OfType<ImageView>().First()));

            // Step 1: arm the ground floor; step 2: a pause (three types back from arming).
            app.Do("click " + add);
            // place 2 shows the editor is open on a macro step; place 0 is the tile editor the
            // step editor returns to.
            app.WaitFor(() => app.Top is WidgetEditActivity edit && edit.place == 2, "the step editor");
            app.Do("click " + Ref(Box<SelectZonesView>("Ground floor")));
            app.Do("menu miSave");
            // rows=n in the screen text is the number of steps listed so far.
            app.WaitForScreen("rows=1");
            app.Do("click " + add);
            app.WaitFor(() => app.Top is WidgetEditActivity edit && edit.place == 2, "the step editor");
            // The arrow reference kept from NewMacroTile still steps types back here in the step
            // editor.
            app.Do("click " + prev).Do("click " + prev).Do("click " + prev);
            app.WaitForScreen("SleepWidget");
            // The first EditText of the pause step's settings receives 2 as its length.
            app.Do("type " + Ref(AndroidHost.Run(() => AndroidHost.Descendants(AndroidHost.FindView("widgetEditSettings")).OfType<EditText>().First())) + " 2");
            app.Do("menu miSave");
            app.WaitForScreen("rows=2");
            string arm = AppDriver.Text(Resource.String.widget_arm), pause = AppDriver.Text(2131821486);
            Assert.Equal(new[] { arm, pause }, Steps());

            // Move the pause up, rename the arming step, then delete the pause.
            app.Do("item " + Ref(StepList()) + " 1").Do("menu itEditActionUp");
            app.WaitFor(() => Steps().SequenceEqual(new[] { pause, arm }), "the pause moved up");
            // Steps are stored as soon as they move: read with place 2 under the page-2 tile of
            // type 98, their Columns must order pause (95) before arm (1), and no two steps may
            // share a Column.
            var stored = Database.Instance.GetMenuItems(Demo.Id, 2, Database.Instance.GetMenuItems(Demo.Id, 0, 2).Single(i => i.Type == 98).Id).ToList();
            Assert.Equal(new byte[] { 95, 1 }, stored.OrderBy(a => a.Column).Select(a => a.Type));
            Assert.Equal(2, stored.Select(a => a.Column).Distinct().Count());
            // After the move, row 1 is the arming step, so editing it opens the arm type.
            app.Do("item " + Ref(StepList()) + " 1").Do("menu itEditAction");
            app.WaitForScreen("ArmWidget");
            app.Do("type widgetEditName Leave");
            app.Do("menu miSave");
            app.WaitFor(() => app.Top is WidgetEditActivity edit && edit.place == 0 && Steps().SequenceEqual(new[] { pause, "Leave" }), "the renamed step");
            // Row 0 is the pause after the move, so only the renamed arming step remains.
            app.Do("item " + Ref(StepList()) + " 0").Do("menu itDeleteAction");
            app.WaitFor(() => Steps().SequenceEqual(new[] { "Leave" }), "the pause deleted");
            app.Do("menu miSave");
            app.WaitForScreen("\"Evening\"");

            var macro = Database.Instance.GetMenuItems(Demo.Id, 0, 2).Single(i => i.Name == "Evening");
            var step = Database.Instance.GetMenuItems(Demo.Id, 2, macro.Id).Single();
            var zones = Database.Instance.GetZoneSet(step.ZoneSetId);
            // Only Zone0 is set, from the Ground floor box ticked in the first step, and the type
            // 98 tile keeps the name typed at the start.
            Assert.Equal(new object[] { (byte)98, "Leave", (byte)1, true, false }, new object[] { macro.Type, step.Name, step.Type, zones.Zone0, zones.Zone1 });
        }

        [Fact]
        public void BackFromTheEditorAfterTappingANewTilesPreviewLeavesTheDashboardAsItWas()
        {
            NewMacroTile();
            // A tap on the preview cycles its icon, which the tile stores.
            app.Do("click " + Ref(AndroidHost.Run(() => AndroidHost.Descendants(AndroidHost.FindView("widgetEditTiles")).OfType<Droid.Widgets.MacroWidget>().First().GetChildAt(0))));
            // Back leaves the editor unsaved, and the check shows that no type 98 tile reached
            // page 2 even though the preview tap stored an icon on the tile.
            app.Do("back");
            app.WaitForView("gridLayout");
            Assert.DoesNotContain(Database.Instance.GetMenuItems(Demo.Id, 0, 2), i => i.Type == 98);
        }

        [Fact]
        public void RebuildingTheMenuTakesTheTilesFromTheControllersConfig()
        {
            app.LogInToDemo();
            // The name is changed only in the controller, whose config names its type 15 tile
            // after output 0, so a Porch light tile can only come from the downloaded config.
            lock (app.Controller.State)
            {
                app.Controller.State.Outputs[0].Name = "Porch light";
            }
            OpenSettings();
            app.Do("click \"" + AppDriver.Text(Resource.String.card_menu_settings_03_04) + "\"");
            // The first OK confirms the rebuild; the info dialog that follows is checked by its
            // text, then closed before going back to the dashboard.
            app.Do("dialog " + AppDriver.Text(Resource.String.btn_ok));
            Assert.Equal(AppDriver.Text(Resource.String.dialog_info_change_menu_5), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.btn_ok)).Do("back");
            app.WaitForScreen("\"Porch light\"");
            Assert.Contains(Database.Instance.GetMenuItems(Demo.Id, 0, 0), i => i.Name == "Porch light" && i.Type == 15);
        }

        [Fact]
        public void ALargerGridRepacksTheTilesAndABadMarginIsOnlyLogged()
        {
            app.LogInToDemo();
            // A macro with one wicket step (type 33) is added first, so the repack can be seen to
            // keep macro steps.
            AddMacro(false, new MenuItem { Type = 33, Var1U = true });
            // Two swipes right return from page 2 to the first page, and OpenSettings then swipes
            // one page on.
            app.Do("swipe right").Do("swipe right");
            OpenSettings();
            app.Do("click \"" + AppDriver.Text(Resource.String.card_menu_settings_10) + "\"");
            app.WaitForView("rbGridSize2");
            // The second grid-size button is stored as gridsize 1. "abc" is not a number, so the
            // extra margin keeps its -1 default and the failed save is logged under
            // GeneralSettingsActivity.OnSave.
            app.Do("click rbGridSize2").Do("type etExtraMargin abc").Do("menu miSave");
            app.WaitFor(() => app.Top is SettingsActivity, "the settings hub");
            // The final swipe right shows the first page, which holds all the tiles once they are
            // repacked.
            app.Do("back").Do("swipe right");
            // Six rows of four: both pages' tiles on the first page.
            app.WaitFor(() => Captions().Count == 24 && Captions().Contains("Arm") && Captions().Contains("Exit"), "the tiles repacked");
            Assert.Equal(1, Database.Instance.GetIntParameter("site." + Demo.Id + ".menu.gridsize", 0));
            Assert.Equal(-1, Database.Instance.GetIntParameter("app.extra.margin", -1));
            Assert.Contains(Database.Instance.GetLogItems(), l => l.Place == "GeneralSettingsActivity.OnSave");
            // The macro keeps its step.
            Assert.Single(Database.Instance.GetMenuItems(Demo.Id, 2, Database.Instance.GetMenuItems(Demo.Id, 0).Single(i => i.Name == "Evening").Id));
        }

        [Fact]
        public void ThePanelCodeCheckRefusesAnUnknownCodeAndArmsTheZonesOfAKnownOne()
        {
            app.LogInToDemo();
            // The Arm tile is set to ask for a code; 9999 matches no user, so the app shows
            // user_not_found and access_denied.
            ChangeTile("Arm", i => i.CodeRequired = true);
            app.Do("click Arm");
            app.EnterCode("9999");
            Assert.Equal(AppDriver.Text(Resource.String.user_not_found), app.WaitForDialogMessage());
            Assert.Contains("\"" + AppDriver.Text(Resource.String.access_denied) + "\"", app.Screen);
            // Only Enter's press asks the controller, not its release: one failed check by the
            // time a status pushed after the reply has come (read in order).
            app.WaitFor(() => !SiteConnection.Instance.LongTakingAction, "the reply to the code");
            // The status seen before the wait is kept so the next wait can detect a newer one,
            // which comes after the code reply.
            var status = SiteConnection.Instance.LastStatus;
            app.WaitFor(() => SiteConnection.Instance.LastStatus != status, "a status after that reply");
            lock (app.Controller.State)
            {
                // Assert.Single fails if both the press and the release of Enter reached the
                // controller.
                Assert.Single(app.Controller.State.Events, e => e.Name == "Code check failed");
            }
            app.Do("dialog OK");

            // Piotr's code: only his zone (the ground floor) is armed.
            app.Do("click Arm");
            app.EnterCode("2222");
            app.WaitFor(() => Zone(0).Armed, "the ground floor armed");
            // Zone 1 must be neither armed nor counting an exit timer, so it was not armed even
            // with a delay.
            Assert.False(Zone(1).Armed || Zone(1).ExitTimer > 0);

            // His code disarms his zone only, though the login's code could disarm both.
            app.WaitFor(() => AndroidHost.Dialogs.Count == 0, "the arming dialog gone");
            lock (app.Controller.State)
            {
                // Zone 1 is armed behind the app's back so that disarming with the same code can
                // be seen to leave it armed.
                app.Controller.State.Zones[1].Armed = true;
            }
            ChangeTile("Disarm", i => i.CodeRequired = true);
            app.Do("click Disarm");
            app.EnterCode("2222");
            app.WaitFor(() => !Zone(0).Armed, "the ground floor disarmed");
            Assert.True(Zone(1).Armed);
            // The events still hold the failed check from the unknown code earlier in the test.
            Assert.Contains(app.Controller.State.Events, e => e.Name == "Code check failed");
        }

        [Fact]
        public void ArmNightArmAndDisarmTilesShowTheExitTimerAndTheZonesState()
        {
            app.LogInToDemo();
            lock (app.Controller.State)
            {
                // A nonzero exit delay gives the zones an exit timer, which the app shows in the
                // progress dialog while arming.
                app.Controller.State.ExitDelay = 2;
            }
            app.Do("click Arm");
            // The message is the pending text followed, on its next line, by the ground floor with
            // its timer.
            app.WaitFor(() => (AndroidHost.FindView("progress_message") as TextView)?.Text.StartsWith(AppDriver.Text(Resource.String.widget_arm_pending) + "\nGround floor: ") == true, "the exit timer in the progress dialog");
            app.WaitFor(() => AndroidHost.Dialogs.Count == 0 && app.Controller.State.Zones.All(z => z.Armed && !z.Night), "every zone armed and the dialog gone");
            // A dimmed tile has a colour filter on its background: the Arm tile is dimmed once
            // every zone is armed, and after disarming the filter moves to the Disarm tile.
            app.WaitFor(() => Tile("Arm").Background.ColorFilter != null, "the arming tile dimmed");

            app.Do("click Disarm");
            app.WaitFor(() => AndroidHost.Dialogs.Count == 0 && app.Controller.State.Zones.All(z => !z.Armed), "every zone disarmed and the dialog gone");
            app.WaitFor(() => Tile("Arm").Background.ColorFilter == null && Tile("Disarm").Background.ColorFilter != null, "arming offered again");

            lock (app.Controller.State)
            {
                // A shorter delay lets night arming finish sooner; the check only needs every zone
                // armed in night mode.
                app.Controller.State.ExitDelay = 1;
            }
            app.Do("click \"Night arm\"");
            app.WaitFor(() => app.Controller.State.Zones.All(z => z.Armed && z.Night), "every zone night armed");
        }

        [Fact]
        public void ArmingAsksToConfirmANotReadyZoneAndRefusesWithoutAnAccessibleZone()
        {
            app.LogInToDemo();
            lock (app.Controller.State)
            {
                // Opening input 0 makes the ground floor not ready, as the wait on the status's
                // IsReady confirms before Arm is tapped.
                app.Controller.State.Inputs[0].Open = true;
            }
            app.WaitFor(() => SiteConnection.Instance.LastStatus?.Zones[0].IsReady == false, "the ground floor not ready");
            app.Do("click Arm");
            Assert.Equal(AppDriver.Text(Resource.String.widget_arm_noReady), app.WaitForDialogMessage());
            // Answering No sends nothing, so no zone is armed or has an exit timer.
            app.Do("dialog " + AppDriver.Text(Resource.String.all_No));
            Assert.True(app.Controller.State.Zones.All(z => z.ExitTimer == 0 && !z.Armed));
            app.Do("click Arm");
            app.WaitForDialogMessage();
            // OK arms even though the ground floor is not ready.
            app.Do("dialog " + AppDriver.Text(Resource.String.all_OK));
            app.WaitFor(() => AndroidHost.Dialogs.Count == 0 && Zone(0).Armed, "armed once confirmed");

            // A code whose zones the tile does not arm: nothing to send.
            ChangeTile("Night arm", i =>
            {
                i.CodeRequired = true;
                var zones = Database.Instance.GetZoneSet(i.ZoneSetId);
                zones.Zone0 = zones.Zone1 = false;
                Database.Instance.SaveZoneSet(zones);
            });
            app.Do("click \"Night arm\"");
            // 1111 passes the code check, so the refusal shown comes from the empty zone set
            // rather than from the code.
            app.EnterCode("1111");
            Assert.Equal(AppDriver.Text(Resource.String.errors_configure_zones), app.WaitForDialogMessage());
        }

        [Fact]
        public void TheZoneScreenArmsTheSelectedZonesAndDisarmsAll()
        {
            app.LogInToDemo();
            // ShowZoneScreen makes the tile open ArmActivity instead of sending at once.
            ChangeTile("Arm", i => i.ShowZoneScreen = true);
            app.Do("click Arm");
            app.WaitFor(() => app.Top is ArmActivity, "the zone screen");
            // Only Garage is ticked before sending, so zone 2 alone is armed and the screen
            // closes.
            app.Do("click Garage").Do("click arm_send_button");
            app.WaitFor(() => Zone(2).Armed && app.Top is MainActivity, "the garage armed and the screen closed");
            Assert.False(Zone(0).Armed || Zone(1).Armed || Zone(3).Armed);

            ChangeTile("Disarm", i => i.ShowZoneScreen = true);
            app.Do("click Disarm");
            app.WaitFor(() => app.Top is ArmActivity, "the zone screen");
            // The send-all button disarms the garage without any zone being picked first.
            app.Do("click arm_send_all_button");
            app.WaitFor(() => !Zone(2).Armed && app.Top is MainActivity, "all disarmed and the screen closed");
        }

        [Fact]
        public void PanicAndFireTilesRaiseTheAlarmInTheController()
        {
            app.LogInToDemo();
            // Panic and Fire are on the second page, so one swipe left shows them.
            app.Do("swipe left");
            app.WaitForScreen("\"Panic\"");
            app.Do("click Panic");
            app.WaitFor(() => app.Log.Contains("[toast] Panic alarm"), "the alarm message");
            // The messages item of the options menu must be visible and must carry the alarm icon.
            app.WaitFor(() => AndroidHost.OptionsMenu.FindItem(Resource.Id.menu_messages) is MenuItemImpl bell && bell.IsVisible && bell.IconId == Resource.Drawable.header_stat_alarm, "the alarm icon");
            app.Do("click Fire");
            app.WaitFor(() => app.Log.Contains("[toast] Fire alarm"), "the fire message");
            lock (app.Controller.State)
            {
                // Both alarms set Alarm on every zone, and the controller logs them in the order
                // tapped, each credited to the app's Manager user.
                Assert.True(app.Controller.State.Zones.All(z => z.Alarm));
                Assert.Equal(new[] { "Panic alarm from the app (Manager)", "Fire alarm from the app (Manager)" },
                    app.Controller.State.Events.Where(e => e.Type == Device.DeviceState.EvAlarm).Select(e => e.Name));
            }
        }

        /// <summary>Puts a macro tile named Evening with these steps into the first empty cell of page 2.</summary>
        private void AddMacro(bool codeRequired, params MenuItem[] steps)
        {
            var site = Demo;
            // Taken cells are collected as (Row, Column) pairs, and the 12 cells are walked row by
            // row over three columns. For example, if cells n=0 to 3 are taken, n=4 gives Row 1,
            // Column 1. First throws when all 12 are used.
            var used = Database.Instance.GetMenuItems(site.Id, 0, 2).Select(i => (i.Row, i.Column)).ToList();
            var cell = Enumerable.Range(0, 12).Select(n => (Row: n / 3, Column: n % 3)).First(c => !used.Contains(c));
            // Each step's Column is its place in the macro, and steps get no input or output (-1).
            for (int n = 0; n < steps.Length; n++)
            {
                steps[n].Site = site.Id;
                steps[n].Place = 2;
                steps[n].Column = n;
                steps[n].RowSpan = steps[n].ColumnSpan = 1;
                steps[n].InputNo = steps[n].OutputNo = -1;
            }
            // The macro is stored as a type 98 tile on page 2 together with its Actions, the form
            // the other tests look up.
            Common.AddMenuItem(new MenuItem { Site = site.Id, Place = 0, PageNo = 2, Row = cell.Row, Column = cell.Column, RowSpan = 1, ColumnSpan = 1, InputNo = -1, OutputNo = -1, Type = 98, Name = "Evening", CodeRequired = codeRequired, Actions = steps.ToList() });
            // Two swipes left show page 2, so the new tile can be clicked by its caption.
            app.Do("swipe left").Do("swipe left");
            app.WaitForScreen("\"Evening\"");
        }

        [Fact]
        public void AnAppMacroRunsItsStepsInOrder()
        {
            app.LogInToDemo();
            // Index 0 of each set is the first output and input, which the controller's events
            // name Hall light and Front door.
            var outputs = new OutputSet();
            outputs.Set(0, true);
            var inputs = new InputSet();
            inputs.Set(0, true);
            AddMacro(false,
                new MenuItem { Type = 95, SleepTime = 1 },
                new MenuItem { Type = 34, OutputSet = outputs },
                new MenuItem { Type = 96, InputSet = inputs },
                new MenuItem { Type = 93, RollerShutterControlType = 2, RollerShutterAction = 1 },
                new MenuItem { Type = 33, Var1U = true },
                new MenuItem { Type = 1, ZoneSet = new ZoneSet { Zone0 = true } });
            app.Do("click Evening");
            app.WaitFor(() => AndroidHost.Dialogs.Count == 1, "the macro's progress dialog");
            // The single progress dialog stays until the last step, arming zone 0, is done.
            app.WaitFor(() => AndroidHost.Dialogs.Count == 0 && Zone(0).Armed, "the macro done");
            lock (app.Controller.State)
            {
                var state = app.Controller.State;
                // After the blinds step every blind's target is 0, and zone 1 stays disarmed
                // because the step's zone set holds only Zone0.
                Assert.True(state.Outputs[0].On && state.Inputs[0].Locked && state.Shutters.All(r => r.Target == 0) && !Zone(1).Armed);
                var names = state.Events.Select(e => e.Name).ToList();
                // Each event is found by the start of its name, and the pause step logs nothing.
                // No index may be -1, and the indexes must already be ascending, so the steps ran
                // in the order given.
                var order = new[] { "Outputs by Manager: Hall light on", "Inputs by Manager: Front door locked", "Blinds down:", "Wicket opened", "Arming Ground floor" }
                    .Select(t => names.FindIndex(n => n.StartsWith(t))).ToList();
                Assert.DoesNotContain(-1, order);
                Assert.Equal(order.OrderBy(i => i), order);
            }
        }

        [Fact]
        public void AMacroWithACodeChecksItLocallyAndRunsOnlyForUsers0To31()
        {
            app.LogInToDemo();
            AddMacro(true, new MenuItem { Type = 33, Var1U = true });
            app.Do("click Evening");
            // Unlike at the Arm tile, 2222 is refused here with user_not_found.
            app.EnterCode("2222");
            Assert.Equal(AppDriver.Text(Resource.String.user_not_found), app.WaitForDialogMessage());
            app.Do("dialog OK");

            // With user number 32 the right code still gets not_authorized.
            SiteConnection.Instance.Access.UserNo = 32;
            app.Do("click Evening");
            app.EnterCode(SiteConnection.DemoCode);
            Assert.Equal(AppDriver.Text(Resource.String.not_authorized), app.WaitForDialogMessage());
            app.Do("dialog " + AppDriver.Text(Resource.String.close));
            // Neither refused attempt reached the controller: there is no wicket event and no code
            // check event.
            Assert.DoesNotContain(app.Controller.State.Events, e => e.Name.StartsWith("Wicket") || e.Name.StartsWith("Code"));

            // With user 0 the same code opens the wicket.
            SiteConnection.Instance.Access.UserNo = 0;
            app.Do("click Evening");
            app.EnterCode(SiteConnection.DemoCode);
            app.WaitFor(() => app.Controller.State.Events.Any(e => e.Name == "Wicket opened by Manager"), "the wicket opened");
        }

        [Fact]
        public void AMacroDoesNotRunBeforeTheFirstStatus()
        {
            app.LogInToDemo();
            AddMacro(false, new MenuItem { Type = 33, Var1U = true });
            app.Do("click menu_site").Do("menu site_menu_disconnect");
            app.WaitForView("loginButton");
            // Logged in again over a link that loses every request: no status comes.
            app.Controller.Deaf = true;
            app.Do("click loginButton");
            app.WaitForView("gridLayout");
            app.Do("swipe left").Do("swipe left");
            app.WaitForScreen("\"Evening\"");
            app.Do("click Evening");
            // The tile answers with macro_not_ready instead of running its wicket step.
            Assert.Equal(AppDriver.Text(Resource.String.macro_not_ready), app.WaitForDialogMessage());
        }

        [Fact]
        public void AControllerMacroTileStartsTheMacroAndFollowsItsState()
        {
            app.LogInToDemo();
            app.Do("click \"All lights on\"");
            // MacroStates[0] reads 1 while the controller runs the macro, and the tile's corner
            // shows the forward icon meanwhile. Once output 0 is on, the corner returns to the
            // default icon.
            app.WaitFor(() => app.Controller.State.MacroStates[0] == 1 && Corner("All lights on") == Resource.Drawable.svg_widget_macrocontrol_forward, "the macro running");
            app.WaitFor(() => app.Controller.State.Outputs[0].On && Corner("All lights on") == Resource.Drawable.svg_widget_macrocontrol_default, "the macro done");
        }

        /// <summary>The corner icon of a tile (its last child's background).</summary>
        private static int Corner(string caption)
        {
            // Tile returns the button at child 0, so its parent is the whole tile, whose last
            // child carries the corner icon.
            var tile = (ViewGroup)Tile(caption).Parent;
            return tile.GetChildAt(tile.ChildCount - 1).BackgroundResourceId;
        }

        private Device.ZoneState Zone(int no)
        {
            // Takes the same lock that the tests hold on app.Controller.State while changing it.
            lock (app.Controller.State)
            {
                return app.Controller.State.Zones[no];
            }
        }

        private void OpenSettings()
        {
            // Settings is one swipe left of the first page, which is where every caller stands.
            app.Do("swipe left");
            app.WaitForScreen("\"Settings\"");
            app.Do("click Settings");
            app.WaitFor(() => app.Top is SettingsActivity, "the settings hub");
        }
    }
}
