/*
 * Collects operating system, processor, CLR and Office version details once, in the static
 * constructor, into static properties that only this class sets. Every numeric property starts at
 * InvalidVersionNumberValue, so any value that cannot be found stays -1, while string properties
 * stay null. On Unix only the processor architecture is set, taken from .NET. Elsewhere
 * GetVersionEx and GetNativeSystemInfo supply the OS name, version numbers and architecture.
 * Office data comes from Word's registry App Paths entry and the file version of winword.exe, with
 * bitness decided by a chain of path, registry and binary-type checks. Those checks read
 * ProcessorArchitecture, so the Windows step must run before the Office step.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace CyvaVio.Desktop.Agent
{
    public static class VersionInfo
    {
        /// <summary>
        /// Mirrors the Win32 OSVERSIONINFOEX layout for marshalling, so field order and sizes must
        /// not change. With CharSet.Auto on Windows, szCSDVersion is a 128-character inline string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        struct OSVERSIONINFOEX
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
        /// Compared by equality with wProductType, so both DomainController and Server take the
        /// server branches in SetOsName.
        /// </summary>
        [Flags]
        private enum ProductType : byte
        {
            Workstation = 0x01,
            DomainController = 0x02,
            Server = 0x03,
        }

        [Flags]
        public enum ProductSuite : int
        {
            None = 0x00000000,
            BackOffice = 0x00000004,
            Blade = 0x00000400,
            ComputeServer = 0x00004000,
            Datacenter = 0x00000080,
            Enterprise = 0x00000002,
            EmbeddedNT = 0x00000040,
            Personal = 0x00000200,
            SingleUserTS = 0x00000100,
            SmallBusiness = 0x00000001,
            SmallBusinessRestricted = 0x00000020,
            StorageServer = 0x00002000,
            Terminal = 0x00000010,
            WindowsHomeServer = 0x00008000
        }

        /// <summary>
        /// Index 89 asks GetSystemMetrics whether the system is Server 2003 R2, and a nonzero
        /// result means yes.
        /// </summary>
        private enum SystemMetrics : int
        {
            SM_SERVERR2 = 89,
            ServerR2 = SM_SERVERR2,
        }

        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        private static extern Boolean GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);

        [DllImport("User32.dll", ExactSpelling = true)]
        private static extern int GetSystemMetrics(int nIndex);

        /// <summary>
        /// Struct fields are laid out sequentially by default, matching the native SYSTEM_INFO
        /// expected by GetNativeSystemInfo.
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
        };

        [DllImport("Kernel32.dll", ExactSpelling = true)]
        private extern static void GetNativeSystemInfo(ref SYSTEM_INFO lpSystemInfo);

        /// <summary>
        /// Compared with SYSTEM_INFO.wProcessorArchitecture in SetProcessorArchitecture.
        /// </summary>
        private const ushort PROCESSOR_ARCHITECTURE_INTEL = 0;
        private const ushort PROCESSOR_ARCHITECTURE_IA64 = 6;
        private const ushort PROCESSOR_ARCHITECTURE_AMD64 = 9;
        private const ushort PROCESSOR_ARCHITECTURE_UNKNOWN = 0xFFFF;

        /// <summary>
        /// Returns false when the file is not an executable, and the out value is read only when it
        /// returns true.
        /// </summary>
        [DllImport("Kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private extern static bool GetBinaryType(string lpApplicationName, out uint lpBinaryType);

        /// <summary>
        /// Compared with GetBinaryType's out value, and only the 32-bit and 64-bit kinds change
        /// OfficeArchitecture.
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
        /// Sentinel for "unknown", kept by any version number that detection never sets.
        /// </summary>
        public const int InvalidVersionNumberValue = -1;

        public static string OperatingSystemName { get; private set; }

        public static int OperatingSystemMajorVersion { get; private set; }

        public static int OperatingSystemMinorVersion { get; private set; }

        public static int OperatingSystemBuildVersion { get; private set; }

        public static string ProcessorArchitecture { get; private set; }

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

        static VersionInfo()
        {
            // Runs first so that values the later steps cannot find keep the -1 sentinel.
            InitializeVersionNumbersToInvalidValues();
            // Mono on Linux has no Kernel32/User32 to call: take what .NET itself reports there.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
                BuildWindowsVersionInfoUsingDotNet();
            else
                BuildWindowsVersionInfoUsingWin32();
            // Runs after the OS step because BuildOfficeVersionInfo reads ProcessorArchitecture.
            BuildDotNetVersionInfo();
            BuildOfficeVersionInfo();
        }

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
        /// Sets only the architecture, so on Unix the OS name stays null and the OS version numbers
        /// stay -1.
        /// </summary>
        private static void BuildWindowsVersionInfoUsingDotNet()
        {
            PlatformID platformType = Environment.OSVersion.Platform;
            ProcessorArchitecture = Environment.Is64BitOperatingSystem ? "64bit" : "32bit";
        }

        /// <summary>
        /// Copies the four parts of Environment.Version. For example, 4.0.30319.42000 gives Major
        /// 4, Minor 0, Build 30319 and Revision 42000.
        /// </summary>
        private static void BuildDotNetVersionInfo()
        {
            var versionInfo = Environment.Version;
            ClrBuildVersion = versionInfo.Build;
            ClrMajorVersion = versionInfo.Major;
            ClrMinorVersion = versionInfo.Minor;
            ClrRevisionVersion = versionInfo.Revision;
        }

        private static void BuildWindowsVersionInfoUsingWin32()
        {
            var osVersionInfo = new OSVERSIONINFOEX();

            // The size field must be filled before the call so the API knows which struct form it
            // is writing. The return value is ignored, so if the call fails the fields stay zero,
            // which gives version numbers of 0 and no OS name.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(osVersionInfo);
            GetVersionEx(ref osVersionInfo);

            SetOsName(osVersionInfo);
            SetProcessorArchitecture();
        }

        private static void BuildOfficeVersionInfo()
        {
            // If Word has no App Paths entry, the key is null and every Office property keeps its
            // default.
            using (RegistryKey word = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\App Paths\\winword.exe"))
            {
                if (word != null)
                {
                    // "Path" holds a folder, so winword.exe is appended. Without it, the key's
                    // default value is taken as the path.
                    string path = word.GetValue("Path") as string;

                    if (!String.IsNullOrEmpty(path))
                    {
                        path = Path.Combine(path, "winword.exe");
                    }
                    else
                    {
                        path = word.GetValue(String.Empty) as string;
                    }

                    // File.Exists returns false for a null or missing path, so detection stops
                    // there.
                    if (File.Exists(path))
                    {
                        FileVersionInfo officeVersion = FileVersionInfo.GetVersionInfo(path);

                        // The product name comes from the file major version. There is no case for
                        // 13, so a version-13 file would be named "Office13", and 16 likewise
                        // becomes "Office16".
                        switch (officeVersion.FileMajorPart)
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
                                OfficeProduct = String.Format("Office{0}", officeVersion.FileMajorPart);
                                break;
                        }

                        // These come from the product version, which can differ from the file
                        // version used for the name above.
                        OfficeMajorVersion = officeVersion.ProductMajorPart;
                        OfficeMinorVersion = officeVersion.ProductMinorPart;
                        OfficeBuildVersion = officeVersion.ProductBuildPart;
                        OfficeRevisionVersion = officeVersion.ProductPrivatePart;

                        // The order matters. Majors below 14 and 32-bit systems are always 32bit.
                        // The x86 folder must be tested before ProgramFiles, because "C:\Program
                        // Files (x86)\..." also starts with "C:\Program Files" and would otherwise
                        // be reported as 64bit.
                        if (OfficeMajorVersion < 14)
                        {
                            OfficeArchitecture = "32bit";
                        }
                        else if (ProcessorArchitecture == "32bit")
                        {
                            OfficeArchitecture = "32bit";
                        }
                        else if (path.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), StringComparison.CurrentCultureIgnoreCase))
                        {
                            OfficeArchitecture = "32bit";
                        }
                        else if (path.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), StringComparison.CurrentCultureIgnoreCase))
                        {
                            OfficeArchitecture = "64bit";
                        }

                        // Reached when the path lies outside both Program Files folders. Version
                        // 16.0, for example, reads "SOFTWARE\Microsoft\Office\16.0\Outlook". A
                        // Bitness of "x64" means 64bit, and any other non-empty value means 32bit.
                        if (String.IsNullOrEmpty(OfficeArchitecture))
                        {
                            // The 64-bit registry view keeps a 32-bit process from being
                            // redirected to the WOW6432Node copy of the key.
                            using (RegistryKey localPolicyView = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
                            {
                                using (RegistryKey outlook = localPolicyView.OpenSubKey(String.Format("SOFTWARE\\Microsoft\\Office\\{0}.{1}\\Outlook", OfficeMajorVersion, OfficeMinorVersion)))
                                {
                                    string bitness;
                                    if (outlook != null && !String.IsNullOrEmpty(bitness = outlook.GetValue("Bitness") as string))
                                    {
                                        OfficeArchitecture = bitness.Equals("x64", StringComparison.OrdinalIgnoreCase) ? "64bit" : "32bit";
                                    }
                                    else
                                    {
                                        // Last resort: the binary type of winword.exe itself. Any
                                        // result other than 32-bit or 64-bit leaves
                                        // OfficeArchitecture null.
                                        uint potentialArchitecture;
                                        if (GetBinaryType(path, out potentialArchitecture))
                                        {
                                            if (potentialArchitecture == (uint) BinaryType.SCS_32BIT_BINARY)
                                            {
                                                OfficeArchitecture = "32bit";
                                            }
                                            else if (potentialArchitecture == (uint) BinaryType.SCS_64BIT_BINARY)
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
            }
        }

        /// <summary>
        /// Stores the version numbers in every case but names only known major/minor pairs, so any
        /// other pair leaves OperatingSystemName null. For example, 10.0 with product type 1 gives
        /// "Win10", and 10.0 with product type 2 or 3 gives "WinServer2016".
        /// </summary>
        private static void SetOsName(OSVERSIONINFOEX osVersionInfo)
        {
            int majorVersion = osVersionInfo.dwMajorVersion;
            int minorVersion = osVersionInfo.dwMinorVersion;

            OperatingSystemMajorVersion = majorVersion;
            OperatingSystemMinorVersion = minorVersion;
            OperatingSystemBuildVersion = osVersionInfo.dwBuildNumber;

            byte productType = osVersionInfo.wProductType;

            if (majorVersion == 10 && minorVersion == 0)
            {
                if (productType == (byte) ProductType.Workstation)
                {
                    OperatingSystemName = "Win10";
                }
                else
                {
                    OperatingSystemName = "WinServer2016";
                }
            }
            else if (majorVersion == 6 && minorVersion == 3)
            {
                if (productType == (byte) ProductType.Workstation)
                {
                    OperatingSystemName = "Win8.1";
                }
                else
                {
                    OperatingSystemName = "WinServer2012R2";
                }
            }
            else if (majorVersion == 6 && minorVersion == 2)
            {
                if (productType == (byte) ProductType.Workstation)
                {
                    OperatingSystemName = "Win8";
                }
                else
                {
                    OperatingSystemName = "WinServer2012";
                }
            }
            else if (majorVersion == 6 && minorVersion == 1)
            {
                if (productType == (byte) ProductType.Workstation)
                {
                    OperatingSystemName = "Win7";
                }
                else
                {
                    OperatingSystemName = "WinServer2008R2";
                }
            }
            else if (majorVersion == 6 && minorVersion == 0)
            {
                if (productType == (byte) ProductType.Workstation)
                {
                    OperatingSystemName = "WinVista";
                }
                else
                {
                    OperatingSystemName = "WinServer2008";
                }
            }
            else if (majorVersion == 5 && minorVersion == 2)
            {
                // Version 5.2 is split by the R2 system metric rather than by product type.
                if (GetSystemMetrics((int) SystemMetrics.SM_SERVERR2) != 0)
                {
                    OperatingSystemName = "WinServer2003R2";
                }
                else
                {
                    OperatingSystemName = "WinServer2003";
                }
            }
            else if (majorVersion == 5 && minorVersion == 1)
            {
                OperatingSystemName = "WinXP";
            }
            else if (majorVersion == 5 && minorVersion == 0)
            {
                OperatingSystemName = "Win2000";
            }
        }

        /// <summary>
        /// IA64 and AMD64 both map to 64bit and Intel to 32bit. Any other architecture throws
        /// NotSupportedException. Because this runs in the static constructor, that exception makes
        /// every later use of VersionInfo throw TypeInitializationException.
        /// </summary>
        private static void SetProcessorArchitecture()
        {
            var sysinfo = new SYSTEM_INFO();

            GetNativeSystemInfo(ref sysinfo);

            switch (sysinfo.wProcessorArchitecture)
            {
                case PROCESSOR_ARCHITECTURE_IA64:
                    ProcessorArchitecture = "64bit";
                    break;
                case PROCESSOR_ARCHITECTURE_AMD64:
                    ProcessorArchitecture = "64bit";
                    break;
                case PROCESSOR_ARCHITECTURE_INTEL:
                    ProcessorArchitecture = "32bit";
                    break;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
