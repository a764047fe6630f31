using System;

namespace DraviNor.Model
{
    /// <summary>
    /// The session is not logged in (or must log in again); callers close the connection.
    /// </summary>
    public class NotLoggedException : Exception
    {
        public NotLoggedException(string message)
            : base(message)
        {

        }
    }
}
