/*
 * Plain holder for a type byte, a name and raw data bytes.
 */
namespace DraviNor.Model.Beans
{
    public class Widget
    {
        public byte type { get; set; }
        public string name { get; set; }
        public byte[] data { get; set; }
    }
}
