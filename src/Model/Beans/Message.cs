using System;
using SQLite;

namespace DraviNor.Model.Beans
{
    /// <summary>
    /// A message from the panel, a push or an SMS. Database keeps Text VMPC-encoded. Type is the
    /// panel's event class, 4 for a received SMS, or one of Types; Channel is a MessageChannel.
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Message types that are replies of the panel.
        /// </summary>
        public static class Types
        {
            /// <summary>
            /// The panel's reply to an SMS command sent over the data link.
            /// </summary>
            public const byte Virtual = 90;
        }

        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public int Site { get; set; }
        public byte Type { get; set; }
        public short Channel { get; set; }
        public string Text { get; set; }
        public DateTime Time { get; set; }

        /// <summary>
        /// Copy with the same Id.
        /// </summary>
        public Message Clone()
        {
            return (Message)MemberwiseClone();
        }
    }
}
