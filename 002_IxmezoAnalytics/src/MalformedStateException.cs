/*
 * Defines an exception type with optional message and inner exception, passed straight to the
 * matching Exception constructors.
 */
using System;

namespace Ixmezo.Analytics
{
    public class MalformedStateException : Exception
    {
        public MalformedStateException()
        {
        }

        public MalformedStateException(string message)
            : base(message)
        {
        }

        public MalformedStateException(String message, Exception ex)
            : base(message, ex)
        {
        }

    }
}
