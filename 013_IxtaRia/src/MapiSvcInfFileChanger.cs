/*
 * Adds and removes a MAPI message-service entry in the mapisvc.inf files it finds or creates. The
 * public Add and Remove methods first collect the target files through GetOrCreateMapvSvcInfPath
 * into the shared s_mapiSvcInfPath list. They then run the section helpers over each file in that
 * list. Adding registers the service under [Services] and writes a service section and a provider
 * section; removing deletes them in the opposite order. Reads and writes go through the Kernel32
 * profile-string calls on Windows and through IniFile on other platforms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace IxtaRia
{
    public static class MapiSvcInfFileChanger
    {
        /// <summary>
        /// Reads one key from an INI file and yields lpDefault when the section or key is absent;
        /// only GetIniFileString calls it.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "GetPrivateProfileStringW", ExactSpelling = true)]
        private static extern int GetPrivateProfileString(
          string lpAppName,
          string lpKeyName,
          string lpDefault,
          string lpReturnString,
          int nSize,
          string lpFilename);

        /// <summary>
        /// A null lpString deletes the key, and a null lpKeyName deletes the whole section; the
        /// Remove helpers rely on both behaviours.
        /// </summary>
        [DllImport("Kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall, EntryPoint = "WritePrivateProfileStringW", ExactSpelling = true)]
        private static extern int WritePrivateProfileStringNative(
          string lpAppName,
          string lpKeyName,
          string lpString,
          string lpFilename);

        /// <summary>
        /// Kernel32 on Windows; elsewhere (Mono on Linux) the managed IniFile makes the same change
        /// to the file.
        /// </summary>
        private static int WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFilename)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return IniFile.Write(lpAppName, lpKeyName, lpString, lpFilename);
            }

            return WritePrivateProfileStringNative(lpAppName, lpKeyName, lpString, lpFilename);
        }

        [DllImport("Shell32.dll", CharSet = CharSet.Unicode, EntryPoint = "SHGetSpecialFolderPath")]
        private static extern bool SHGetSpecialFolderPath(
            IntPtr hwndOwner,
            [Out] StringBuilder lpszPath,
            int nFolder,
            bool fCreate);

        [DllImport("Kernel32.dll", ExactSpelling = true, SetLastError = true, EntryPoint = "Wow64DisableWow64FsRedirection")]
        private static extern bool Wow64DisableWow64FsRedirection(
            ref IntPtr ptr);

        /// <summary>
        /// On 64-bit Windows this turns off WOW64 file-system redirection for the calling thread,
        /// so a 32-bit process reaches the real System32 rather than SysWOW64. On any other system
        /// it returns true without a native call. Redirection stays off after it returns, and every
        /// caller ignores the result.
        /// </summary>
        private static bool DisableWow64FsRedirection()
        {
            IntPtr lpWow64RedirectValue = IntPtr.Zero;
            // Outside Windows there is no WOW64 redirection either.
            if (!Environment.Is64BitOperatingSystem || Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return true;
            }

            return Wow64DisableWow64FsRedirection(ref lpWow64RedirectValue);
        }
    

        /// <summary>
        /// Sentinel passed as the read default: getting it back means the key was not found, or
        /// that the key holds exactly this text.
        /// </summary>
        private static String defaultValue = "???";

        /// <summary>
        /// Target files shared by the section helpers. It starts empty and is refilled by
        /// AddMapiServiceSections and RemoveMapiServiceSections before any helper runs, so a helper
        /// run before that touches no file.
        /// </summary>
        private static List<String> s_mapiSvcInfPath = new List<string>();

        /// <summary>
        /// Builds the file list from five candidate folders: the two Windows system folders, the
        /// MSMAPI\1033 folders under both program-files roots, and a folder under local application
        /// data. Each existing folder contributes its mapisvc.inf, and a missing file is created
        /// there, during removal as well.
        /// </summary>
        private static List<String> GetOrCreateMapvSvcInfPath()
        {
            DisableWow64FsRedirection();

            var mapiSvcInfLocations = new List<String>();
            var mapiSvcInfPath = new List<String>();

            var path32 = Environment.GetEnvironmentVariable("WINDIR") + "\\SysWOW64";
            var path64 = Environment.GetEnvironmentVariable("WINDIR") + "\\System32";
            var pfPath32 = Environment.GetEnvironmentVariable("ProgramFiles");
            var pfPath64 = Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            var path = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "Microsoft\\Outlook");

            // Rebuilds the first program-files root from the drive root, so the native folder is
            // used even when the process sees the x86 one. For example, a ProgramFiles value of
            // C:\Program Files (x86) gives root C:\ and then C:\Program Files.
            if (Environment.Is64BitOperatingSystem)
            {
                var disk = new FileInfo(pfPath32).Directory.Root;
                pfPath32 = Path.Combine(disk.ToString(), "Program Files");
            }

            if (!string.IsNullOrEmpty(pfPath32))
            {
                pfPath32 = Path.Combine(pfPath32, @"Common Files\System\MSMAPI\1033");
            }

            // On a 32-bit system ProgramFiles(x86) is unset, so this stays null;
            // Directory.Exists(null) is false and the entry is skipped in the loop.
            if (!string.IsNullOrEmpty(pfPath64))
            {
                pfPath64 = Path.Combine(pfPath64, @"Common Files\System\MSMAPI\1033");
            }

            mapiSvcInfLocations.AddRange(new List<String>() { path32, path64, pfPath32, pfPath64, path });

            foreach (var mapiSvcInfLocation in mapiSvcInfLocations)
            {
                if (Directory.Exists(mapiSvcInfLocation))
                {
                    if (File.Exists(Path.Combine(mapiSvcInfLocation, @"mapisvc.inf")))
                    {
                        mapiSvcInfPath.Add(Path.Combine(mapiSvcInfLocation, @"mapisvc.inf"));
                    }
                    else
                    {
                        // The new file is created empty and then given a [MAPI] section that holds
                        // an empty ServiceOrder key.
                        mapiSvcInfPath.Add(Path.Combine(mapiSvcInfLocation, @"mapisvc.inf"));
                        using (StreamWriter sw = File.CreateText(Path.Combine(mapiSvcInfLocation, @"mapisvc.inf")))
                        {
                        }

                        WritePrivateProfileString("MAPI", "ServiceOrder", "", mapiSvcInfPath.Last());
                    }
                }
            }

            // Distinct drops a repeated path when two candidate folders resolve to the same place,
            // so no file is edited twice.
            return mapiSvcInfPath.Distinct().ToList();
        }


        /// <summary>
        /// Fills s_mapiSvcInfPath first, because every helper below iterates it. It then adds the
        /// Services entry, the service section and the provider section that the service section
        /// names.
        /// </summary>
        public static void AddMapiServiceSections()
        {
            DisableWow64FsRedirection();

            s_mapiSvcInfPath = GetOrCreateMapvSvcInfPath();

            AddServiceKey();
            AddMellaLorKey();
            AddMellaLor_P_Key();
        }

        /// <summary>
        /// Undoes AddMapiServiceSections in reverse order: first the provider section, then the
        /// service section that points to it, then the Services entry.
        /// </summary>
        public static void RemoveMapiServiceSections()
        {
            DisableWow64FsRedirection();

            s_mapiSvcInfPath = GetOrCreateMapvSvcInfPath();

            RemoveMellaLor_P_Key();
            RemoveMellaLorKey();
            RemoveServiceKey();
        }
        

        /// <summary>
        /// Writes the Services entry only where the key is absent, so an existing value, whatever
        /// it says, is kept unchanged.
        /// </summary>
        private static void AddServiceKey()
        {
            DisableWow64FsRedirection();

            var category = "Services";
            var key = "MELLALOR";
            var value = "MellaLor MAPI Store Provider";

            foreach (var mapiSvcInfPath in s_mapiSvcInfPath)
            {
                var oldPaValue = GetIniFileString(mapiSvcInfPath, category, key, defaultValue);

                if (oldPaValue == defaultValue)
                {
                    WritePrivateProfileString(category, key, value, mapiSvcInfPath);
                }
            }
        }


        /// <summary>
        /// A null value deletes only this key from [Services], so other services listed there stay.
        /// </summary>
        private static void RemoveServiceKey()
        {
            DisableWow64FsRedirection();

            var category = "Services";
            var key = "MELLALOR";

            foreach (var mapiSvcInfPath in s_mapiSvcInfPath)
            {
                WritePrivateProfileString(category, key, null, mapiSvcInfPath);
            }
        }


        /// <summary>
        /// Overwrites the seven keys of the service section in every file on each run, so repeating
        /// the add leaves one copy of each key.
        /// </summary>
        private static void AddMellaLorKey()
        {
            DisableWow64FsRedirection();

            var category = "MELLALOR";

            foreach (var mapiSvcInfPath in s_mapiSvcInfPath)
            {
                WritePrivateProfileString(category, "PR_DISPLAY_NAME"
                    , "MellaLor MAPI Store Provider", mapiSvcInfPath);

                WritePrivateProfileString(category, "PR_SERVICE_DLL_NAME"
                    , "PAMSP.DLL", mapiSvcInfPath);

                WritePrivateProfileString(category, "PR_SERVICE_ENTRY_NAME"
                    , "ServiceEntry", mapiSvcInfPath);

                WritePrivateProfileString(category, "PR_RESOURCE_FLAGS"
                    , "SERVICE_NO_PRIMARY_IDENTITY", mapiSvcInfPath);

                // The value names the provider section written by AddMellaLor_P_Key.
                WritePrivateProfileString(category, "Providers"
                    , "MELLALOR_P", mapiSvcInfPath);

                WritePrivateProfileString(category, "PR_SERVICE_SUPPORT_FILES"
                    , "PAMSP.DLL", mapiSvcInfPath);

                WritePrivateProfileString(category, "PR_SERVICE_DELETE_FILES"
                    , "PAMSP.DLL", mapiSvcInfPath);

            }
        }


        /// <summary>
        /// A null key removes the whole section together with all its keys.
        /// </summary>
        private static void RemoveMellaLorKey()
        {
            DisableWow64FsRedirection();

            var category = "MELLALOR";

            foreach (var mapiSvcInfPath in s_mapiSvcInfPath)
            {
                WritePrivateProfileString(category, null, null, mapiSvcInfPath);
            }
        }


        /// <summary>
        /// Writes the five-key provider section that the Providers key refers to; like
        /// AddMellaLorKey, it overwrites these keys on every run.
        /// </summary>
        private static void AddMellaLor_P_Key()
        {
            DisableWow64FsRedirection();

            var category = "MELLALOR_P";

            foreach (var mapiSvcInfPath in s_mapiSvcInfPath)
            {
                WritePrivateProfileString(category, "PR_RESOURCE_TYPE"
                    , "MAPI_STORE_PROVIDER", mapiSvcInfPath);

                WritePrivateProfileString(category, "PR_PROVIDER_DLL_NAME"
                    , "PAMSP.DLL", mapiSvcInfPath);

                WritePrivateProfileString(category, "PR_RESOURCE_FLAGS"
                    , "STATUS_DEFAULT_STORE", mapiSvcInfPath);

                WritePrivateProfileString(category, "PR_DISPLAY_NAME"
                    , "MellaLor MAPI Store Provider", mapiSvcInfPath);

                WritePrivateProfileString(category, "PR_PROVIDER_DISPLAY"
                    , "MellaLor MAPI Store Provider", mapiSvcInfPath);
            }
        }

        private static void RemoveMellaLor_P_Key()
        {
            DisableWow64FsRedirection();

            var category = "MELLALOR_P";

            foreach (var mapiSvcInfPath in s_mapiSvcInfPath)
            {
                WritePrivateProfileString(category, null, null, mapiSvcInfPath);
            }
        }


        /// <summary>
        /// Reads one value, through IniFile.Read on non-Windows platforms or through the native
        /// call with a 1024-character buffer on Windows.
        /// </summary>
        private static string GetIniFileString(
            string iniFile, 
            string category, 
            string key, 
            string defaultValue)
        {
            DisableWow64FsRedirection();

            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return IniFile.Read(iniFile, category, key, defaultValue);
            }

            var returnString = new string(' ', 1024);
            GetPrivateProfileString(category, key, defaultValue, returnString, 1024, iniFile);
            // The native call ends its text with a null character inside the space-filled buffer,
            // so the part before the first null is the value.
            return returnString.Split('\0')[0];
        }
    }
}
