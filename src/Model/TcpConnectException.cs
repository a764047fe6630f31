/*
 * Exception type with the three usual constructors, each forwarding its message and inner
 * exception to the Exception base.
 */
using System;

namespace DraviNor.Model
{
    public class TcpConnectException : Exception
    {
        public TcpConnectException()
        {

        }

        public TcpConnectException(string message)
            : base(message)
        {

        }

        public TcpConnectException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
