// Plain stand-in for the LogicNP EZShellExtensions host library, which can't be had here: the COM class
// registration its extensions share. Written from the callers in 002/003/004, not from the vendor's code.
using System;
using Microsoft.Win32;

namespace LogicNP.EZShellExtensions
{
    internal static class ShellExtensionRegistry
    {
        /// <summary>HKCR\CLSID\{guid}: the class's name and its .NET in-process server.</summary>
        public static void RegisterClass(Type type, string name)
        {
            using (var classKey = Registry.ClassesRoot.CreateSubKey(@"CLSID\" + type.GUID.ToString("B")))
            {
                classKey.SetValue(string.Empty, name ?? type.FullName);
                using (var server = classKey.CreateSubKey("InprocServer32"))
                {
                    server.SetValue(string.Empty, "mscoree.dll");
                    server.SetValue("ThreadingModel", "Apartment");
                    server.SetValue("Class", type.FullName);
                    server.SetValue("Assembly", type.Assembly.FullName);
                    server.SetValue("RuntimeVersion", type.Assembly.ImageRuntimeVersion);
                    server.SetValue("CodeBase", new Uri(type.Assembly.Location).AbsoluteUri);
                }
            }
        }

        public static void UnregisterClass(Type type)
        {
            Registry.ClassesRoot.DeleteSubKeyTree(@"CLSID\" + type.GUID.ToString("B"), false);
        }
    }
}
