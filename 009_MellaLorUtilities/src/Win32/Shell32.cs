using System;
using System.Runtime.InteropServices;

namespace MellaLor.Win32
{
    public static class Shell32
    {
        private const uint SHCNF_PATHW = 0x0005;
        private const uint SHCNF_FLUSHNOWAIT = 0x3000;

        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        private static extern void SHChangeNotify(int wEventId, uint uFlags, string dwItem1, string dwItem2);

        /// <summary>
        /// Tells Explorer that a folder changed so open windows refresh. There is no shell to tell
        /// outside Windows, so nothing is sent there.
        /// </summary>
        public static void NotifyShellChange(HChangeNotifyEventID eventId, string path1, string path2)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return;
            SHChangeNotify((int)eventId, SHCNF_PATHW | SHCNF_FLUSHNOWAIT, path1, path2);
        }
    }
}
