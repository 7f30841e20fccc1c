/*
 * Exception with the empty and message constructors plus a UserCanceled flag, false unless a
 * caller sets it.
 */
using System;

namespace CyvaVio.Desktop.Agent.UIProvider
{
    class NoSignonDataException : Exception
    {
        public NoSignonDataException()
            : base()
        {

        }

        public NoSignonDataException(string message)
            : base(message)
        {

        }

        public bool UserCanceled { get; set; }
    }
}
