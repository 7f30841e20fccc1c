/*
 * Exception type that carries only a message, with no inner exception.
 */
using System;

namespace CyvaVio.DesktopCosi.Exceptions
{
    public class InternalException : Exception
    {
        public InternalException(string message)
            : base(message)
        {
        }
    }
}
