using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using DraviNor.Droid.Views;
using DraviNor.Droid.Widgets;
using DraviNor.Model;
using DraviNor.Model.Beans;
using MenuItem = DraviNor.Model.Beans.MenuItem;

namespace DraviNor.Droid
{
    /// <summary>
    /// The tile editor. Extras: widgetId (0 = new tile), place, pageNo, column, row, siteId and
    /// desktopWidgetId for a home-screen widget. It shows the tile through WidgetFactory between
    /// a previous and a next tile that step through the tile types, and below it the name and
    /// what the type uses: the Select*View pickers, MacroView for a macro's steps, the
    /// code-required flag and the other fields the tile reads. Save stores the tile with Common's
    /// menu-item helpers and returns a result (MacroView waits for one when it adds or edits a
    /// step).
    /// </summary>
    [Activity(Label = "@string/widget_edit_activity_title", Theme = "@android:style/Theme.Material")]
    public class WidgetEditActivity : NeoActivity, IWidgetSettings
    {
        /// <summary>
        /// Types of the main and SMS menus: every type WidgetFactory draws but the empty cell and
        /// the settings screen's own tiles.
        /// </summary>
        static readonly byte[] MenuTypes = { 1, 2, 3, 91, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39, 40, 41, 42, 43, 44, 45, 46, 47, 48, 50, 52, 54, 55, 56, 57, 58, 59, 60, 61, 62, 63, 64, 65, 66, 67, 68, 69, 70, 71, 72, 73, 74, 75, 76, 90, 93, 94, 95, 96, 97, 98 };

        /// <summary>
        /// Types a macro runs as its steps (place 2).
        /// </summary>
        static readonly byte[] ActionTypes = { Constants.MenuItemArming, Constants.MenuItemArmingForced, Constants.MenuItemDisarming, Constants.MenuItemWicket, Constants.MenuItemOutputAll, Constants.MenuItemOutputNone, Constants.MenuItemFire, Constants.MenuItemPanic, Constants.MenuItemFilmingStart, Constants.MenuItemRollerShutter, Constants.MenuItemSleepTime, Constants.MenuItemInputLockAll, Constants.MenuItemInputUnlockAll };

        /// <summary>
        /// Types a home-screen widget runs or opens: the steps, a macro, the logs and the messages.
        /// </summary>
        static readonly byte[] DesktopTypes = ActionTypes.Concat(new byte[] { Constants.MenuItemUser, 94, 41 }).ToArray();

        public int column, row, pageNo, place;
        int desktopWidgetId;
        byte[] types;
        int typeIndex;
        MenuItem item;
        MacroView macro;
        /// <summary>
        /// A new tile not saved yet; the preview stores it when its icon is changed.
        /// </summary>
        bool unsaved;
        /// <summary>
        /// Write the shown pickers and fields into the item on save.
        /// </summary>
        List<Action> savers = new List<Action>();

        LinearLayout tiles;
        LinearLayout settings;
        EditText nameText;
        TextView typeText;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            ActionBar.SetHomeButtonEnabled(true);
            ActionBar.SetDisplayHomeAsUpEnabled(true);

            int widgetId = Intent.GetIntExtra("widgetId", 0);
            unsaved = widgetId == 0;
            place = Intent.GetIntExtra("place", 0);
            pageNo = Intent.GetIntExtra("pageNo", 0);
            column = Intent.GetIntExtra("column", 0);
            row = Intent.GetIntExtra("row", 0);
            desktopWidgetId = Intent.GetIntExtra("desktopWidgetId", 0);
            int siteId = Intent.GetIntExtra("siteId", 0);
            types = place == 2 ? ActionTypes : place == (int)PlaceType.DesktopWidget ? DesktopTypes : MenuTypes;

            SetContentView(Resource.Layout.widget_edit);
            tiles = FindViewById<LinearLayout>(Resource.Id.widgetEditTiles);
            settings = FindViewById<LinearLayout>(Resource.Id.widgetEditSettings);
            nameText = FindViewById<EditText>(Resource.Id.widgetEditName);
            typeText = FindViewById<TextView>(Resource.Id.widgetEditType);

            item = (widgetId > 0 ? Database.Instance.GetMenuItem(widgetId) : null) ?? new MenuItem { Site = siteId > 0 ? siteId : Con.Site.Id };
            // A home-screen widget is edited without a current site; the pickers then read the
            // widget's site.
            if (Con.Site == null)
                Con.Site = Database.Instance.GetSite(item.Site);
            nameText.Text = item.Name;
            typeIndex = Array.IndexOf(types, item.Type);
            if (typeIndex < 0)
            {
                typeIndex = 0;
                ChangeType();
            }
            else
                ShowItem();
        }

