namespace DraviNor.Model
{
    /// <summary>
    /// Rights of one user code: the zones it may use, remote control and input locking.
    /// </summary>
    public class Access
    {
        /// <summary>
        /// User slot from 0 (0 is the manager); 255 means no such user.
        /// </summary>
        public byte UserNo { get; set; }
        public string UserName { get; set; }
        public bool IsZone1 { get; set; }
        public bool IsZone2 { get; set; }
        public bool IsZone3 { get; set; }
        public bool IsZone4 { get; set; }
        public bool IsRemote { get; set; }
        public bool CanLockInputs { get; set; }
    }
}
