using SQLite;

namespace DraviNor.Model.Beans
{
    /// <summary>
    /// Stored choice of outputs 0 to 47 for one site, bit n of Mask for output n.
    /// </summary>
    public class OutputSet
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Site { get; set; }
        public long Mask { get; set; }

        /// <summary>
        /// Any number outside 0 to 47 reads as not chosen.
        /// </summary>
        public bool Get(int no)
        {
            return no >= 0 && no < 48 && (Mask >> no & 1) == 1;
        }

        /// <summary>
        /// Any number outside 0 to 47 changes nothing.
        /// </summary>
        public void Set(int no, bool value)
        {
            if (no >= 0 && no < 48)
            {
                Mask = value ? Mask | 1L << no : Mask & ~(1L << no);
            }
        }
    }
}
