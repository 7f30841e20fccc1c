using System;
using System.Runtime.InteropServices;

namespace MellaLor.Utilities.ComUtils
{
    public static class ComHelper
    {
        /// <summary>RPC_E_DISCONNECTED: the object's server went away.</summary>
        private const int RpcEDisconnected = unchecked((int)0x80010108);

        /// <summary>Releases a COM object now instead of waiting for the finalizer; other objects are ignored.</summary>
        public static void ReleaseComObj(object comObject)
        {
            try
            {
                if (comObject != null && Marshal.IsComObject(comObject))
                    Marshal.ReleaseComObject(comObject);
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Debug("Releasing a COM object failed.", ex);
            }
        }

        /// <summary>True when the exception says the COM object is no longer usable (released or disconnected).</summary>
        public static bool IsInvalidComObjectException(Exception exception)
        {
            return exception is InvalidComObjectException ||
                   (exception is COMException && ((COMException)exception).ErrorCode == RpcEDisconnected);
        }
    }
}
