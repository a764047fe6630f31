/*
 * Thrown by NeoModelExt's parsing constructors for a bad prefix and as the wrapper for any other
 * parse failure.
 */
using System;

namespace DraviNor.Model
{
    public class ParseStatusException : Exception
    {
        public ParseStatusException()
        {

        }

        public ParseStatusException(string message)
            : base(message)
        {

        }

        public ParseStatusException(string message, Exception inner)
            : base(message, inner)
        {

        }
    }
}
