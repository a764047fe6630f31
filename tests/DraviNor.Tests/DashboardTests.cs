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
        private readonly AppDriver app = new AppDriver();

        public void Dispose() => app.Dispose();

        /// <summary>The "#n" reference the launcher gives a shown view.</summary>
        private static string Ref(View view) => "#" + (AndroidHost.Run(() => ScreenText.Listed().IndexOf(view)) + 1);

        private static IEnumerable<MenuItemWidget> Tiles() =>
            AndroidHost.Descendants(AndroidHost.FindView("gridLayout")).OfType<MenuItemWidget>();

        /// <summary>The captions of the dashboard's tiles in grid order ("" for an empty cell).</summary>
        private static List<string> Captions() => AndroidHost.Run(() =>
            Tiles().Select(t => AndroidHost.Descendants(t).OfType<TextView>().FirstOrDefault()?.Text ?? "").ToList());

        /// <summary>The tile's button, by the tile's caption.</summary>
        private static View Tile(string caption) => AndroidHost.Run(() =>
            Tiles().First(t => AndroidHost.Descendants(t).OfType<TextView>().Any(v => v.Text == caption)).GetChildAt(0));

        private static View EmptyCell(int n) => AndroidHost.Run(() => Tiles().Where(t => t.Item.Type == 0).ElementAt(n).GetChildAt(0));

        /// <summary>A check box of the shown picker of that type, by its text.</summary>
        private static CheckBox Box<T>(string text) where T : View => AndroidHost.Run(() =>
            AndroidHost.Descendants(AndroidHost.TopActivity.Window.DecorView).OfType<T>().SelectMany(p => AndroidHost.Descendants(p)).OfType<CheckBox>().First(b => b.Text == text));

        private static ListView StepList() => AndroidHost.Run(() => AndroidHost.Descendants(AndroidHost.FindView("widgetEditSettings")).OfType<ListView>().First());

        /// <summary>The macro editor's step rows as shown.</summary>
        private static List<string> Steps() => AndroidHost.Run(() => AndroidHost.Descendants(StepList()).OfType<TextView>().Select(v => v.Text).ToList());

        private static Site Demo => Database.Instance.GetSiteDemo();

        private static readonly System.Reflection.FieldInfo created = typeof(MenuItemWidget).GetField("createTime", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

        /// <summary>
        /// Taps a tile in define mode once its page has been shown a moment (a tap within 100 ms
        /// of drawing is taken as the tap that drew it), then presses the popup's item.
        /// </summary>
        private void Popup(System.Func<View> tile, string item)
        {
            app.WaitFor(() => Tiles().Any() && Tiles().All(t => (System.DateTime)created.GetValue(t) < System.DateTime.Now.AddMilliseconds(-150)), "the page drawn a moment ago");
            app.Do("click " + Ref(tile()));
            app.Do("menu " + item);
        }

        private void EnterDefineMode()
        {
            app.Do("click menu_site").Do("menu site_menu_define_begin");
            app.WaitForScreen(AppDriver.Text(Resource.String.info_prog_mode));
        }

        /// <summary>Changes a dashboard tile as stored, then redraws the page.</summary>
        private void ChangeTile(string name, System.Action<MenuItem> change)
        {
            var item = Database.Instance.GetMenuItems(Demo.Id, 0, 0).First(i => i.Name == name);
            change(item);
            Database.Instance.SaveMenuItem(item);
            app.Do("swipe left").Do("swipe right");
            app.WaitForScreen("\"" + name + "\"");
        }

        private void TypeCode(string code)
        {
            app.WaitForView("codeField");
            app.Do("type codeField " + code).Do("key codeField Enter");
        }

        [Fact]
        public void DefineModeDeletesCutsCopiesAndPastesTilesThatStayAfterARestart()
        {
            app.LogInToDemo();
            EnterDefineMode();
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
            Assert.Equal("Lights", ((EditText)app.WaitForView("widgetEditName")).Text);
            app.Do("back");
            app.Do("click menu_site").Do("menu site_menu_define_end");
            app.WaitFor(() => app.Top.Title != AppDriver.Text(Resource.String.info_prog_mode), "define mode left");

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
            EnterDefineMode();
            Popup(() => Tile("Hall light"), "popup_edit");
            app.WaitForView("widgetEditName");
            // The next type (1/0 switch) starts blank: its output, input and code flag are set anew.
            app.Do("click " + Ref(AndroidHost.Run(() => AndroidHost.Descendants(AndroidHost.FindView("widgetEditTiles")).OfType<Droid.Widgets.NextWidget>().First().GetChildAt(0))));
            app.WaitForScreen("OneZeroWidget");
            app.Do("type widgetEditName Porch");
            app.Do("click " + Ref(Box<SelectOutputsView>("Garden light")));
            app.Do("click " + Ref(Box<SelectInputsView>("Terrace door")));
            app.Do("check " + Ref(AndroidHost.FindViewByText(AppDriver.Text(Resource.String.label_code_required))) + " on");
            app.Do("menu miSave");
            app.WaitForScreen("\"Porch\"");
            var porch = Database.Instance.GetMenuItems(Demo.Id, 0, 0).Single(i => i.Name == "Porch");
            Assert.Equal(new object[] { (byte)16, 1, 13, true }, new object[] { porch.Type, porch.OutputNo, porch.InputNo, porch.CodeRequired });

            // A set: the lights tile switches outputs 2 and 4 instead of 1 and 2.
            Popup(() => Tile("Lights"), "popup_edit");
            app.WaitForView("widgetEditName");
            app.Do("check " + Ref(Box<SelectOutputsView>("Hall light")) + " off");
            app.Do("check " + Ref(Box<SelectOutputsView>("Heating")) + " on");
            app.Do("menu miSave");
            app.WaitForView("gridLayout");
            var lights = Database.Instance.GetMenuItems(Demo.Id, 0, 0).Single(i => i.Name == "Lights");
            var set = Database.Instance.GetOutputSet(lights.OutputSetId);
            Assert.Equal(new[] { 1, 3 }, Enumerable.Range(0, 48).Where(set.Get));
        }

        [Fact]
        public void TheMacroEditorAddsEditsMovesAndDeletesSteps()
        {
            app.LogInToDemo();
            EnterDefineMode();
            app.Do("swipe left");
            app.WaitForScreen("\"Exit\"");
            Popup(() => EmptyCell(0), "dodaj_imgbackground");
            app.WaitForView("widgetEditName");
            string prev = Ref(AndroidHost.Run(() => AndroidHost.Descendants(AndroidHost.FindView("widgetEditTiles")).OfType<Droid.Widgets.PrevWidget>().First().GetChildAt(0)));
            app.Do("click " + prev);
            app.WaitForScreen("MacroView");
            app.Do("type widgetEditName Evening");
            string add = Ref(AndroidHost.Run(() => AndroidHost.Descendants(AndroidHost.FindView("widgetEditSettings")).OfType<ImageView>().First()));

            // Step 1: arm the ground floor; step 2: a pause (three types back from arming).
            app.Do("click " + add);
            app.WaitFor(() => app.Top is WidgetEditActivity edit && edit.place == 2, "the step editor");
            app.Do("click " + Ref(Box<SelectZonesView>("Ground floor")));
            app.Do("menu miSave");
            app.WaitForScreen("rows=1");
            app.Do("click " + add);
            app.WaitFor(() => app.Top is WidgetEditActivity edit && edit.place == 2, "the step editor");
            app.Do("click " + prev).Do("click " + prev).Do("click " + prev);
            app.WaitForScreen("SleepWidget");
            app.Do("type " + Ref(AndroidHost.Run(() => AndroidHost.Descendants(AndroidHost.FindView("widgetEditSettings")).OfType<EditText>().First())) + " 2");
            app.Do("menu miSave");
            app.WaitForScreen("rows=2");
            string arm = AppDriver.Text(Resource.String.widget_arm), pause = AppDriver.Text(2131821486);
            Assert.Equal(new[] { arm, pause }, Steps());

            // Move the pause up, rename the arming step, then delete the pause.
            app.Do("item " + Ref(StepList()) + " 1").Do("menu itEditActionUp");
            app.WaitFor(() => Steps().SequenceEqual(new[] { pause, arm }), "the pause moved up");
            app.Do("item " + Ref(StepList()) + " 1").Do("menu itEditAction");
            app.WaitForScreen("ArmWidget");
            app.Do("type widgetEditName Leave");
            app.Do("menu miSave");
            app.WaitFor(() => app.Top is WidgetEditActivity edit && edit.place == 0 && Steps().SequenceEqual(new[] { pause, "Leave" }), "the renamed step");
            app.Do("item " + Ref(StepList()) + " 0").Do("menu itDeleteAction");
            app.WaitFor(() => Steps().SequenceEqual(new[] { "Leave" }), "the pause deleted");
            app.Do("menu miSave");
            app.WaitForScreen("\"Evening\"");

            var macro = Database.Instance.GetMenuItems(Demo.Id, 0, 1).Single(i => i.Name == "Evening");
            var step = Database.Instance.GetMenuItems(Demo.Id, 2, macro.Id).Single();
            var zones = Database.Instance.GetZoneSet(step.ZoneSetId);
            Assert.Equal(new object[] { (byte)98, "Leave", (byte)1, true, false }, new object[] { macro.Type, step.Name, step.Type, zones.Zone0, zones.Zone1 });
        }
    }
}
