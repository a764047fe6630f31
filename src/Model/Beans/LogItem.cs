using System;
using SQLite;

namespace DraviNor.Model.Beans
{
    /// <summary>
    /// An entry of the app's own log. Type: 0 debug, 1 info, 2 warning, 3 error, 4 transaction,
    /// 5 trace.
    /// </summary>
    public class LogItem
    {
        public const byte TYPE_ERROR = 3;

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public DateTime Time { get; set; }
        public byte Type { get; set; }
        /// <summary>
        /// Where it was written, as "Class.Method".
        /// </summary>
        public string Place { get; set; }
        public string Message { get; set; }
    }
}
