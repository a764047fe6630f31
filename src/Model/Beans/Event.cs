namespace DraviNor.Model.Beans
{
    /// <summary>
    /// An entry of the panel's event log. Type is its class (Synergy.SynGSM3EventClasses); Time
    /// is shown as the panel sent it.
    /// </summary>
    public class Event
    {
        public byte Type { get; set; }
        public string Name { get; set; }
        public string Time { get; set; }
    }
}
