using System;
using SQLite;

namespace DraviNor.Model.Beans
{
    /// <summary>
    /// A stored setting under its key: text in Vals (kept VMPC-encoded by Database), whole numbers
    /// and flags in Vali, dates in Vald.
    /// </summary>
    public class Parameter
    {
        [PrimaryKey]
        public string Key { get; set; }
        public string Vals { get; set; }
        public int Vali { get; set; }
        public DateTime Vald { get; set; }

        public Parameter Clone()
        {
            return (Parameter)MemberwiseClone();
        }
    }
}
