/*
 * Builds the widget for a menu item by mapping its numeric Type to a MenuItemWidget subclass. For
 * types that refer to a stored set (zones, outputs, inputs, sensors, roller shutters), it loads
 * that set from Database.Instance into the item, so the caller's MenuItem comes back with those
 * properties filled in. Macro items (type 98) load their child actions and run each one through
 * this same method, recursively, for the same loading. An unknown type throws ArgumentException
 * instead of producing a placeholder.
 */
using Android.App;
using Android.Content;
using DraviNor.Droid.Views;
using DraviNor.Model;
using DraviNor.Model.Beans;
using System;
using System.Linq;

namespace DraviNor.Droid.Widgets
{
    public class WidgetFactory
    {
        /// <summary>
        /// Mutates item as well as returning a widget, so the set properties assigned here stay on
        /// the caller's MenuItem. Each set id is loaded only when it is greater than zero; an id of
        /// 0 leaves the matching property untouched.
        /// </summary>
        public static MenuItemWidget GetWidget(Activity activity, MenuItem item)
        {
            MenuItemWidget result = null;
            // Type codes are not contiguous, and the cases are not in numeric order (for example,
            // 63 comes before 62). Matching depends only on the value, so a new case can be placed
            // anywhere.
            switch (item.Type)
            {
                // Type 0 is the explicit empty tile; an unknown type does not fall back to it but
                // throws.
                case 0:
                    result = new EmptyWidget(activity, item);
                    break;
                case 1:
                    // Types 1, 2, 3 and 91 share this pattern: the zone set is attached before the
                    // widget is constructed, so the widget's constructor can already see
                    // item.ZoneSet.
                    if (item.ZoneSetId > 0)
                    {
                        item.ZoneSet = Database.Instance.GetZoneSet(item.ZoneSetId);
                    }
                    result = new ArmWidget(activity, item);
                    break;
                case 2:
                    if (item.ZoneSetId > 0)
                    {
                        item.ZoneSet = Database.Instance.GetZoneSet(item.ZoneSetId);
                    }
                    result = new ArmNightWidget(activity, item);
                    break;
                case 3:
                    if (item.ZoneSetId > 0)
                    {
                        item.ZoneSet = Database.Instance.GetZoneSet(item.ZoneSetId);
                    }
                    result = new DisarmWidget(activity, item);
                    break;
                case 91:
                    if (item.ZoneSetId > 0)
                    {
                        item.ZoneSet = Database.Instance.GetZoneSet(item.ZoneSetId);
                    }
                    result = new ArmStatusWidget(activity, item);
                    break;
                case 4:
                    // Loads the output set for the outputs tile; types 34 and 35 load the same
                    // kind of set.
                    if (item.OutputSetId > 0)
                    {
                        item.OutputSet = Database.Instance.GetOutputSet(item.OutputSetId);
                    }
                    result = new OutputsWidget(activity, item);
                    break;
                case 5:
                    // No set is loaded for type 5, unlike type 7, which loads an input set.
                    result = new InputWidget(activity, item);
                    break;
                case 6:
                    // Here the widget is constructed before TempSensorSet is assigned, the reverse
                    // of the zone cases, so the constructor runs without the loaded set. Types 46,
                    // 48 and 50 use the same order.
                    result = new TemperatureWidget(activity, item);
                    if (item.TempSensorSetId > 0)
                    {
                        item.TempSensorSet = Database.Instance.GetSensorSet(item.TempSensorSetId);
                    }
                    break;
                case 7:
                    if (item.InputSetId > 0)
                    {
                        item.InputSet = Database.Instance.GetInputSet(item.InputSetId);
                    }
                    result = new InputsWidget(activity, item);
                    break;
                case 8:
                    // The cases from here through type 33, apart from 93, build the widget
                    // directly from the item with no database lookup.
                    result = new InputMapWidget(activity, item);
                    break;
                case 9:
                    result = new ThermostatWidget(activity, item);
                    break;
                case 10:
                    result = new UsersWidget(activity, item);
                    break;
                case 11:
                    result = new SettingsWidget(activity, item);
                    break;
                case 12:
                    result = new EventsWidget(activity, item);
                    break;
                case 13:
                    result = new FailuresWidget(activity, item);
                    break;
                case 14:
                    result = new AnalogWidget(activity, item);
                    break;
                case 15:
                    result = new OnOffWidget(activity, item);
                    break;
                case 16:
                    result = new OneZeroWidget(activity, item);
                    break;
                case 17:
                    result = new BulbWidget(activity, item);
                    break;
                case 18:
                    result = new BlindUpWidget(activity, item);
                    break;
                case 19:
                    result = new BlindDownWidget(activity, item);
                    break;
                case 57:
                    result = new BlindUpDownWidget(activity, item);
                    break;
                case 58:
                    result = new AirConditioningWidget(activity, item);
                    break;
                case 59:
                    result = new CeilLampWidget(activity, item);
                    break;
                case 60:
                    result = new PumpWidget(activity, item);
                    break;
                case 61:
                    // Each gate-like family has three codes: a combined open-close tile, a close
                    // tile and an open tile, with the close code one below the open code. For
                    // example, the barrier uses 61, 62 and 63, and the garage gate uses 21, 72 and
                    // 73.
                    result = new BarrierOpenCloseWidget(activity, item);
                    break;
                case 63:
                    result = new BarrierOpenWidget(activity, item);
                    break;
                case 62:
                    result = new BarrierCloseWidget(activity, item);
                    break;
                case 64:
                    result = new WindGateOpenCloseWidget(activity, item);
                    break;
                case 66:
                    result = new WindGateOpenWidget(activity, item);
                    break;
                case 65:
                    result = new WindGateCloseWidget(activity, item);
                    break;
                case 67:
                    result = new AwningOpenCloseWidget(activity, item);
                    break;
                case 69:
                    result = new AwningOpenWidget(activity, item);
                    break;
                case 68:
                    result = new AwningCloseWidget(activity, item);
                    break;
                case 74:
                    result = new CurtainOpenCloseWidget(activity, item);
                    break;
                case 76:
                    result = new CurtainOpenWidget(activity, item);
                    break;
                case 75:
                    result = new CurtainCloseWidget(activity, item);
                    break;
                case 54:
                    result = new BlindStopWidget(activity, item);
                    break;
                case 93:
                    // Roller shutter tiles can carry a single-shutter set and a group set. Each is
                    // loaded on its own, so either, both or neither may be present.
                    if (item.RollerShutterSetId > 0)
                    {
                        item.RollerShutterSet = Database.Instance.GetRollerShutterSet(item.RollerShutterSetId);
                    }
                    if (item.RollerShutterGroupSetId > 0)
                    {
                        item.RollerShutterGroupSet = Database.Instance.GetRollerShutterGroupSet(item.RollerShutterGroupSetId);
                    }
                    result = new RollerShutterWidget(activity, item);
                    break;
                case 90:
                    result = new MacroControlWidget(activity, item);
                    break;
                case 20:
                    result = new SlideGateOpenCloseWidget(activity, item);
                    break;
                case 71:
                    result = new SlideGateOpenWidget(activity, item);
                    break;
                case 70:
                    result = new SlideGateCloseWidget(activity, item);
                    break;
                case 21:
                    result = new GarageGateOpenCloseWidget(activity, item);
                    break;
                case 73:
                    result = new GarageGateOpenWidget(activity, item);
                    break;
                case 72:
                    result = new GarageGateCloseWidget(activity, item);
                    break;
                case 22:
                    result = new DownWidget(activity, item);
                    break;
                case 23:
                    result = new UpWidget(activity, item);
                    break;
                case 24:
                    result = new LeftWidget(activity, item);
                    break;
                case 25:
                    result = new RightWidget(activity, item);
                    break;
                case 55:
                    result = new StopWidget(activity, item);
                    break;
                case 56:
                    result = new PauseWidget(activity, item);
                    break;
                case 26:
                    result = new FanWidget(activity, item);
                    break;
                case 27:
                    result = new PlugWidget(activity, item);
                    break;
                case 28:
                    result = new RadiatorWidget(activity, item);
                    break;
                case 29:
                    result = new SprinklerWidget(activity, item);
                    break;
                case 30:
                    result = new GardenLightWidget(activity, item);
                    break;
                case 31:
                    result = new PowerOnOffWidget(activity, item);
                    break;
                case 32:
                    result = new SwitchWidget(activity, item);
                    break;
                case 33:
                    result = new WicketWidget(activity, item);
                    break;
                case 34:
                    // Same output-set loading as type 4, attached before construction.
                    if (item.OutputSetId > 0)
                    {
                        item.OutputSet = Database.Instance.GetOutputSet(item.OutputSetId);
                    }
                    result = new OutputGroupOnWidget(activity, item);
                    break;
                case 35:
                    if (item.OutputSetId > 0)
                    {
                        item.OutputSet = Database.Instance.GetOutputSet(item.OutputSetId);
                    }
                    result = new OutputGroupOffWidget(activity, item);
                    break;
                // The sensor tile reads a different set depending on the connected device: a
                // Neo remote uses the wireless sensor set, and any other uses the separate
                // temperature and humidity sets.
                case 36:
                    // The device type is read from the live connection at build time, so the same
                    // item gets different sets if it is built while a different device type is
                    // connected.
                    if (SiteConnection.Instance.RemoteDeviceType == SiteConnection.RemoteDeviceTypes.Neo)
                    {
                        if (item.WirelessSensorSetId > 0)
                        {
                            item.WirelessSensorSet = Database.Instance.GetWirelessSensorSet(item.WirelessSensorSetId);
                        }
                    }
                    else
                    {
                        if (item.TempSensorSetId > 0)
                        {
                            item.TempSensorSet = Database.Instance.GetSensorSet(item.TempSensorSetId);
                        }
                        if (item.HumiditySensorSetId > 0)
                        {
                            item.HumiditySensorSet = Database.Instance.GetSensorSet(item.HumiditySensorSetId);
                        }
                    }
                    // Both branches end in the same widget class; only the attached sets differ.
                    result = new WirelessSensorsWidget(activity, item);
                    break;
                case 37:
                    result = new InformationWidget(activity, item);
                    break;
                case 38:
                    result = new FireWidget(activity, item);
                    break;
                case 39:
                    result = new PanicWidget(activity, item);
                    break;
                case 40:
                    result = new PrepaidWidget(activity, item);
                    break;
                case 41:
                    result = new MessagesWidget(activity, item);
                    break;
                case 94:
                    result = new LogsWidget(activity, item);
                    break;
                case 42:
                    result = new ExitWidget(activity, item);
                    break;
                case 43:
                    result = new NextWidget(activity, item);
                    break;
                case 44:
                    result = new PrevWidget(activity, item);
                    break;
                case 45:
                    result = new AnalogThresholdsWidget(activity, item);
                    break;
                case 46:
                    result = new HumidityWidget(activity, item);
                    if (item.HumiditySensorSetId > 0)
                    {
                        item.HumiditySensorSet = Database.Instance.GetSensorSet(item.HumiditySensorSetId);
                    }
                    break;
                case 47:
                    result = new HumidityThresholdsWidget(activity, item);
                    break;
                case 48:
                    result = new Co2Widget(activity, item);
                    // Each air-quality tile reads its own set id into its own property, using the
                    // same GetSensorSet lookup as the temperature and humidity tiles.
                    if (item.Co2SensorSetId > 0)
                    {
                        item.Co2SensorSet = Database.Instance.GetSensorSet(item.Co2SensorSetId);
                    }
                    break;
                case 50:
                    result = new HvocWidget(activity, item);
                    if (item.HvocSensorSetId > 0)
                    {
                        item.HvocSensorSet = Database.Instance.GetSensorSet(item.HvocSensorSetId);
                    }
                    break;
                case 52:
                    // No set is loaded for the PM tile, unlike types 48 and 50.
                    result = new PmWidget(activity, item);
                    break;
                case 98:
                    // Child actions are fetched with the macro's own Site and Id, then sorted by
                    // Column. The list is assigned to item.Actions before the macro widget is
                    // built.
                    item.Actions = Database.Instance.GetMenuItems(item.Site, 2, item.Id).OrderBy(a => a.Column).ToList();
                    if (item.Actions != null && item.Actions.Count > 0)
                    {
                        foreach (var action in item.Actions)
                        {
                            // Called for its effect on each action item, which is to load that
                            // action's sets; the returned widget is not kept. An action with an
                            // unknown type throws here and aborts the whole macro, and an action
                            // of type 98 recurses into its own children.
                            GetWidget(activity, action);
                        }
                    }
                    result = new MacroWidget(activity, item);
                    break;
                case 95:
                    result = new SleepWidget(activity, item);
                    break;
                case 96:
                    // The lock and unlock input tiles (96 and 97) load an input set the same way
                    // type 7 does.
                    if (item.InputSetId > 0)
                    {
                        item.InputSet = Database.Instance.GetInputSet(item.InputSetId);
                    }
                    result = new LockInputsWidget(activity, item);
                    break;
                case 97:
                    if (item.InputSetId > 0)
                    {
                        item.InputSet = Database.Instance.GetInputSet(item.InputSetId);
                    }
                    result = new UnlockInputsWidget(activity, item);
                    break;
                case 99:
                    result = new ConfigurableWidget(activity, item);
                    break;
                default:
                    // Rejects the type with its value in the message; for example, type 49 has no
                    // case and gives "Bad widget type: 49".
                    throw new ArgumentException("Bad widget type: " + item.Type);
            }
            // Falls back to an empty tile if no case assigned a widget.
            if (result == null)
            {
                result = new EmptyWidget(activity, item);
            }
            return result;
        }
    }
}
