/*
 * Checks sensor tiles and lists, threshold screens and thermostat screens on each controller type.
 * Each test builds its own AppDriver of the chosen DeviceType and swipes to a dashboard page. It
 * then edits tiles or thresholds through launcher commands and checks the screen text, plus the
 * thresholds on the controller read through Threshold. Arrow and Edit turn positions in
 * ScreenText.Listed() into the 1-based "#n" references the launcher takes.
 */
using System;
using System.Linq;
using Android.Host;
using Android.Widget;
using DraviNor.Device;
using DraviNor.Droid;
using DraviNor.Launcher;
using Xunit;

namespace DraviNor.Tests
{
    /// <summary>
    /// The sensor, threshold and thermostat jobs (37-42), driven through the launcher against the
    /// controller stand-in: its dashboard ends with the sensor tiles on pages 2 and 3.
    /// </summary>
    public class SensorsTests : IDisposable
    {
        /// <summary>
        /// Null until a test creates it, since the controller type differs between tests; Dispose
        /// uses ?. for a test that fails before that.
        /// </summary>
        private AppDriver app;

        public void Dispose() => app?.Dispose();

        /// <summary>Logs in to a controller of that type and shows the dashboard page (0 = first).</summary>
        private void LogIn(DeviceType type, int page, string tile)
        {
            app = new AppDriver(type);
            app.LogInToDemo();
            for (int i = 0; i < page; i++)
            {
                app.Do("swipe left");
            }
            // Waiting for the tile's quoted name confirms the swipes reached the intended page.
            app.WaitForScreen("\"" + tile + "\"");
        }

        /// <summary>The up or down arrow beside the n-th number picker or text field of a threshold screen.</summary>
        private static string Arrow(int n, bool up)
        {
            // Returns the view listed just before the n-th field for up and the one just after it
            // for down, given in 1-based form. For a field at 0-based index 5, up gives "#5"
            // (index 4) and down gives "#7" (index 6).
            var views = ScreenText.Listed();
            var field = views.Where(v => v is NumberPicker || v is EditText).ElementAt(n);
            return "#" + (views.IndexOf(field) + (up ? 0 : 2));
        }

        /// <summary>
        /// Opens the tile's editor, checks the last box of each text (the list's picker follows
        /// the tile's own sensor), sets the tile to list its sensors (mode 1) if toList, and saves.
        /// </summary>
        private void Edit(string tile, bool toList, params string[] boxes)
        {
            // Tiles must be drawn before the click, or the popup may not belong to the tile.
            app.WaitForTilesDrawn();
            app.Do("click " + tile).Do("menu popup_edit");
            app.WaitForView("widgetEditSettings");
            var views = ScreenText.Listed();
            foreach (var box in boxes)
            {
                // FindLastIndex picks the last box with that text, and + 1 turns the 0-based index
                // into the launcher's 1-based one; an unknown text gives "#0".
                app.Do("check #" + (views.FindLastIndex(v => v is CheckBox c && c.Text == box) + 1) + " on");
            }
            if (toList)
            {
                // Picks option 1 of the first Spinner on the editor.
                app.Do("select #" + (views.FindIndex(v => v is Spinner) + 1) + " 1");
            }
            app.Do("menu miSave");
            // Saving returns to the dashboard grid, where the next Edit or command can run.
            app.WaitForView("gridLayout");
        }

        /// <summary>
        /// Copies A and B under the lock, so both values come from the same moment.
        /// </summary>
        private (float A, float B) Threshold(int type, int no)
        {
            lock (app.Controller.State)
            {
                var t = app.Controller.State.GetThreshold(type, no);
                return (t.A, t.B);
            }
        }

        [Fact]
        public void SensorTilesShowTheNeo64ReadingsAndTheListsFollowTheExtStatus()
        {
            LogIn(DeviceType.Neo64, 1, "Temperatures");
            app.WaitForScreen("\"650.0 ppm\"");
            app.Do("click Temperatures");
            app.WaitForView("sensors_list");
            Assert.IsType<SensorsActivity>(app.Top);
            app.WaitForScreen("\"6.5 °C\"");
            lock (app.Controller.State)
            {
                // Changing sensor [2][2] to -3.5 must reach the open list, and later the Climate
                // list too.
                app.Controller.State.Sensors[2][2].Value = -3.5f;
            }
            app.WaitForScreen("\"-3.5 °C\"");
            app.Do("back").Do("click Humidity");
            app.WaitForScreen("\"62.0 %\"");
            app.Do("back").Do("swipe left");
            app.WaitForScreen("\"120.0 ppb\"");
            Assert.Contains("\"12 µg/m3\"", app.Screen);
            Assert.Contains("\"12.3 V\"", app.Screen);
            app.Do("click Climate");
            app.WaitForView("reg_list");
            app.WaitForScreen("\"-3.5 °C\"");
        }

