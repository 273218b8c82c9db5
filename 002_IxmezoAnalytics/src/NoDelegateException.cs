/*
 * Declares an exception type that adds nothing to Exception except two constructors, one passing a
 * message through.
 */
using System;

namespace Ixmezo.Analytics
{
    public class NoDelegateException : Exception
    {
        public NoDelegateException() { }
        public NoDelegateException(string message) : base(message) { }
    }
}
