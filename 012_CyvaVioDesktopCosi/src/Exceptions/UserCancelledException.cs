using System;

namespace CyvaVio.DesktopCosi.Exceptions
{
    public class UserCancelledException : Exception
    {
        public UserCancelledException(string message)
            : base(message)
        {
        }
    }
}