        [Fact]
        public void TheTextExtStatusOfANeoReachesTheWirelessTileAndList()
        {
            LogIn(DeviceType.Neo, 1, "Wireless");
            app.WaitForScreen("\"20.5 °C\"");
            lock (app.Controller.State)
            {
                // Sets the second wireless sensor's name, temperature and humidity, which the
                // Climate list must then show.
                app.Controller.State.Wireless[1] = ("Bathroom", 24.5f, (byte)70, false);
            }
            app.Do("click Climate");
            app.WaitForView("reg_list");
            app.WaitForScreen("\"24.5 °C\"");
            Assert.Contains("\"70 %\"", app.Screen);
        }

        [Fact]
        public void TilesSetToListModeInTheEditorListTheSensorsPicked()
        {
            LogIn(DeviceType.Neo64, 2, "Dust");
            app.WaitForScreen("\"12 µg/m3\"");
            // Tile editing needs define mode, which the site menu's define_end command leaves.
            app.EnterDefineMode();
            // The PM tile on its second box, the PM10 sensor; the VOC tile lists the sensor picked.
            Edit("Dust", true, "Outdoor dust");
            Edit("VOC", true, "Living room");
            app.Do("click menu_site").Do("menu site_menu_define_end").Do("click Dust");
            app.WaitForView("sensors_list");
            app.WaitForScreen("\"Outdoor dust\"");
            app.WaitForScreen("\"20 µg/m3\"");
            app.Do("back");
            app.WaitForTilesDrawn();
            app.Do("click VOC");
            app.WaitForView("sensors_list");
            app.WaitForScreen("\"120.0 ppb\"");
        }

        [Fact]
        public void TheTemperatureTileOfANeoSetToListModeListsTheWirelessSensorsPicked()
        {
            LogIn(DeviceType.Neo, 1, "Wireless");
            app.EnterDefineMode();
            Edit("Wireless", true, "Wireless 2");
            app.Do("click menu_site").Do("menu site_menu_define_end").Do("click Wireless");
            app.WaitForView("reg_list");
            app.WaitForScreen("\"23.0 °C\"");
            Assert.Contains("\"Bathroom\"", app.Screen);
            // "rows=1" shows that the list holds only the one sensor picked.
            Assert.Contains("rows=1", app.Screen);
        }

        [Fact]
        public void TheHumidityTileOfANeoShowsTheSensorPickedInItsEditor()
        {
            LogIn(DeviceType.Neo, 1, "Humidity");
            app.WaitForScreen("\"45.0 %\"");
            app.EnterDefineMode();
            Edit("Humidity", false, "Bedroom");
            app.Do("click menu_site").Do("menu site_menu_define_end");
            // After the edit the tile shows the picked sensor's 62.0 % in place of the 45.0 % it
            // showed before.
            app.WaitForScreen("\"62.0 %\"");
        }

        [Fact]
        public void TemperatureThresholdsOfANeo64AreReadAndSaved()
        {
            LogIn(DeviceType.Neo64, 2, "Temp limits");
            app.Do("click Temp limits");
            app.WaitForScreen("\"26 °C\"");
            Assert.Contains("\"18 °C\"", app.Screen);
            // One step up on the lower value and one down on the upper turn 18 and 26 into 18.5
            // and 25.5, as the assert shows.
            app.Do("click " + Arrow(0, true)).Do("click " + Arrow(1, false)).Do("menu actionThresholdSave");
            Assert.Equal(AppDriver.Text(Resource.String.message_thresholds_passedlimits), app.WaitForDialogMessage());
            Assert.Equal((18.5f, 25.5f), Threshold(2, 0));
        }

        [Fact]
        public void AFailedSensorsThresholdTileSaysSoInsteadOfOpening()
        {
            LogIn(DeviceType.Neo64, 2, "Temp limits");
            lock (app.Controller.State)
            {
                app.Controller.State.Sensors[2][0].Fault = true;
            }
            // Waits until the app's last extended status carries the fault, so the click below
            // sees it.
            app.WaitFor(() => NeoActivity.Con.LastExtStatus.TempSensors[0].State == 1, "the sensor's fault");
            app.Do("click Temp limits");
            Assert.Equal(AppDriver.Text(Resource.String.button_noconnection2), app.WaitForDialogMessage());
            // The threshold screen never opens; the app stays on MainActivity.
            Assert.IsType<MainActivity>(app.Top);
        }

        [Fact]
        public void TemperatureThresholdsOfABasicControllerGoByTheHardwareReport()
        {
            LogIn(DeviceType.Basic, 2, "Temp limits");
            app.Do("click Temp limits");
            app.WaitForScreen("\"26 °C\"");
            app.Do("click " + Arrow(0, true)).Do("click " + Arrow(1, false)).Do("menu actionThresholdSave");
            Assert.Equal(AppDriver.Text(Resource.String.message_thresholds_passedlimits), app.WaitForDialogMessage());
            Assert.Equal((18.5f, 25.5f), Threshold(2, 0));
        }

