/*
 * Exception type with the three usual constructors, each forwarding its message and inner
 * exception to the Exception base.
 */
using System;

namespace DraviNor.Model
{
    public class ParseHardwareException : Exception
    {
        public ParseHardwareException()
        {

        }

        public ParseHardwareException(string message)
            : base(message)
        {

        }

        public ParseHardwareException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
