namespace DraviNor.Model.Beans
{
    /// <summary>
    /// An entry of the panel's phone book.
    /// </summary>
    public class Contact
    {
        public ushort Idx { get; set; }
        public string Name { get; set; }
        public string Phone { get; set; }
        public char Group { get; set; }
        /// <summary>
        /// What to do with the entry when it is sent to the panel (2 adds it).
        /// </summary>
        public int Action { get; set; }
    }
}