        [Fact]
        public void AThresholdSaveWithoutAnAnswerEndsInATransmissionError()
        {
            LogIn(DeviceType.Neo64, 2, "Temp limits");
            app.Do("click Temp limits");
            app.WaitForScreen("\"26 °C\"");
            // From here on the controller ignores commands, so the save has to time out; the wait
            // allows 14000 ms.
            app.Controller.Deaf = true;
            app.Do("click " + Arrow(0, true)).Do("menu actionThresholdSave");
            Assert.Equal(string.Format(AppDriver.Text(Resource.String.message_errortransmission), "A"), app.WaitForDialogMessage(14000));
            // The failed save leaves the controller's thresholds at 18 and 26.
            Assert.Equal((18f, 26f), Threshold(2, 0));
        }

        [Fact]
        public void HumidityThresholdsOfANeo64AreReadAndSaved()
        {
            LogIn(DeviceType.Neo64, 2, "Humidity limits");
            app.Do("click Humidity limits");
            app.WaitForScreen("\"70 %\"");
            app.Do("click " + Arrow(0, true)).Do("click " + Arrow(1, false)).Do("menu menu_save");
            Assert.Equal(AppDriver.Text(Resource.String.threshold_save_ok), app.WaitForDialogMessage());
            // The humidity picker steps by 5: A rises to 35 and B falls from 70 to 65.
            Assert.Equal((35f, 65f), Threshold(3, 0));

            // A value between the picker's steps, set at the panel, stays when only B changes.
            app.Do("dialog " + AppDriver.Text(Resource.String.ok)).Do("back");
            lock (app.Controller.State)
            {
                // 42 lies between the picker's steps and shows as "40 %", yet only B is changed,
                // from 65 to 60, and A must be saved back as 42.
                app.Controller.State.GetThreshold(3, 0).A = 42f;
            }
            app.Do("click Humidity limits");
            app.WaitForScreen("\"40 %\"");
            app.Do("click " + Arrow(1, false)).Do("menu menu_save");
            Assert.Equal(AppDriver.Text(Resource.String.threshold_save_ok), app.WaitForDialogMessage());
            Assert.Equal((42f, 60f), Threshold(3, 0));
        }

        [Fact]
        public void AnalogThresholdsOfABasicControllerGoByTheHardwareReport()
        {
            LogIn(DeviceType.Basic, 2, "Battery limits");
            app.Do("click Battery limits");
            app.WaitForScreen("\"14.5\"");
            app.Do("click " + Arrow(0, true)).Do("click " + Arrow(1, false)).Do("menu thresholds_analog_save_menu");
            Assert.Equal(AppDriver.Text(Resource.String.message_etc_analog_input_change_success), app.WaitForDialogMessage());
            Assert.Equal((12.1f, 13.8f), Threshold(8, 0));
        }

        [Fact]
        public void TheThermostatTileSaysTheThermostatIsDisabled()
        {
            app = new AppDriver(DeviceType.Neo64);
            lock (app.Controller.State)
            {
                // With no thermostats on the controller, the tile shows a message in place of the
                // screen.
                app.Controller.State.Thermostats.Clear();
            }
            app.LogInToDemo();
            app.Do("click Thermostat");
            Assert.Equal(AppDriver.Text(Resource.String.button_checking2), app.WaitForDialogMessage());
        }

        [Fact]
        public void TheThermostatOfABasicControllerShowsItsWiredSensors()
        {
            LogIn(DeviceType.Basic, 0, "Thermostat");
            app.Do("click Thermostat");
            app.WaitForScreen("\"Inside: 21.5 °C\"");
            Assert.Contains("\"Outside: 19.5 °C\"", app.Screen);
        }

        [Fact]
        public void ThermostatProfilesAreReadChangedAndKeptByTheController()
        {
            LogIn(DeviceType.Neo64, 0, "Thermostat");
            app.Do("click Thermostat").Do("click thermostatProfiles");
            app.WaitForScreen("\"7.0\"");
            Assert.Equal("22.0", ((TextView)AndroidHost.FindView("thermostat_profiles_highEditText")).Text);
            app.Do("click thermostat_profiles_highUpButton").Do("click thermostat_profiles_nightDownButton");
            // Five presses on the anti-freeze down button bring it to 5.0, as the assert that
            // follows requires.
            for (int i = 0; i < 5; i++)
            {
                app.Do("click thermostat_profiles_antiFrozeDownButton");
            }
            Assert.Equal("5.0", ((TextView)AndroidHost.FindView("thermostat_profiles_antiFrozeEditText")).Text);
            app.Do("menu thermostat_profiles_save");
            app.WaitForView("thermostatSetPoint");
            // The wait holds the controller's lock inside the condition while it reads the first
            // profile value.
            app.WaitFor(() => { lock (app.Controller.State) { return app.Controller.State.Thermostats[0].Profile[0] == 22.5f; } }, "the profile saved");
            lock (app.Controller.State)
            {
                // High went from 22.0 to 22.5 and the anti-freeze value to 5; the whole array is
                // checked to show how the night change landed.
                Assert.Equal(new[] { 22.5f, 20f, 17.5f, 16f, 5f }, app.Controller.State.Thermostats[0].Profile);
            }
            app.Do("click thermostatProfiles");
            // Reopening the profiles reads 22.5 back from the controller.
            app.WaitForScreen("\"22.5\"");
        }
    }
}
