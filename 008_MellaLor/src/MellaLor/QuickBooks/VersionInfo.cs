/*
 * Collects facts about the host once, in the static constructor: operating system name and
 * version, native processor bitness, CLR version, and the installed Word/Office version and
 * bitness. Each result is a static property with a private setter, so callers only read them. On
 * Windows the OS data comes from GetVersionEx and GetNativeSystemInfo through P/Invoke; on Unix
 * only the bitness is filled, from Environment. Office data is found through the winword.exe App
 * Paths registry entry and the file's version. Office bitness is settled by install folder, then
 * an Office registry value, then GetBinaryType.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace MellaLor.QuickBooks
{
    public static class VersionInfo
    {
        /// <summary>
        /// Mirrors the native OSVERSIONINFOEX field by field, so the order and sizes must not
        /// change. CharSet.Auto matches the GetVersionEx import, so the 128-character service pack
        /// string is marshalled with the same character width as the chosen entry point.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct OSVERSIONINFOEX
        {

            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;

            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;

            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Each flag is a distinct power of two, so several can be combined in one mask and tested
        /// one by one.
        /// </summary>
        [Flags]
        public enum ProductSuite
        {
            None = 0,
            BackOffice = 4,
            Blade = 1024,
            ComputeServer = 16384,
            Datacenter = 128,
            Enterprise = 2,
            EmbeddedNT = 64,
            Personal = 512,
            SingleUserTS = 256,
            SmallBusiness = 1,
            SmallBusinessRestricted = 32,
            StorageServer = 8192,
            Terminal = 16,
            WindowsHomeServer = 32768
        }

        /// <summary>
        /// Byte-sized to match wProductType. SetOsName treats every value other than Workstation
        /// (1) as a server, so a domain controller (2) also gets a server name.
        /// </summary>
        [Flags]
        private enum ProductType : byte
        {
            DomainController = 2,
            Server = 3,
            Workstation = 1
        }

        /// <summary>
        /// Both members hold 89, the index passed to GetSystemMetrics; a nonzero result selects the
        /// R2 name in SetOsName.
        /// </summary>
        private enum SystemMetrics
        {
            SM_SERVERR2 = 89,

            ServerR2 = 89
        }

        /// <summary>
        /// Fills the struct passed by reference. dwOSVersionInfoSize must already hold the struct's
        /// size, which BuildWindowsVersionInfoUsingWin32 sets before calling.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "GetVersionEx", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        /// <summary>
        /// ExactSpelling stops the runtime from searching for A or W variants, which this function
        /// does not have.
        /// </summary>
        [DllImport("User32.dll", EntryPoint = "GetSystemMetrics", ExactSpelling = true)]
        private static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// Stays null on the Unix path and for any version pair that SetOsName does not list.
        /// </summary>
        public static string OperatingSystemName { get; private set; }
        public static int OperatingSystemMajorVersion { get; private set; }
        public static int OperatingSystemMinorVersion { get; private set; }
        public static int OperatingSystemBuildVersion { get; private set; }

        /// <summary>
        /// Holds "64bit" or "32bit" once the static constructor has run, on either platform path.
        /// BuildOfficeVersionInfo reads it.
        /// </summary>
        public static string ProcessorArchitecture { get; private set; }

        /// <summary>
        /// Marks a numeric version that could not be found. Every numeric property starts at this
        /// value.
        /// </summary>
        public const int InvalidVersionNumberValue = -1;

        /// <summary>
        /// Both stay null when no winword.exe is found. OfficeArchitecture can also stay null when
        /// every bitness test fails.
        /// </summary>
        public static string OfficeArchitecture { get; private set; }
        public static string OfficeProduct { get; private set; }

        public static int ClrMajorVersion { get; private set; }
        public static int ClrMinorVersion { get; private set; }
        public static int ClrBuildVersion { get; private set; }
        public static int ClrRevisionVersion { get; private set; }

        public static int OfficeMajorVersion { get; private set; }
        public static int OfficeMinorVersion { get; private set; }
        public static int OfficeBuildVersion { get; private set; }
        public static int OfficeRevisionVersion { get; private set; }

        /// <summary>
        /// Unlike GetSystemInfo, it reports the machine's native architecture even when a 32-bit
        /// process runs on 64-bit Windows.
        /// </summary>
        [DllImport("Kernel32.dll", EntryPoint = "GetNativeSystemInfo", ExactSpelling = true)]
        private static extern void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

        /// <summary>
        /// As a C# struct it is laid out sequentially by default, so its fields map in order onto
        /// the native SYSTEM_INFO. The IntPtr and UIntPtr fields make its size follow the process
        /// bitness.
        /// </summary>
        internal struct SYSTEM_INFO
        {
            public ushort wProcessorArchitecture;
            public ushort wReserved;
            public uint dwPageSize;
            public IntPtr lpMinimumApplicationAddress;
            public IntPtr lpMaximumApplicationAddress;
            public UIntPtr dwActiveProcessorMask;
            public uint dwNumberOfProcessors;
            public uint dwProcessorType;
            public uint dwAllocationGranularity;
            public ushort wProcessorLevel;
            public ushort wProcessorRevision;
        }

        /// <summary>
        /// These are the wProcessorArchitecture values that SetProcessorArchitecture matches. Any
        /// other value, 65535 included, reaches its default branch.
        /// </summary>
        private const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;

        private const ushort PROCESSOR_ARCHITECTURE_IA64 = 6;

        private const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;

        private const ushort PROCESSOR_ARCHITECTURE_UNKNOWN = 65535;

        /// <summary>
        /// Order matters: the Office step reads ProcessorArchitecture, which the Windows step sets
        /// first. An unknown processor architecture falls back to the operating system bitness.
        /// </summary>
        static VersionInfo()
        {
            // Runs first, so a step that is skipped or leaves a field unset leaves -1 rather than
            // 0 in the numeric properties.
            InitializeVersionNumbersToInvalidValues();

            // Mono on Linux has no Kernel32/User32 to call: take what .NET itself reports there.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                BuildWindowsVersionInfoUsingDotNet();
            else
                BuildWindowsVersionInfoUsingWin32();
            // The CLR step does not depend on the platform branch above, so it runs on both paths.
            BuildDotNetVersionInfo();
            BuildOfficeVersionInfo();
        }

        /// <summary>
        /// Only the numeric properties are reset; the string properties keep their default of null.
        /// </summary>
        private static void InitializeVersionNumbersToInvalidValues()
        {
            OperatingSystemMajorVersion = InvalidVersionNumberValue;
            OperatingSystemMinorVersion = InvalidVersionNumberValue;
            OperatingSystemBuildVersion = InvalidVersionNumberValue;
            ClrMajorVersion = InvalidVersionNumberValue;
            ClrMinorVersion = InvalidVersionNumberValue;
            ClrBuildVersion = InvalidVersionNumberValue;
            ClrRevisionVersion = InvalidVersionNumberValue;
            OfficeMajorVersion = InvalidVersionNumberValue;
            OfficeMinorVersion = InvalidVersionNumberValue;
            OfficeBuildVersion = InvalidVersionNumberValue;
            OfficeRevisionVersion = InvalidVersionNumberValue;
        }

        /// <summary>
        /// On this path the OS name and version numbers are never filled, so they stay null and -1;
        /// only the bitness string is set.
        /// </summary>
        private static void BuildWindowsVersionInfoUsingDotNet()
        {
            var platformId = Environment.OSVersion.Platform;
            ProcessorArchitecture = (Environment.Is64BitOperatingSystem ? "64bit" : "32bit");
        }

        private static void BuildDotNetVersionInfo()
        {
            // Environment.Version is the version of the running common language runtime, and its
            // four parts are copied as they are.
            var dotNetVersion = Environment.Version;

            ClrBuildVersion = dotNetVersion.Build;
            ClrMajorVersion = dotNetVersion.Major;
            ClrMinorVersion = dotNetVersion.Minor;
            ClrRevisionVersion = dotNetVersion.Revision;
        }

        private static void BuildWindowsVersionInfoUsingWin32()
        {
            // The size must be set before the call, because the API reads it to learn which
            // structure version it was given.
            var osVersionInfo = new OSVERSIONINFOEX();
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(osVersionInfo);

            GetVersionEx(ref osVersionInfo);

            // SetOsName also copies the major, minor and build numbers, replacing the -1 defaults.
            SetOsName(osVersionInfo);
            SetProcessorArchitecture();
        }

        private static void BuildOfficeVersionInfo()
        {
            // Windows records how to launch winword.exe under this App Paths entry. If the key is
            // absent, every Office property keeps its default.
            using (var regKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\winword.exe"))
            {
                if (regKey == null)
                {
                    return;
                }

                // The Path value names a folder, so the exe name is appended to it. For example,
                // C:\Office\ becomes C:\Office\winword.exe.
                var officePath = regKey.GetValue("Path") as string;
                if (!string.IsNullOrEmpty(officePath))
                {
                    officePath = Path.Combine(officePath, "winword.exe");
                }
                else
                {
                    // Without Path, the key's unnamed default value is used, which holds the full
                    // path of the exe.
                    officePath = regKey.GetValue(string.Empty) as string;
                }

                // File.Exists returns false for a null or empty path, so a key that has neither
                // value also stops here.
                if (!File.Exists(officePath))
                {
                    return;
                }

                var versionInfo = FileVersionInfo.GetVersionInfo(officePath);

                // The product name comes from the file's major version. For example, 12 gives
                // "Office2007", and unlisted majors such as 13 or 16 fall to the default and give
                // "Office13" or "Office16".
                switch (versionInfo.FileMajorPart)
                {
                    case 9:
                        OfficeProduct = "Office2000";
                        break;
                    case 10:
                        OfficeProduct = "Office2002";
                        break;
                    case 11:
                        OfficeProduct = "Office2003";
                        break;
                    case 12:
                        OfficeProduct = "Office2007";
                        break;
                    case 14:
                        OfficeProduct = "Office2010";
                        break;
                    default:
                        OfficeProduct = string.Format("Office{0}", versionInfo.FileMajorPart);
                        break;
                }

                // The numeric versions come from the product version, not the file version used
                // for the name above. The bitness tests and the registry path below use these
                // numbers.
                OfficeMajorVersion = versionInfo.ProductMajorPart;
                OfficeMinorVersion = versionInfo.ProductMinorPart;
                OfficeBuildVersion = versionInfo.ProductBuildPart;
                OfficeRevisionVersion = versionInfo.ProductPrivatePart;

                //Versions before O2010 are treated as 32-bit only
                //There is no 64-bit Office on a 32-bit OS
                //Otherwise the install folder tells which build is installed
                if (OfficeMajorVersion < 14)
                {
                    // For example, a product major of 12 lands here whatever the install path is.
                    OfficeArchitecture = "32bit";
                }
                else if (ProcessorArchitecture == "32bit")
                {
                    OfficeArchitecture = "32bit";
                }
                else if (officePath.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), StringComparison.CurrentCultureIgnoreCase))
                {
                    // Reached when the path is under ProgramFilesX86. This test must come before
                    // the ProgramFiles one: on 64-bit Windows, C:\Program Files is a prefix of
                    // C:\Program Files (x86), so the reverse order would call every 32-bit install
                    // 64-bit.
                    OfficeArchitecture = "32bit";
                }
                else if (officePath.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StringComparison.CurrentCultureIgnoreCase))
                {
                    OfficeArchitecture = "64bit";
                }

                //If we still don't know, check the registry, then the binary
                if (string.IsNullOrEmpty(OfficeArchitecture))
                {
                    // Reached when no test above matched. For example, in a 32-bit process
                    // ProgramFiles also resolves to the x86 folder, so a path under the 64-bit
                    // folder matches neither test. The 64-bit registry view is opened explicitly
                    // so that a 32-bit process is not redirected to WOW6432Node.
                    using (var regKey64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                    {
                        // For example, version 14.0 opens SOFTWARE\Microsoft\Office\14.0\Outlook.
                        // A using statement accepts a null key, so the binary check below still
                        // runs when this key is missing.
                        using (var regKey2 = regKey64.OpenSubKey(string.Format(@"SOFTWARE\Microsoft\Office\{0}.{1}\{2}",
                                                   OfficeMajorVersion, OfficeMinorVersion, "Outlook")))
                        {
                            if (regKey2 != null)
                            {
                                var bitness = regKey2.GetValue("Bitness") as string;
                                if (!string.IsNullOrEmpty(bitness))
                                {
                                    // Only "x64", in any letter case, counts as 64-bit; any other
                                    // non-empty Bitness value is taken as 32-bit.
                                    OfficeArchitecture = bitness.Equals("x64", StringComparison.OrdinalIgnoreCase) ? "64bit" : "32bit";
                                }
                            }

                            //If we still don't know, look at the binary
                            if (string.IsNullOrEmpty(OfficeArchitecture))
                            {
                                uint binaryType;
                                // GetBinaryType returns false when it cannot classify the file. In
                                // that case, and for any type other than 0 or 6,
                                // OfficeArchitecture stays null.
                                if (GetBinaryType(officePath, out binaryType))
                                {
                                    if (binaryType == (uint)BinaryType.SCS_32BIT_BINARY)
                                    {
                                        OfficeArchitecture = "32bit";
                                    }
                                    else if (binaryType == (uint)BinaryType.SCS_64BIT_BINARY)
                                    {
                                        OfficeArchitecture = "64bit";
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private static void SetOsName(OSVERSIONINFOEX osVersionInfo)
        {
            //bitness will appear in processorArchitecture property
            var majorVersion = osVersionInfo.dwMajorVersion;
            var minorVersion = osVersionInfo.dwMinorVersion;

            // The numbers are stored before any name is matched, so even an unrecognised version
            // pair keeps its real numbers.
            OperatingSystemMajorVersion = majorVersion;
            OperatingSystemMinorVersion = minorVersion;

            OperatingSystemBuildVersion = osVersionInfo.dwBuildNumber;

            var productType = osVersionInfo.wProductType;

            // Each branch pairs a client name with a server name and then returns. wProductType 1
            // picks the client name, and any other value picks the server name, so every 10.0
            // server is named WinServer2016. For example, 6.1 with product type 3 gives
            // "WinServer2008R2".
            if (majorVersion == 10 && minorVersion == 0)
            {
                if (productType == (int)ProductType.Workstation)
                {
                    OperatingSystemName = "Win10";
                }
                else
                {
                    OperatingSystemName = "WinServer2016";
                }

                return;
            }

            if (majorVersion == 6 && minorVersion == 3)
            {
                if (productType == (int)ProductType.Workstation)
                {
                    OperatingSystemName = "Win8.1";
                }
                else
                {
                    OperatingSystemName = "WinServer2012R2";
                }

                return;
            }

            if (majorVersion == 6 && minorVersion == 2)
            {
                if (productType == (int)ProductType.Workstation)
                {
                    OperatingSystemName = "Win8";
                }
                else
                {
                    OperatingSystemName = "WinServer2012";
                }

                return;
            }

            if (majorVersion == 6 && minorVersion == 1)
            {
                if (productType == (int)ProductType.Workstation)
                {
                    OperatingSystemName = "Win7";
                }
                else
                {
                    OperatingSystemName = "WinServer2008R2";
                }

                return;
            }

            if (majorVersion == 6 && minorVersion == 0)
            {
                if (productType == (int)ProductType.Workstation)
                {
                    OperatingSystemName = "WinVista";
                }
                else
                {
                    OperatingSystemName = "WinServer2008";
                }

                return;
            }

            if (majorVersion == 5 && minorVersion == 2)
            {
                // For 5.2 the product type is not checked; the name depends only on the R2 metric.
                if (GetSystemMetrics((int)SystemMetrics.ServerR2) != 0)
                {
                    OperatingSystemName = "WinServer2003R2";
                }
                else
                {
                    OperatingSystemName = "WinServer2003";
                }

                return;
            }

            // 5.1 and 5.0 get a single name each, whatever the product type. A version that
            // matches no branch leaves OperatingSystemName null.
            if (majorVersion == 5 && minorVersion == 1)
            {
                OperatingSystemName = "WinXP";
                return;
            }

            if (majorVersion == 5 && minorVersion == 0)
            {
                OperatingSystemName = "Win2000";
            }
        }

        private static void SetProcessorArchitecture()
        {
            var sysInfo = new SYSTEM_INFO();
            GetNativeSystemInfo(ref sysInfo);

            // Get a human-readable string that explains the architecture for Microsoft Windows.
            switch (sysInfo.wProcessorArchitecture)
            {
                // Both 64-bit families, AMD64 (9) and IA64 (6), give the same string, so callers
                // cannot tell them apart.
                case PROCESSOR_ARCHITECTURE_AMD64:
                    ProcessorArchitecture = "64bit";
                    break;
                case PROCESSOR_ARCHITECTURE_IA64:
                    ProcessorArchitecture = "64bit";
                    break;
                case PROCESSOR_ARCHITECTURE_INTEL:
                    ProcessorArchitecture = "32bit";
                    break;
                default:
                    ProcessorArchitecture = (Environment.Is64BitOperatingSystem ? "64bit" : "32bit");
                    break;
            }
        }

        /// <summary>
        /// These values come back through GetBinaryType's out parameter, and the uint base type
        /// lets them be compared with it directly. BuildOfficeVersionInfo acts only on the 32-bit
        /// (0) and 64-bit (6) values.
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
        /// CharSet.Unicode marshals the path as UTF-16 and binds to the wide-character entry point
        /// GetBinaryTypeW.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool GetBinaryType(string lpApplicationName, out uint lpBinaryType);
    }

}
