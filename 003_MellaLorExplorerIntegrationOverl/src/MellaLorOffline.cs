/*
 * Supplies an Explorer overlay icon handler whose overlay appears at most once per process. The
 * first time Explorer asks about C:\ on Windows 10, or when more than 15 overlay handlers are
 * registered, it returns true and schedules a refresh of C:\. Every other query returns false. The
 * icon is taken from a sibling icons assembly, and COM registration wraps the library's register
 * call with calls that adjust the handler's registry name.
 */
using System;
using System.Runtime.InteropServices;
using LogicNP.EZShellExtensions;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

using MellaLor.Win32;
using MellaLor.Utilities.Registry;
using MellaLor.Utilities;
using JCS;

namespace MellaLor.ExplorerIntegration.OverlayIcon
{
    [ComVisible(true), Guid("E8C8C354-2356-420C-8DFA-2186C221F485")]
    public class MellaLorOffline : OverlayIconExtension
    {
        /// <summary>
        /// Static, so all instances share it; once cleared, no instance shows the overlay again in
        /// this process.
        /// </summary>
        private static bool _firstRun = true;

        public bool IsWin10
        {
            get { return OSVersionInfo.Version.Major == 10; }
        }
        public bool IsOverlaysOversize
        {
            // The check is strictly greater, so 16 or more registered handlers makes this true.
            get { return OverlayHandlerRegistry.GetOverlayHandlersCount() > 15; }
        }
        protected readonly string _iconAssemblyPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "MellaLor.ExplorerIntegration.Icons.dll");

        protected override bool OnShouldDisplayOverlayIcon(string targetFile, int targetFileAttributes)
        {
            if (_firstRun && (IsWin10 || IsOverlaysOversize) && targetFile.Equals("C:\\", StringComparison.InvariantCultureIgnoreCase))
            {
                _firstRun = false;
                // The refresh runs on a background task so this call returns at once; after one
                // second it asks the shell to update C:\.
                Task.Factory.StartNew(() =>
                                      {
                                          System.Threading.Thread.Sleep(1000);
                                          Shell32.NotifyShellChange(HChangeNotifyEventID.SHCNE_UPDATEDIR, "C:\\", null);
                                      });
                return true;
            }
            return false;
        }

        protected override bool OnGetOverlayIconFileAndIndex(IconFileAndIndexEventArgs e)
        {
            e.IconFile = _iconAssemblyPath;
            // A negative index names the icon resource with ID 103 in the icons assembly, not the
            // 104th icon.
            e.IconIndex = -103;
            return true;
        }
        
        protected override int OnGetPriority()
        {
            return 99;
        }

        [ComRegisterFunction]
        public static void Register(Type t)
        {
            OverlayHandlerRegistry.NormalizeOverlayHandlerName(typeof (MellaLorOffline).Name);
            RegisterExtension(typeof (MellaLorOffline));
            OverlayHandlerRegistry.ForwardOverlayHandlerName(typeof (MellaLorOffline).Name);
        }
        [ComUnregisterFunction]
        public static void UnRegister(Type t)
        {
            // Normalizing runs before both registering and unregistering, so both act on the same
            // handler name.
            OverlayHandlerRegistry.NormalizeOverlayHandlerName(typeof (MellaLorOffline).Name);
            UnRegisterExtension(typeof (MellaLorOffline));
        }
    }
}
