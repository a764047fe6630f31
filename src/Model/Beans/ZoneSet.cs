using SQLite;

namespace DraviNor.Model.Beans
{
    /// <summary>
    /// Stored choice of zones 0 to 3 for one site.
    /// </summary>
    public class ZoneSet
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Site { get; set; }
        public bool Zone0 { get; set; }
        public bool Zone1 { get; set; }
        public bool Zone2 { get; set; }
        public bool Zone3 { get; set; }

        /// <summary>
        /// Any number outside 0 to 3 reads as not chosen.
        /// </summary>
        public bool Get(int no)
        {
            switch (no)
            {
                case 0: return Zone0;
                case 1: return Zone1;
                case 2: return Zone2;
                case 3: return Zone3;
                default: return false;
            }
        }

        /// <summary>
        /// Any number outside 0 to 3 changes nothing.
        /// </summary>
        public void Set(int no, bool value)
        {
            switch (no)
            {
                case 0: Zone0 = value; break;
                case 1: Zone1 = value; break;
                case 2: Zone2 = value; break;
                case 3: Zone3 = value; break;
            }
        }
    }
}
