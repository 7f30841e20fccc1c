using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using MellaLor.Utilities.Registry;

namespace IxtaRia
{
    /// <summary>
    /// Responsible for adding/removing the DALNOBEX installation path to/from 
    /// the 'PATH' environment variable.
    /// </summary>
    public static class PathChanger
    {
        private const string PathVar = "Path";
        private const string RegKey = @"Software\Microsoft\Windows\CurrentVersion\App Paths\outlook.exe";
        private const string MachineEnvironmentKey = @"SYSTEM\CurrentControlSet\Control\Session Manager\Environment";

        /// <summary>
        /// The machine Path. Mono on Linux neither reads nor writes machine variables, so there it
        /// is read from and written to the key that holds them on Windows, in Mono's registry.
        /// </summary>
        private static string GetMachinePath()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return Environment.GetEnvironmentVariable(PathVar, EnvironmentVariableTarget.Machine);
            }

            using (var key = Registry.LocalMachine.OpenSubKey(MachineEnvironmentKey))
            {
                // Read unexpanded, as written back below (Mono's expansion cuts the text after
                // the first variable).
                return key?.GetValue(PathVar, null, RegistryValueOptions.DoNotExpandEnvironmentNames) as string;
            }
        }

        private static void SetMachinePath(string updatedPath)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                Environment.SetEnvironmentVariable(PathVar, updatedPath, EnvironmentVariableTarget.Machine);
                return;
            }

            using (var key = Registry.LocalMachine.CreateSubKey(MachineEnvironmentKey))
            {
                key.SetValue(PathVar, updatedPath, RegistryValueKind.ExpandString);
            }
        }

        /// <summary>
        /// Adds the DALNOBEX bin path to the 'PATH' environment variable, so that MSI target application 
        /// could use DALNOBEX wrapper
        /// </summary>
        /// <param name="installDir">Installation directory of the target application.</param>
        public static void AddToPath(string installDir)
        {
            var subDirPath = SubDirPath(installDir);
            // A missing machine Path is treated as empty, which yields a value starting with a
            // semicolon.
            var path = GetMachinePath() ?? "";

            // Substring test, so an entry that merely contains subDirPath (for example a deeper
            // folder) also counts as present and nothing is added; the test is case-sensitive.
            if (!path.Contains(subDirPath))
            {
                var updatedPath = path + ";" + subDirPath;
                SetMachinePath(updatedPath);
            }
        }

        /// <summary>
        /// Adds the DALNOBEX PracticeStudioSecurity path to the 'PATH' environment variable, so that MSI target application 
        /// could use PSS wrapper
        /// </summary>
        /// <param name="installDir">Installation directory of the target application.</param>
        public static void AddToPathDev(string installDir)
        {
            var subDirPath = SubDirPathDev(installDir);
            var path = GetMachinePath() ?? "";

            if (!path.Contains(subDirPath))
            {
                var updatedPath = path + ";" + subDirPath;
                SetMachinePath(updatedPath);
            }
        }

        /// <summary>
        /// Same bitness choice as SubDirPath but without the bin level, e.g. C:\App\x64.
        /// </summary>
        private static string SubDirPathDev(string installDir)
        {
            var subPath = (OutlookFeatureKeys.Is64BitOutlook() ? @"x64" : @"x86");
            var subDirPath = Path.Combine(installDir, subPath);
            return subDirPath;
        }

        private static string SubDirPath(string installDir)
        {
            // Bitness follows the installed Outlook, not this process, so the folder matches the
            // DLLs Outlook will load.
            var subPath = (OutlookFeatureKeys.Is64BitOutlook() ? @"bin\x64" : @"bin\x86");
            var subDirPath = Path.Combine(installDir, subPath);
            return subDirPath;
        }

        /// <summary>
        /// Removes the DALNOBEX bin path from the 'PATH' environment variable (see AddToPath).
        /// </summary>
        /// <param name="installDir">Installation directory of the target application.</param>
        public static void RemoveFromPath(string installDir)
        {
            var subDirPath = SubDirPath(installDir);
            // No change is written when the machine Path is unset.
            var path = GetMachinePath();

            if (path != null)
            {
                var dirs = path.Split(';');
                // Case-insensitive substring match, unlike the add check, so any entry containing
                // the folder, including subfolders, is dropped.
                var updatedDirs = dirs.Where(dir => !dir.ToLower().Contains(subDirPath.ToLower())).ToArray();
                // Empty entries are kept, so a leading semicolon from AddToPath stays after
                // removal.
                var updatedPath = String.Join(";", updatedDirs);
                SetMachinePath(updatedPath);
            }
        }

        /// <summary>
        /// Removes the DALNOBEX PracticeStudioSecurity path from the 'PATH' environment variable (see AddToPathDev).
        /// </summary>
        /// <param name="installDir">Installation directory of the target application.</param>
        public static void RemoveFromPathDev(string installDir)
        {
            var subDirPath = SubDirPathDev(installDir);
            var path = GetMachinePath();

            // No change is written when the machine Path is unset.
            if (path != null)
            {
                var dirs = path.Split(';');
                // Removes every entry containing the x86 or x64 folder under installDir, ignoring
                // case.
                var updatedDirs = dirs.Where(dir => !dir.ToLower().Contains(subDirPath.ToLower())).ToArray();
                var updatedPath = String.Join(";", updatedDirs);
                SetMachinePath(updatedPath);
            }
        }

        /// <summary>
        /// Copy App Paths key value PATH to the path to pamsp32.dll file if outlook version is >= 2013 otherwise do nothing.
        /// </summary>
        public static void CopyPaMspDllIfOutlook2013OrAbove()
        {
            // RegistryView.Default follows this process's bitness, so a 32-bit setup reads the
            // redirected App Paths view.
            using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
            {
                using (var outlookAppPathKey = root.OpenSubKey(RegKey, false))
                {
                    if (outlookAppPathKey != null)
                    {
                        // The key's default value holds the full path of outlook.exe.
                        var outlookExe = outlookAppPathKey.GetValue(String.Empty) as string;
                        if (!String.IsNullOrEmpty(outlookExe))
                        {
                            var fileVersion = FileVersionInfo.GetVersionInfo(outlookExe);
                            // Major file version 15 is Outlook 2013; older versions are skipped
                            // entirely.
                            if (fileVersion.FileMajorPart >= 15)
                            {
                                // The key's Path value names the folder Outlook is started in; the
                                // exe's folder is used when it is absent or empty.
                                var dir = outlookAppPathKey.GetValue(PathVar) as string;
                                if (String.IsNullOrEmpty(dir))
                                {
                                    dir = Path.GetDirectoryName(outlookExe);
                                }
                                
                                try
                                {
                                    var is64 = OutlookFeatureKeys.Is64BitOutlook();
                                    // Source is the x64 or x86 subfolder next to this assembly;
                                    // any existing copy is overwritten.
                                    File.Copy(
                                        Path.Combine(
                                            Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                                            is64 ? @"x64\pamsp32.dll" : @"x86\pamsp32.dll"),
                                        Path.Combine(dir, "pamsp32.dll"), true);
                                }
                                catch (Exception)
                                { }
                            }
                        }
                    }
                }
            }
            
        }
        
        /// <summary>
        /// Deletes pamsp32.dll file at the App Paths key value PATH key location if outlook version is >= 2013 otherwise do nothing.
        /// </summary>
        public static void RemovePaMspDllIfOutlook2013OrAbove()
        {
            using (var root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default))
            {
                using (var outlookAppPathKey = root.OpenSubKey(RegKey, false))
                {
                    if (outlookAppPathKey != null)
                    {
                        var outlookExe = outlookAppPathKey.GetValue(String.Empty) as string;
                        if (!String.IsNullOrEmpty(outlookExe))
                        {
                            var fileVersion = FileVersionInfo.GetVersionInfo(outlookExe);
                            if (fileVersion.FileMajorPart >= 15)
                            {
                                var dir = outlookAppPathKey.GetValue(PathVar) as string;
                                if (String.IsNullOrEmpty(dir))
                                {
                                    dir = Path.GetDirectoryName(outlookExe);
                                }
                                try
                                {
                                    // File.Delete does nothing when the file is absent; other
                                    // failures are ignored below.
                                    File.Delete(Path.Combine(dir, "pamsp32.dll"));
                                }
                                catch (Exception)
                                { }
                            }
                        }
                    }
                }
            }

        }
    }
}
