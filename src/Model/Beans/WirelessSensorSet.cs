using SQLite;

namespace DraviNor.Model.Beans
{
    /// <summary>
    /// Stored choice of the two wired (numbers 0 and 1) and four wireless (numbers 2 to 5)
    /// sensors of a site other than Neo64.
    /// </summary>
    public class WirelessSensorSet
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Site { get; set; }
        public bool Wired0 { get; set; }
        public bool Wired1 { get; set; }
        public bool Wireless0 { get; set; }
        public bool Wireless1 { get; set; }
        public bool Wireless2 { get; set; }
        public bool Wireless3 { get; set; }

        /// <summary>
        /// Any number outside 0 to 5 reads as not chosen.
        /// </summary>
        public bool Get(int no)
        {
            switch (no)
            {
                case 0: return Wired0;
                case 1: return Wired1;
                case 2: return Wireless0;
                case 3: return Wireless1;
                case 4: return Wireless2;
                case 5: return Wireless3;
                default: return false;
            }
        }

        /// <summary>
        /// Any number outside 0 to 5 changes nothing.
        /// </summary>
        public void Set(int no, bool value)
        {
            switch (no)
            {
                case 0: Wired0 = value; break;
                case 1: Wired1 = value; break;
                case 2: Wireless0 = value; break;
                case 3: Wireless1 = value; break;
                case 4: Wireless2 = value; break;
                case 5: Wireless3 = value; break;
            }
        }
    }
}
