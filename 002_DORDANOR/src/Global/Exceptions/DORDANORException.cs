/*
 * An Exception subclass built from a message alone, with no extra data.
 */
using System;

namespace DORDANOR.Global.Exceptions
{
    public class DORDANORException : Exception
    {
        public DORDANORException(string message) : base(message)
        {
        }
    }
}
