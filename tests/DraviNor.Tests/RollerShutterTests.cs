/*
 * Exercises the roller shutter tile, the shutter list and the presets screen end to end: each test
 * logs into the demo site through an AppDriver, drives the UI with clicks, touches and slides, and
 * then waits on the controller's DeviceState until the blinds or presets reach the expected
 * values. Shutter numbers in the code are zero-based indexes, so Shutter(0) is blind 1. Reads and
 * writes of the state take a lock on it, and view access goes through AndroidHost.Run. Two helpers
 * locate rows and read their text.
 */
using System.Linq;
using Android.Host;
using Android.Views;
using Android.Widget;
using Com.Syncfusion.Sfrangeslider;
using DraviNor.Device;
using DraviNor.Droid;
using DraviNor.Droid.Widgets;
using DraviNor.Model;
using DraviNor.Model.Beans;
using Xunit;

namespace DraviNor.Tests
{
    /// <summary>
    /// The roller shutter jobs (43-45): the shutter tile, the shutter list and the presets,
    /// driven through the launcher against the controller stand-in, whose blinds move 10 % a
    /// second towards their targets.
    /// </summary>
    public class RollerShutterTests : System.IDisposable
    {
        /// <summary>The drawable of a lit movement dot on the tile.</summary>
        private const int Lit = 2131231515;

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// driver and state, which Dispose releases afterwards.
        /// </summary>
        private readonly AppDriver app = new AppDriver();

        public void Dispose() => app.Dispose();

        private DeviceState State => app.Controller.State;

        /// <summary>
        /// Takes the lock only while fetching the entry; the waits below then poll its fields on
        /// each try.
        /// </summary>
        private ShutterState Shutter(int no)
        {
            lock (State)
            {
                return State.Shutters[no];
            }
        }

        /// <summary>A view of a row of the shown list.</summary>
        private static View Row(string list, int row, int id) =>
            AndroidHost.Run(() => ((ListView)AndroidHost.FindView(list)).GetChildAt(row).FindViewById(id));

        /// <summary>
        /// Casts on the host's thread, so the view must be a TextView.
        /// </summary>
        private static string Text(View view) => AndroidHost.Run(() => ((TextView)view).Text);

        [Fact]
        public void TheShutterTileMovesItsShuttersByControlTypeAndALongPressOpensTheEditor()
        {
            app.LogInToDemo();
            // The sets and menu items are saved under the demo site's id, so the tiles resolve
            // them against that site.
            int siteId = SiteConnection.Instance.Site.Id;
            var shutters = new RollerShutterSet { Site = siteId };
            // Flags indexes 0 and 2, which are blinds 1 and 3.
            shutters.Set(0, true);
            shutters.Set(2, true);
            var groups = new RollerShutterGroupSet { Site = siteId };
            // Group 1 turns out below to hold blinds 5 to 8.
            groups.Set(1, true);
            OutputsInputsTests.ShowTiles(app,
                new MenuItem { Type = 93, Name = "Two down", InputNo = -1, RollerShutterControlType = 0, RollerShutterAction = 1, RollerShutterSetId = Database.Instance.SaveRollerShutterSet(shutters) },
                new MenuItem { Type = 93, Name = "Upstairs half", InputNo = -1, RollerShutterControlType = 1, RollerShutterAction = 3, RollerShutterValue = 50, RollerShutterGroupSetId = Database.Instance.SaveRollerShutterGroupSet(groups) },
                new MenuItem { Type = 93, Name = "All up", InputNo = -1, RollerShutterControlType = 2, RollerShutterAction = 0 });
            // The first tile's children are used positionally: child 0 is the button and child 2
            // is the lower dot.
            var tile = OutputsInputsTests.Tile<RollerShutterWidget>(0);

            OutputsInputsTests.Act(app, "click", tile.GetChildAt(0));
            app.WaitFor(() => Shutter(0).Position < 100 && Shutter(2).Position < 100, "blinds 1 and 3 going down");
            // Blind 2 is not in the set, so its target stays fully up at 100.
            Assert.Equal(100, Shutter(1).Target);
            // The tile's lower dot shows the movement down.
            app.WaitFor(() => AndroidHost.Run(() => tile.GetChildAt(2).BackgroundResourceId) == Lit, "the down dot lit");

            app.Do("click \"Upstairs half\"");
            // Range(4, 4) yields indexes 4 to 7, so all of blinds 5 to 8 must aim at the tile's
            // value of 50.
            app.WaitFor(() => Enumerable.Range(4, 4).All(i => Shutter(i).Target == 50), "blinds 5-8 going to 50 %");
            // Blind 4 lies outside group 1 and keeps its target.
            Assert.Equal(100, Shutter(3).Target);

            app.Do("click \"All up\"");
            // The third tile names no set or group, and every blind is expected to go up.
            app.WaitFor(() => State.Shutters.All(s => s.Target == 100), "every blind going up");

            // A press of a second or more is a long press.
            OutputsInputsTests.Act(app, "touch", tile.GetChildAt(0), " 1200");
            app.WaitFor(() => app.Top is WidgetEditActivity, "the tile editor");
        }

