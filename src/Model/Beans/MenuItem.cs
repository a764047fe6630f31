using System;
using System.Collections.Generic;
using SQLite;

namespace DraviNor.Model.Beans
{
    /// <summary>
    /// One tile of a site's menu at a place (0 main menu, 1 SMS menu, 2 action of a sequence whose
    /// PageNo is the sequence item's Id, 3 home-screen widget whose PageNo is the widget id). Type
    /// picks the widget; the *SetId columns point at stored sets, which the linked set members and
    /// the UI bindings hold only in memory.
    /// </summary>
    public class MenuItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Site { get; set; }
        public int Place { get; set; }
        public int PageNo { get; set; }
        public int Column { get; set; }
        public int Row { get; set; }
        public int ColumnSpan { get; set; }
        public int RowSpan { get; set; }
        public int RowCount { get; set; }
        public int ColumnCount { get; set; }
        public byte Type { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// Icon: a drawable id or an icon number, as text.
        /// </summary>
        public string Image { get; set; }
        public string ClickImage { get; set; }
        public string VoiceSequence { get; set; }
        public bool CodeRequired { get; set; }
        public bool ShowZoneScreen { get; set; }
        public bool ShowRollerShutterScreen { get; set; }
        public bool ShowMovement { get; set; }
        public bool AllowLock { get; set; }
        public bool ExitLogout { get; set; }
        /// <summary>
        /// The output is the dedicated wicket output.
        /// </summary>
        public bool Var1U { get; set; }
        public byte SensorMode { get; set; }
        public int NoOfDecimalPlaces { get; set; }
        public int InputNo { get; set; }
        public int OutputNo { get; set; }
        public int AnalogNo { get; set; }
        public int TempSensorNo { get; set; }
        public int HumiditySensorNo { get; set; }
        public int Co2SensorNo { get; set; }
        public int HvocSensorNo { get; set; }
        public int PmSensorNo { get; set; }
        public int WirelessSensorNo { get; set; }
        public int ThresholdNo { get; set; }
        /// <summary>
        /// Seconds a sequence waits at this action.
        /// </summary>
        public int SleepTime { get; set; }
        public byte MacroControlNo { get; set; }
        public byte MacroControlCommand { get; set; }
        /// <summary>
        /// 0 shutters of RollerShutterSet, 1 groups of RollerShutterGroupSet, 2 all shutters.
        /// </summary>
        public byte RollerShutterControlType { get; set; }
        /// <summary>
        /// A Constants.RollerShutterAction* code.
        /// </summary>
        public byte RollerShutterAction { get; set; }
        public int RollerShutterValue { get; set; }
        public int ZoneSetId { get; set; }
        public int InputSetId { get; set; }
        public int OutputSetId { get; set; }
        public int TempSensorSetId { get; set; }
        public int HumiditySensorSetId { get; set; }
        public int Co2SensorSetId { get; set; }
        public int HvocSensorSetId { get; set; }
        public int WirelessSensorSetId { get; set; }
        public int AnalogInputSetId { get; set; }
        public int RollerShutterSetId { get; set; }
        public int RollerShutterGroupSetId { get; set; }

        [Ignore]
        public ZoneSet ZoneSet { get; set; }
        [Ignore]
        public InputSet InputSet { get; set; }
        [Ignore]
        public OutputSet OutputSet { get; set; }
        [Ignore]
        public SensorSet TempSensorSet { get; set; }
        [Ignore]
        public SensorSet HumiditySensorSet { get; set; }
        [Ignore]
        public SensorSet Co2SensorSet { get; set; }
        [Ignore]
        public SensorSet HvocSensorSet { get; set; }
        [Ignore]
        public WirelessSensorSet WirelessSensorSet { get; set; }
        [Ignore]
        public AnalogInputSet AnalogInputSet { get; set; }
        [Ignore]
        public RollerShutterSet RollerShutterSet { get; set; }
        [Ignore]
        public RollerShutterGroupSet RollerShutterGroupSet { get; set; }
        /// <summary>
        /// Actions of a sequence item, loaded from place 2.
        /// </summary>
        [Ignore]
        public List<MenuItem> Actions { get; set; }

        /// <summary>
        /// Size of the tile on screen.
        /// </summary>
        [Ignore]
        public int WidgetWidth { get; set; }
        [Ignore]
        public int WidgetHeight { get; set; }
        /// <summary>
        /// Handlers and values a screen attaches to the tile while it shows it.
        /// </summary>
        [Ignore]
        public Action OnClick { get; set; }
        [Ignore]
        public Action<Site, Message> OnMessage { get; set; }
        [Ignore]
        public Action<Site, Config> OnConfig { get; set; }
        [Ignore]
        public Action<Site, List<Contact>> OnPhones { get; set; }
        [Ignore]
        public object Binding { get; set; }
        [Ignore]
        public object Binding2 { get; set; }
        [Ignore]
        public int IntBinding { get; set; }
        [Ignore]
        public int IntBinding2 { get; set; }
        [Ignore]
        public string StringBinding { get; set; }
        [Ignore]
        public DateTime? DateBinding { get; set; }

        /// <summary>
        /// Shallow copy with the same Id.
        /// </summary>
        public MenuItem Clone()
        {
            return (MenuItem)MemberwiseClone();
        }
    }
}
