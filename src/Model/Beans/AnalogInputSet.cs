using SQLite;

namespace DraviNor.Model.Beans
{
    /// <summary>
    /// Stored choice of analog inputs 0 and 1 for one site.
    /// </summary>
    public class AnalogInputSet
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Site { get; set; }
        public bool AnalogInput0 { get; set; }
        public bool AnalogInput1 { get; set; }
    }
}
