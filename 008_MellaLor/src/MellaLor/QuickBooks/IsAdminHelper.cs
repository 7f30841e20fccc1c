using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace MellaLor.QuickBooks
{
    /// <summary>
    /// Tells whether a given process runs with an administrator token.
    /// </summary>
    public static class IsAdminHelper
    {
        #region constants used by methods from AdvApi32.dll 

        private const int STANDARD_RIGHTS_REQUIRED = 0xF0000;

        private const int TOKEN_ASSIGN_PRIMARY = 0x00001;
        private const int TOKEN_DUPLICATE = 0x00002;
        private const int TOKEN_IMPERSONATE = 0x00004;
        private const int TOKEN_QUERY = 0x00008;
        private const int TOKEN_QUERY_SOURCE = 0x00010;
        private const int TOKEN_ADJUST_GROUPS = 0x00040;
        private const int TOKEN_ADJUST_PRIVILEGES = 0x00020;
        private const int TOKEN_ADJUST_SESSIONID = 0x00100;
        private const int TOKEN_ADJUST_DEFAULT = 0x00080;

        /// <summary>
        /// Combined desired-access mask, including every token right listed above plus the standard
        /// required rights.
        /// </summary>
        private const int TOKEN_ALL_ACCESS = (
              STANDARD_RIGHTS_REQUIRED |
              TOKEN_ASSIGN_PRIMARY |
              TOKEN_DUPLICATE |
              TOKEN_IMPERSONATE |
              TOKEN_QUERY |
              TOKEN_QUERY_SOURCE |
              TOKEN_ADJUST_PRIVILEGES |
              TOKEN_ADJUST_GROUPS |
              TOKEN_ADJUST_DEFAULT |
              TOKEN_ADJUST_SESSIONID
            );

        [DllImport("Advapi32.dll", SetLastError = true)]
        private static extern bool OpenProcessToken(
        IntPtr ProcessHandle, // handle to process
        uint DesiredAccess, // desired access to process
        out IntPtr TokenHandle // handle to open access token
        );

        #endregion

        /// <summary>
        /// The process must not be null. If its token cannot be opened, the process is reported as
        /// not running as administrator.
        /// </summary>
        public static bool IsRunningAsAdmin(Process proc)
        {
            // No such process, or no Windows token to ask (Mono on Linux): not elevated.
            if (proc == null || Environment.OSVersion.Platform != PlatformID.Win32NT) return false;
            IntPtr tokenHandle = IntPtr.Zero;
            if (!OpenProcessToken(proc.Handle, TOKEN_ALL_ACCESS, out tokenHandle))
                return false;

            WindowsIdentity procId = new WindowsIdentity(tokenHandle);
            WindowsPrincipal procPr = new WindowsPrincipal(procId);
            return procPr.IsInRole(WindowsBuiltInRole.Administrator);
        }


    }
}
