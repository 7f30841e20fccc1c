// Plain stand-in for the LogicNP EZShellExtensions host library, which can't be had here: the base of an
// icon overlay handler. Written from the caller in 003, not from the vendor's code.
using System;
using Microsoft.Win32;

namespace LogicNP.EZShellExtensions
{
    /// <summary>The icon an overlay handler draws: a file and an index (a negative index is a resource id).</summary>
    public class IconFileAndIndexEventArgs : EventArgs
    {
        public string IconFile { get; set; }
        public int IconIndex { get; set; }
    }

    /// <summary>
    /// An icon overlay handler. Explorer asks once for its icon and priority, then, for every item it
    /// shows, whether the overlay goes on it.
    /// </summary>
    public abstract class OverlayIconExtension
    {
        private const string OverlayIdentifiers = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\ShellIconOverlayIdentifiers";

        protected virtual bool OnShouldDisplayOverlayIcon(string targetFile, int targetFileAttributes)
        {
            return false;
        }

        protected virtual bool OnGetOverlayIconFileAndIndex(IconFileAndIndexEventArgs e)
        {
            return false;
        }

        /// <summary>0 is the highest priority, 100 the lowest.</summary>
        protected virtual int OnGetPriority()
        {
            return 0;
        }

        /// <summary>Explorer's question for one item: does the overlay go on it?</summary>
        public bool IsMemberOf(string path, int attributes)
        {
            return OnShouldDisplayOverlayIcon(path, attributes);
        }

        /// <summary>Explorer's question for the overlay's icon; false when the handler gives none.</summary>
        public bool GetOverlayInfo(out string iconFile, out int iconIndex)
        {
            var e = new IconFileAndIndexEventArgs();
            var given = OnGetOverlayIconFileAndIndex(e);
            iconFile = e.IconFile;
            iconIndex = e.IconIndex;
            return given;
        }

        public int GetPriority()
        {
            return OnGetPriority();
        }

        /// <summary>
        /// Registers the class and lists it under HKLM ShellIconOverlayIdentifiers\&lt;class name&gt;
        /// (64-bit view), where Explorer looks for overlay handlers.
        /// </summary>
        public static void RegisterExtension(Type type)
        {
            ShellExtensionRegistry.RegisterClass(type, type.Name);
            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (var handler = localMachine.CreateSubKey(OverlayIdentifiers + @"\" + type.Name))
            {
                handler.SetValue(string.Empty, type.GUID.ToString("B"));
            }
        }

        public static void UnRegisterExtension(Type type)
        {
            using (var localMachine = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            {
                localMachine.DeleteSubKeyTree(OverlayIdentifiers + @"\" + type.Name, false);
            }

            ShellExtensionRegistry.UnregisterClass(type);
        }
    }
}