        [Fact]
        public void TheShutterListMovesEachShutterAndShowsItsPositionAndPresets()
        {
            app.LogInToDemo();
            lock (State)
            {
                // Blind 2 gets presets that the list must display in its second row.
                State.Shutters[1].Presets = new byte[] { 10, 20, 40 };
            }
            // The demo dashboard's blinds tile opens the list of blinds 1-4; it shows the kitchen
            // window, the input given after the Neo64's 32-blind mask.
            Assert.Equal(3, Database.Instance.GetMenuItems(SiteConnection.Instance.Site.Id, 0).Single(i => i.Name == "Blinds").InputNo);
            app.Do("click Blinds");
            app.WaitForView("list");
            // The demo tile covers blinds 1 to 4, so the list has four rows.
            Assert.Equal(4, AndroidHost.Run(() => ((ListView)AndroidHost.FindView("list")).Count));
            app.WaitFor(() => Text(Row("list", 1, Resource.Id.item_preset1)) == "10" && Text(Row("list", 1, Resource.Id.item_preset3)) == "40", "the presets read");

            OutputsInputsTests.Act(app, "click", Row("list", 1, Resource.Id.item_btn_down));
            app.WaitFor(() => Shutter(1).Target == 0, "blind 2 going down");
            // At 10 % a second, blind 2 reads 90 % about a second after it starts down from 100.
            app.WaitFor(() => Text(Row("list", 1, Resource.Id.item_value)) == "90 %", "the position shown");
            OutputsInputsTests.Act(app, "click", Row("list", 1, Resource.Id.item_btn_stop));
            // Stop makes the target equal to the current position, which is under 100 because the
            // blind has already moved.
            app.WaitFor(() => Shutter(1).Target == Shutter(1).Position && Shutter(1).Target < 100, "blind 2 stopped");
            OutputsInputsTests.Act(app, "click", Row("list", 1, Resource.Id.item_preset1_btn));
            app.WaitFor(() => Shutter(1).Target == 10, "blind 2 going to preset 1");
            OutputsInputsTests.Act(app, "click", Row("list", 1, Resource.Id.item_preset3_btn));
            app.WaitFor(() => Shutter(1).Target == 40, "blind 2 going to preset 3");
            OutputsInputsTests.Act(app, "click", Row("list", 1, Resource.Id.item_btn_up));
            app.WaitFor(() => Shutter(1).Target == 100, "blind 2 going up");
            // Blind 1 was never touched, so its target is still 100.
            Assert.Equal(100, Shutter(0).Target);

            // The fourth blind has slats, which tilt while it is up.
            OutputsInputsTests.Act(app, "click", Row("list", 3, Resource.Id.item_btn_ang1));
            app.WaitFor(() => Shutter(3).Tilt == 30, "the slats of blind 4 tilted");
            OutputsInputsTests.Act(app, "click", Row("list", 3, Resource.Id.item_btn_ang2));
            app.WaitFor(() => Shutter(3).Tilt == 0, "the slats of blind 4 back");
            // Blind 1 has no slats, so its row hides the tilt button.
            Assert.False(AndroidHost.Shown(Row("list", 0, Resource.Id.item_btn_ang1)));
        }