        public void NextWidget()
        {
            typeIndex = (typeIndex + 1) % types.Length;
            ChangeType();
        }

        public void PrevWidget()
        {
            typeIndex = (typeIndex + types.Length - 1) % types.Length;
            ChangeType();
        }

        /// <summary>
        /// A new type starts from a blank item at the same row, keeping its id, site and name, so
        /// nothing of the former type stays behind.
        /// </summary>
        private void ChangeType()
        {
            item = new MenuItem { Id = item.Id, Site = item.Site, Name = nameText.Text, Type = types[typeIndex], RowSpan = 1, ColumnSpan = 1, InputNo = -1, OutputNo = -1 };
            ShowItem();
        }

        /// <summary>
        /// Draws the tile between the previous and next tiles, and the settings of its type.
        /// </summary>
        private void ShowItem()
        {
            item.Place = place;
            item.PageNo = pageNo;
            item.Column = column;
            item.Row = row;

            int size = Util.DisplayWidth(this) / 3;
            tiles.RemoveAllViews();
            tiles.AddView(Tile(new MenuItem { Type = 44, Place = -1 }, size));
            MenuItemWidget widget = Tile(item, size);
            tiles.AddView(widget);
            tiles.AddView(Tile(new MenuItem { Type = 43, Place = -1 }, size));
            typeText.Text = widget.TypeName;

            settings.RemoveAllViews();
            savers.Clear();
            macro = null;
            switch (widget)
            {
                case ArmWidget _:
                case ArmNightWidget _:
                case DisarmWidget _:
                    AddZones();
                    AddCodeRequired();
                    AddCheck(Resource.String.label_show_zone_screen, item.ShowZoneScreen, v => item.ShowZoneScreen = v);
                    break;
                case ArmStatusWidget _:
                    AddZones();
                    break;
                case OutputsWidget _:
                case OutputGroupOnWidget _:
                case OutputGroupOffWidget _:
                    var outputs = new SelectOutputsView(this, SelectOutputsView.Modes.MultipleSelection);
                    if (item.OutputSet != null)
                        outputs.SelectedOutputs = item.OutputSet;
                    settings.AddView(outputs);
                    savers.Add(() => item.OutputSet = outputs.SelectedOutputs);
                    AddCodeRequired();
                    break;
                case InputsWidget _:
                case LockInputsWidget _:
                case UnlockInputsWidget _:
                    var inputs = new SelectInputsView(this, SelectInputsView.Modes.MultipleSelection);
                    if (item.InputSet != null)
                        inputs.SelectedInputs = item.InputSet;
                    settings.AddView(inputs);
                    savers.Add(() => item.InputSet = inputs.SelectedInputs);
                    break;
                case InputWidget _:
                    AddInput();
                    AddCheck(Resource.String.label_allow_lock, item.AllowLock, v => item.AllowLock = v);
                    break;
                case WicketWidget _:
                    AddOutput();
                    AddInput();
                    AddCodeRequired();
                    AddCheck(Resource.String.label_wicket_output, item.Var1U, v => item.Var1U = v);
                    break;
                case OutputWidget _:
                    AddOutput();
                    AddInput();
                    AddCodeRequired();
                    break;
                case ThermostatWidget _:
                    AddSensor(Sensor.Types.Temperature, item.TempSensorNo, n => item.TempSensorNo = n);
                    AddThresholds(SelectThresholdsView.Modes.SingleThermostatSelection);
                    AddDecimals();
                    break;
                case TemperatureWidget _:
                    AddSensor(Sensor.Types.Temperature, item.TempSensorNo, n => item.TempSensorNo = n);
                    AddListSensors(Sensor.Types.Temperature, item.TempSensorSet, set => item.TempSensorSet = set);
                    AddSensorMode();
                    break;
                case HumidityThresholdsWidget _:
                    AddSensor(Sensor.Types.Humidity, item.HumiditySensorNo, n => item.HumiditySensorNo = n);
                    AddThresholds(SelectThresholdsView.Modes.SingleHumiditySelection);
                    AddDecimals();
                    break;
                case HumidityWidget _:
                    // As the tile reads it: on a Neo64 the humidity sensor, on other devices the wireless sensor number.
                    if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
                        AddSensor(Sensor.Types.Humidity, item.HumiditySensorNo, n => item.HumiditySensorNo = n);
                    else
                        AddSensor(Sensor.Types.Humidity, item.WirelessSensorNo, n => item.WirelessSensorNo = n);
                    AddListSensors(Sensor.Types.Humidity, item.HumiditySensorSet, set => item.HumiditySensorSet = set);
                    AddSensorMode();
                    break;
                case Co2Widget _:
                    AddSensor(Sensor.Types.Co2, item.Co2SensorNo, n => item.Co2SensorNo = n);
                    AddSensors(Sensor.Types.Co2, item.Co2SensorSet, set => item.Co2SensorSet = set);
                    AddSensorMode();
                    break;
                case HvocWidget _:
                    AddSensor(Sensor.Types.Hvoc, item.HvocSensorNo, n => item.HvocSensorNo = n);
                    AddSensors(Sensor.Types.Hvoc, item.HvocSensorSet, set => item.HvocSensorSet = set);
                    AddSensorMode();
                    break;
                case PmWidget _:
                    AddSensor(Sensor.Types.Pm25, item.PmSensorNo, n => item.PmSensorNo = n);
                    AddSensorMode();
                    break;
                case AnalogWidget _:
                    var analog = new SelectAnalogInputsView(this, SelectAnalogInputsView.Modes.SingleSelection);
                    analog.SelectedAnalogInput = item.AnalogNo;
                    settings.AddView(analog);
                    savers.Add(() => item.AnalogNo = analog.SelectedAnalogInput);
                    AddDecimals();
                    break;
                case AnalogThresholdsWidget _:
                    AddThresholds(SelectThresholdsView.Modes.SingleAnalogSelection);
                    AddDecimals();
                    break;
                case WirelessSensorsWidget _:
                    // As WidgetFactory loads them: a Neo uses the wireless sensor set, other
                    // devices the temperature and humidity sets.
                    if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo)
                        AddWirelessSensors();
                    else
                    {
                        AddSensors(Sensor.Types.Temperature, item.TempSensorSet, set => item.TempSensorSet = set);
                        AddSensors(Sensor.Types.Humidity, item.HumiditySensorSet, set => item.HumiditySensorSet = set);
                    }
                    break;
                case RollerShutterWidget _:
                    var shutters = new SelectRollerShutterView(this, SelectRollerShutterView.Modes.MultipleSelection);
                    if (item.RollerShutterSet != null)
                        shutters.SelectedRollerShutters = item.RollerShutterSet;
                    settings.AddView(shutters);
                    savers.Add(() => item.RollerShutterSet = shutters.SelectedRollerShutters);
                    var groups = new SelectRollerShutterGroupView(this, SelectRollerShutterGroupView.Modes.MultipleSelection);
                    if (item.RollerShutterGroupSet != null)
                        groups.SelectedRollerShutterGroups = item.RollerShutterGroupSet;
                    settings.AddView(groups);
                    savers.Add(() => item.RollerShutterGroupSet = groups.SelectedRollerShutterGroups);
                    AddChoice(Resource.Array.shutter_control_types, item.RollerShutterControlType, n => item.RollerShutterControlType = (byte)n);
                    AddChoice(Resource.Array.shutter_actions, item.RollerShutterAction, n => item.RollerShutterAction = (byte)n);
                    AddNumber(Resource.String.hint_shutter_value, item.RollerShutterValue, n => item.RollerShutterValue = n);
                    AddCheck(Resource.String.label_show_shutter_screen, item.ShowRollerShutterScreen, v => item.ShowRollerShutterScreen = v);
                    break;
                case MacroWidget _:
                    macro = new MacroView(this, item, NeoApplication.OrientationHorizontally);
                    settings.AddView(macro);
                    AddCodeRequired();
                    AddVoiceSequence();
                    break;
                case MacroControlWidget _:
                    AddNumber(Resource.String.hint_macro_no, item.MacroControlNo, n => item.MacroControlNo = (byte)n);
                    AddNumber(Resource.String.hint_macro_command, item.MacroControlCommand, n => item.MacroControlCommand = (byte)n);
                    break;
                case SleepWidget _:
                    AddNumber(Resource.String.hint_sleep_time, item.SleepTime, n => item.SleepTime = n);
                    break;
                case ExitWidget _:
                    AddCheck(Resource.String.label_exit_logout, item.ExitLogout, v => item.ExitLogout = v);
                    break;
            }
        }

        /// <summary>
        /// A tile as the menu draws it, with the last status so it shows its sample look.
        /// </summary>
        private MenuItemWidget Tile(MenuItem tileItem, int size)
        {
            tileItem.WidgetWidth = size;
            tileItem.WidgetHeight = size;
            tileItem.RowCount = 3;
            tileItem.ColumnCount = 3;
            var widget = WidgetFactory.GetWidget(this, tileItem);
            widget.LayoutParameters = new LinearLayout.LayoutParams(size, size);
            widget.Con = Con;
            widget.Site = Con.Site;
            try
            {
                if (Con.LastStatus != null)
                    widget.OnStatus(Con.Site, Con.LastStatus);
                if (Con.LastExtStatus != null)
                    widget.OnExtStatus(Con.Site, Con.LastExtStatus);
            }
            catch (Exception e)
            {
                Common.LogError("WidgetEditActivity.Tile", e.Message);
            }
            return widget;
        }

        private void AddZones()
        {
            var zones = new SelectZonesView(this, SelectZonesView.Modes.MultipleSelection);
            if (item.ZoneSet != null)
                zones.SelectedZones = item.ZoneSet;
            settings.AddView(zones);
            savers.Add(() => item.ZoneSet = zones.SelectedZones);
        }

        /// <summary>
        /// None checked stores -1, which the tiles take as no input.
        /// </summary>
        private void AddInput()
        {
            var input = new SelectInputsView(this, SelectInputsView.Modes.SingleSelection);
            input.SelectedInput = item.InputNo;
            settings.AddView(input);
            savers.Add(() => item.InputNo = input.SelectedInput);
        }

        private void AddOutput()
        {
            var output = new SelectOutputsView(this, SelectOutputsView.Modes.SingleSelection);
            output.SelectedOutput = item.OutputNo;
            settings.AddView(output);
            savers.Add(() => item.OutputNo = output.SelectedOutput);
        }

        private void AddSensor(Sensor.Types type, int no, Action<int> save)
        {
            var sensor = new SelectSensorsView(this, SelectSensorsView.Modes.SingleSelection, type);
            sensor.SelectedSensor = no;
            settings.AddView(sensor);
            savers.Add(() => save(Math.Max(0, sensor.SelectedSensor)));
        }

        private void AddSensors(Sensor.Types type, SensorSet set, Action<SensorSet> save)
        {
            var sensors = new SelectSensorsView(this, SelectSensorsView.Modes.MultipleSelection, type);
            if (set != null)
                sensors.SelectedSensors = set;
            settings.AddView(sensors);
            savers.Add(() => save(sensors.SelectedSensors));
        }

        /// <summary>
        /// The sensors a tile lists in its list mode, from the set its list reads: on a Neo64 the
        /// set of the tile's type, on other devices the wireless sensor set.
        /// </summary>
        private void AddListSensors(Sensor.Types type, SensorSet set, Action<SensorSet> save)
        {
            if (Con.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo64)
                AddSensors(type, set, save);
            else
                AddWirelessSensors();
        }

        /// <summary>
        /// The wireless sensor set; WidgetFactory attaches it only to the wireless sensors tile, so
        /// for the other tiles it is read by its id.
        /// </summary>
        private void AddWirelessSensors()
        {
            var wireless = new SelectWirelessSensorsView(this, SelectWirelessSensorsView.Modes.MultipleSelection);
            var set = item.WirelessSensorSet ?? (item.WirelessSensorSetId > 0 ? Database.Instance.GetWirelessSensorSet(item.WirelessSensorSetId) : null);
            if (set != null)
                wireless.SelectedWirelessSensors = set;
            settings.AddView(wireless);
            savers.Add(() => item.WirelessSensorSet = wireless.SelectedWirelessSensors);
        }

        /// <summary>
        /// The first choice (off) is threshold 0, which for a thermostat tile opens the thermostat.
        /// </summary>
        private void AddThresholds(SelectThresholdsView.Modes mode)
        {
            var thresholds = new SelectThresholdsView(this, mode);
            thresholds.SelectedThresholds = item.ThresholdNo;
            settings.AddView(thresholds);
            savers.Add(() => item.ThresholdNo = (byte)Math.Max(0, thresholds.SelectedThresholds));
        }

        private void AddSensorMode()
        {
            AddChoice(Resource.Array.sensor_modes, item.SensorMode, n => item.SensorMode = (byte)n);
            AddDecimals();
        }

        private void AddDecimals()
        {
            AddNumber(Resource.String.hint_decimal_places, item.NoOfDecimalPlaces, n => item.NoOfDecimalPlaces = n);
        }

        private void AddCodeRequired()
        {
            AddCheck(Resource.String.label_code_required, item.CodeRequired, v => item.CodeRequired = v);
        }

        /// <summary>
        /// The phrase that runs the macro by voice control, kept in lower case as voice control
        /// compares the recognised phrase; none when empty.
        /// </summary>
        private void AddVoiceSequence()
        {
            var voice = new EditText(this) { Hint = GetString(Resource.String.hint_voice_sequence), Text = item.VoiceSequence };
            settings.AddView(voice);
            savers.Add(() => item.VoiceSequence = voice.Text.Trim().Length > 0 ? voice.Text.Trim().ToLower() : null);
        }

        private void AddCheck(int text, bool value, Action<bool> save)
        {
            var box = new CheckBox(this) { Text = GetString(text), Checked = value };
            settings.AddView(box);
            savers.Add(() => save(box.Checked));
        }

        private void AddNumber(int hint, int value, Action<int> save)
        {
            var number = new EditText(this) { Hint = GetString(hint), Text = value.ToString(), InputType = InputTypes.ClassNumber };
            settings.AddView(number);
            savers.Add(() => save(int.TryParse(number.Text, out int n) ? n : 0));
        }

        /// <summary>
        /// A spinner over a string array; the stored value is the position.
        /// </summary>
        private void AddChoice(int array, int value, Action<int> save)
        {
            var choice = new Spinner(this);
            ArrayAdapter adapter = ArrayAdapter.CreateFromResource(this, array, Android.Resource.Layout.SimpleSpinnerItem);
            adapter.SetDropDownViewResource(Android.Resource.Layout.SimpleSpinnerDropDownItem);
            choice.Adapter = adapter;
            if (value < adapter.Count)
                choice.SetSelection(value);
            settings.AddView(choice);
            savers.Add(() => save(choice.SelectedItemPosition));
        }

        /// <summary>
        /// The tile replaces the stored one: the stored row and its sets are deleted and the tile
        /// is added anew with its sets, and a macro with its current steps.
        /// </summary>
        private void Save()
        {
            try
            {
                item.Name = nameText.Text;
                foreach (var save in savers)
                    save();
                if (item.Type == Constants.MenuItemUser)
                {
                    // Loads the steps and their sets as they are now.
                    WidgetFactory.GetWidget(this, item);
                }

                var stored = item.Id > 0 ? Database.Instance.GetMenuItem(item.Id) : null;
                if (stored != null)
                    Common.DeleteMenuItem(stored);
                Common.ResetMenuItem(item);
                Common.AddMenuItem(item);
                unsaved = false;

                if (desktopWidgetId > 0)
                {
                    var intent = new Intent(this, typeof(NeoWidgetProvider));
                    intent.SetAction(NeoWidgetProvider.ActionReconfigured);
                    intent.PutExtra("appWidgetId", desktopWidgetId);
                    SendBroadcast(intent);
                }
                if (place == 0)
                    MainActivity.Instance?.RefreshMenu();
                SetResult(Result.Ok);
                Finish();
            }
            catch (Exception e)
            {
                Common.LogError("WidgetEditActivity.Save", e.Message);
            }
        }

        /// <summary>
        /// A step added or edited by MacroView's editor is stored; the list shows the steps anew.
        /// </summary>
        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (macro != null)
            {
                macro.Actions.Clear();
                macro.Actions.AddRange(Database.Instance.GetMenuItems(item.Site, 2, item.Id).OrderBy(a => a.Column));
                macro.Adapter.NotifyDataSetChanged();
            }
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            MenuInflater.Inflate(Resource.Menu.save_button, menu);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem menuItem)
        {
            switch (menuItem.ItemId)
            {
                case Android.Resource.Id.Home:
                    Finish();
                    return true;
                case Resource.Id.miSave:
                    Save();
                    return true;
            }
            return base.OnOptionsItemSelected(menuItem);
        }

        /// <summary>
        /// A new tile left without Save does not stay on the dashboard.
        /// </summary>
        protected override void OnDestroy()
        {
            if (unsaved && item.Id > 0)
                Common.DeleteMenuItem(item);
            base.OnDestroy();
        }

        protected override void OnClosed(Site site, int reason)
        {
            base.OnClosed(site, reason);
            Finish();
        }
    }
}
