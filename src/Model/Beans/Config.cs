using System.Collections.Generic;

namespace DraviNor.Model.Beans
{
    /// <summary>
    /// The panel's configuration as its JSON document; the member names are the document's keys.
    /// It is stored as JSON in the parameter "site.{id}.settings".
    /// </summary>
    public class Config
    {
        /// <summary>
        /// Menu grid size code and the menu tiles built from it.
        /// </summary>
        public int gridsize { get; set; }
        public List<Widget> widgets { get; set; }
        /// <summary>
        /// The user may edit the menu.
        /// </summary>
        public bool canedit { get; set; }
        /// <summary>
        /// Firmware version in tenths (23 is 2.3).
        /// </summary>
        public int sv { get; set; }
        /// <summary>
        /// The one thermostat of the panels other than Neo64; Neo64 has thermostats.
        /// </summary>
        public bool th_en { get; set; }
        public string th_name { get; set; }
        public int th_isens { get; set; }
        public int th_esens { get; set; }
        public List<Thermostat> thermostats { get; set; }
        /// <summary>
        /// Names by number.
        /// </summary>
        public List<string> zones { get; set; }
        public List<string> inputs { get; set; }
        public List<string> outputs { get; set; }
        public List<string> temps { get; set; }
        public List<string> hums { get; set; }
        public List<string> co2sens { get; set; }
        public List<string> tvocsens { get; set; }
        /// <summary>
        /// One name for both dust sensors.
        /// </summary>
        public string smogsens { get; set; }
        public List<RollerShutter> shutters { get; set; }
        public List<RollerShutterGroup> shutterGroups { get; set; }
        /// <summary>
        /// Which inputs and outputs (by number) belong to each zone.
        /// </summary>
        public bool[] Zone1Inputs { get; set; }
        public bool[] Zone2Inputs { get; set; }
        public bool[] Zone3Inputs { get; set; }
        public bool[] Zone4Inputs { get; set; }
        public bool[] Zone1Outputs { get; set; }
        public bool[] Zone2Outputs { get; set; }
        public bool[] Zone3Outputs { get; set; }
        public bool[] Zone4Outputs { get; set; }
    }
}
