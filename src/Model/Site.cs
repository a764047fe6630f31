using System.Collections.Generic;
using DraviNor.Model.Beans;
using SQLite;

namespace DraviNor.Model
{
    /// <summary>
    /// One controller the app knows. Database keeps Code and TcpCode VMPC-encoded on disk; the
    /// lists are filled only for a settings export or import and are never stored in this table.
    /// </summary>
    public class Site
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Name { get; set; }
        /// <summary>
        /// User code for the panel; kept on disk only when SaveCode is set.
        /// </summary>
        public string Code { get; set; }
        public bool SaveCode { get; set; }
        public string TcpCode { get; set; }
        public string DeviceId { get; set; }
        public string DevicePhone { get; set; }
        /// <summary>
        /// Language key of the panel's SMS commands ("pl" or "en").
        /// </summary>
        public string DeviceLang { get; set; }
        public string Phone { get; set; }
        public string Ip { get; set; }
        public int Port { get; set; }
        /// <summary>
        /// Address found on the local network, tried before the public one.
        /// </summary>
        public string Ip2 { get; set; }
        public bool ViaBridge { get; set; }
        public bool IsDemo { get; set; }
        /// <summary>
        /// Wi-Fi network on which the site was last reached directly.
        /// </summary>
        public string Ssid { get; set; }
        public bool CanEditMenu { get; set; }
        public bool NotificationCfgChanged { get; set; }
        public string CheckPattern { get; set; }
        public string PrepaidPattern { get; set; }
        /// <summary>
        /// Position of the chosen mobile operator in the settings list.
        /// </summary>
        public byte MobileOperator { get; set; }
        /// <summary>
        /// Local time of the last successful login, as shown in the site list.
        /// </summary>
        public string LastLoginLocal { get; set; }

        [Ignore]
        public List<Input> Inputs { get; set; }
        [Ignore]
        public List<Output> Outputs { get; set; }
        [Ignore]
        public List<Zone> Zones { get; set; }
        [Ignore]
        public List<Sensor> Sensors { get; set; }
        [Ignore]
        public List<TempSensor> TempSensors { get; set; }
        [Ignore]
        public List<WirelessSensor> WirelessSensors { get; set; }
        [Ignore]
        public List<AnalogInput> AnalogInputs { get; set; }
        [Ignore]
        public List<PageItem> PageItems { get; set; }

        /// <summary>
        /// Shallow copy with the same Id, so saving it addresses the same row.
        /// </summary>
        public Site Clone()
        {
            return (Site)MemberwiseClone();
        }
    }
}
