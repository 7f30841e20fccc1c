using System;

namespace CyvaVio.DesktopCosi.Exceptions
{
    public class OnePassException : Exception
    {
        public OnePassException(string message)
            : base(message)
        {
        }

        public OnePassException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
