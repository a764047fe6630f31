using SQLite;

namespace DraviNor.Model.Beans
{
    /// <summary>
    /// Stored set of temperature sensors of one site (Database keeps and deletes the rows; menu
    /// items hold their sensor choice in a SensorSet).
    /// </summary>
    public class TempSensorSet
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Site { get; set; }
    }
}
