using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace MellaLor.Utilities.Helpers
{
    /// <summary>
    /// Reads the installed Outlook's version and bitness once, in the static constructor; every
    /// value stays fixed for the life of the process.
    /// </summary>
    public static class VersionInfo
    {
        /// <summary>
        /// Values match the codes GetBinaryType writes out; only 0 (32-bit) and 6 (64-bit) are
        /// acted on below.
        /// </summary>
        public enum BinaryType : uint
        {
            SCS_32BIT_BINARY = 0,
            SCS_64BIT_BINARY = 6,
            SCS_DOS_BINARY = 1,
            SCS_OS216_BINARY = 5,
            SCS_PIF_BINARY = 3,
            SCS_POSIX_BINARY = 4,
            SCS_WOW_BINARY = 2
        }

        /// <summary>
        /// Version parts keep this value when no Outlook executable is found, so callers should
        /// test for -1 before comparing versions.
        /// </summary>
        public const int InvalidVersionNumberValue = -1;

        /// <summary>
        /// Determine the bits from a file, since the registry does not give us any indication on the bits
        /// </summary>
        /// <param name="lpApplicationName"></param>
        /// <param name="lpBinaryType"></param>
        /// <returns></returns>
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool GetBinaryType(string lpApplicationName, out uint lpBinaryType);

        public static string OutlookProduct { get; private set; }
        public static int OutlookMajorVersion { get; private set; }
        public static int OutlookMinorVersion { get; private set; }
        public static int OutlookBuildVersion { get; private set; }
        /// <summary>
        /// Left null when no executable is found or when neither the Bitness value nor
        /// GetBinaryType gives 32 or 64 bit.
        /// </summary>
        public static string OutlookArchitecture { get; private set; }
        public static int OutlookRevisionVersion { get; private set; }

        static VersionInfo()
        {
            // Must run before the lookup so that every early exit leaves the parts at -1 rather
            // than 0.
            InitializeVersionNumbersToInvalidValues();
            BuildOutlookVersionInfo();
        }

        private static void InitializeVersionNumbersToInvalidValues()
        {
            OutlookMajorVersion = VersionInfo.InvalidVersionNumberValue;
            OutlookMinorVersion = VersionInfo.InvalidVersionNumberValue;
            OutlookBuildVersion = VersionInfo.InvalidVersionNumberValue;
            OutlookRevisionVersion = VersionInfo.InvalidVersionNumberValue;
        }

        private static void BuildOutlookVersionInfo()
        {
            using (var outlookAppKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Outlook.exe"))
            {
                if (outlookAppKey != null)
                {
                    // The App Paths key can hold a folder in "Path" or the full executable path as
                    // its default value; the folder form is tried first.
                    var pathName = outlookAppKey.GetValue("Path") as string;
                    if (!string.IsNullOrEmpty(pathName))
                    {
                        pathName = Path.Combine(pathName, "Outlook.exe");
                    }
                    else
                    {
                        // May still be null here; File.Exists returns false for null, so the
                        // lookup simply ends.
                        pathName = outlookAppKey.GetValue(string.Empty) as string;
                    }
                    // Ensure that the path does exist... and do nothing if it is not.
                    // For some reason, the registry value sometimes persists even after the Outlook installation is removed. Checking for file existence is far more accurate.
                    if (File.Exists(pathName))
                    {
                        // Product version parts are used, not file version parts, e.g. product
                        // 16.0.x.y gives major 16 and minor 0.
                        FileVersionInfo aFileVersionInfo = FileVersionInfo.GetVersionInfo(pathName);
                        OutlookMajorVersion = aFileVersionInfo.ProductMajorPart;
                        OutlookMinorVersion = aFileVersionInfo.ProductMinorPart;
                        OutlookBuildVersion = aFileVersionInfo.ProductBuildPart;
                        OutlookRevisionVersion = aFileVersionInfo.ProductPrivatePart;

                        // If the version number is less than Outlook14(Version 14.0), it implies 32bit. Versions starting from Outlook
                        // 2010 have separate 32 and 64bit; the default location is not a good way to figure out version. The Architecture may be 
                        // explicitly declared in the registry; if not, then we have to check the binary type from the file itself
                        if (OutlookMajorVersion < 14)
                        {
                            OutlookArchitecture = "32bit";
                        }
                        // If it is Outlook 2010 or newer, but the operating system is 32bit, then it is 32bit architecture 
                        else if (!Environment.Is64BitOperatingSystem)
                        {
                            OutlookArchitecture = "32bit";
                        }
                        // we may not get the Outlook architecture explicitly named in the registry; if not check if the installed Outlook
                        // path starts with the architecture as name.
                        // On the off-chance that the entire directory path name is itself 64bit but there is a 32bit Outlook, check the Program files(x86) instead of program files first
                        else if (pathName.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), StringComparison.CurrentCultureIgnoreCase))
                        {
                            OutlookArchitecture = "32bit";
                        }
                        else if (pathName.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StringComparison.CurrentCultureIgnoreCase))
                        {
                            OutlookArchitecture = "64bit";
                        }

                        // none of those work in explicitly declaring the bit, grab it from the file itself.
                        if (string.IsNullOrEmpty(OutlookArchitecture))
                        {
                            // Under normal circumstances, we only have access to 32bit registries. But 32bit and 64bit Outlook implementations 
                            // store the bitness in a Registry key named "Bitness" in HKLM\Software\Microsoft\Office\{MajorVersion}.{MinorVersion}\Outlook
                            // It is generally silly to manually access 64bit registries on 32bit machines but here we have our Outlook bitness being stored in a
                            // registry that is stored in the Wow6432 node. I am making a special caveat for outlook only to read the registry as 64bit, because this is
                            // the only possible place for it.
                            using (var x64View = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                            {
                                // The key name uses major.minor, e.g. 16.0 gives
                                // SOFTWARE\Microsoft\Office\16.0\Outlook.
                                using (var outlookKey = x64View.OpenSubKey(string.Format(@"SOFTWARE\Microsoft\Office\{0}.{1}\Outlook", OutlookMajorVersion, OutlookMinorVersion)))
                                {
                                    string keyValue;
                                    if (outlookKey != null && (!string.IsNullOrEmpty(keyValue = outlookKey.GetValue("Bitness") as string)))
                                    {
                                        // Any Bitness other than "x64", in any case, is treated as
                                        // 32-bit.
                                        OutlookArchitecture = keyValue.Equals("x64", StringComparison.OrdinalIgnoreCase) ? "64bit" : "32bit";
                                    }
                                    else
                                    {
                                        uint uiType;
                                        // A failing call or any binary type other than 0 or 6
                                        // leaves the architecture null.
                                        if (GetBinaryType(pathName, out uiType))
                                        {
                                            if (uiType == (uint)BinaryType.SCS_32BIT_BINARY)
                                            {
                                                OutlookArchitecture = "32bit";
                                            }
                                            else if (uiType == (uint)BinaryType.SCS_64BIT_BINARY)
                                            {
                                                OutlookArchitecture = "64bit";
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