        [Fact]
        public void ThePresetsScreenShowsTheReadPresetsAndSavesThemKeepingTheOtherShutters()
        {
            app.LogInToDemo();
            lock (State)
            {
                State.Shutters[0].Presets = new byte[] { 10, 20, 40 };
                // Blind 11 is not edited on the presets screen, and its presets must survive the
                // save unchanged.
                State.Shutters[10].Presets = new byte[] { 5, 15, 25 };
            }
            app.Do("click Blinds");
            app.WaitFor(() => Text(Row("list", 0, Resource.Id.item_preset1)) == "10", "the list's presets read");
            // Changed at the panel meanwhile: the presets screen reads them again.
            lock (State)
            {
                // The list has already read the old value of 20, so only a fresh read by the
                // presets screen can show 25.
                State.Shutters[0].Presets[1] = 25;
            }
            app.Do("menu presets");
            app.WaitForView("rollershuttersPresets");
            // Each row holds three sliders with ids 33333 + n, where n from 0 to 2 is the preset
            // index.
            SfRangeSlider Slider(int row, int n) => (SfRangeSlider)Row("rollershuttersPresets", row, 33333 + n);
            // Blind 2 had no presets set, so its first preset reads as 30.
            app.WaitFor(() => Slider(0, 1).Value == 25 && Slider(0, 2).Value == 40 && Slider(1, 0).Value == 30, "the presets read");

            OutputsInputsTests.Act(app, "slide", Slider(1, 1), " 55");
            OutputsInputsTests.Act(app, "slide", Slider(0, 0), " 15");
            app.Do("menu action_save_selection");
            app.WaitFor(() => app.Top is RollerShuttersActivity, "back to the list");
            app.WaitFor(() => Shutter(1).Presets[1] == 55, "the presets saved");
            lock (State)
            {
                // Blind 1 combines the slid 15 with the panel's 25 and the original 40.
                Assert.Equal(new byte[] { 15, 25, 40 }, State.Shutters[0].Presets);
                // Only the middle preset was slid, so 30 and 90 are kept from the read.
                Assert.Equal(new byte[] { 30, 55, 90 }, State.Shutters[1].Presets);
                Assert.Equal(new byte[] { 5, 15, 25 }, State.Shutters[10].Presets);
            }
            // Returning to the list makes it read the presets again.
            app.WaitFor(() => Text(Row("list", 1, Resource.Id.item_preset2)) == "55", "the saved preset read again");
        }

        [Fact]
        public void TheSettingsHubOpensThePresetsOfEveryShutter()
        {
            app.LogInToDemo();
            app.Do("swipe left");
            app.Do("click Settings");
            app.WaitForView("content");
            app.Do("swipe left");
            app.Do("click \"" + AppDriver.Text(Resource.String.card_menu_settings_05_02) + "\"");
            app.WaitForView("rollershuttersPresets");
            var list = (ListView)AndroidHost.FindView("rollershuttersPresets");
            // Reached from settings, the screen lists all 32 blinds rather than only the four on
            // the tile.
            Assert.Equal(32, AndroidHost.Run(() => list.Count));
            // Row 31 is blind 32, and id 33335 is its third preset.
            var slider = (SfRangeSlider)Row("rollershuttersPresets", 31, 33335);
            app.WaitFor(() => slider.Value == 90, "the presets read");
            OutputsInputsTests.Act(app, "slide", slider, " 72");
            app.Do("menu action_save_selection");
            // A slide to 72 is stored as 70.
            app.WaitFor(() => Shutter(31).Presets[2] == 70, "the preset of blind 32 saved (snapped to 5)");
        }
    }
}
