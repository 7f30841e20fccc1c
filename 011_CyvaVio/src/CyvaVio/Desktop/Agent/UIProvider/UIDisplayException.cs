/*
 * Exception subtype adding only the empty and message constructors;
 * UIDisplayAuthorizationException derives from it.
 */
using System;

namespace CyvaVio.Desktop.Agent.UIProvider
{
    class UIDisplayException : Exception
    {
        public UIDisplayException()
            : base()
        {

        }

        public UIDisplayException(string message)
            : base(message)
        {

        }
    }
}
