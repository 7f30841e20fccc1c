using Microsoft.Win32;
using MellaLor.Utilities.Helpers;
using System;
using System.Security.Principal;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

namespace MellaLor.Utilities.Registry
{
    public class OutlookFeatureKeys
    {
        private const string ProfilesKeyForHigherThan2010 = @"Software\Microsoft\Office\{0}\Outlook\Profiles";
        private const string RoamingStreamsCacheKeyForHigherThan2010 = @"Software\Microsoft\Office\{0}\Outlook\Perf\RoamingStreamsCache";
        private const string ProfilesKeyFor2007_2010 = @"Software\Microsoft\Windows NT\CurrentVersion\Windows Messaging Subsystem\Profiles";

        [DllImport("winsta.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern byte WinStationQueryInformation(
            IntPtr hServer,
            int sessionId,
            int information,
            ref WinStationInformation buffer,
            int bufferLength,
            ref int returnedLength);

        /// <summary>
        /// Opens the interactive user's hive under HKEY_USERS with full control; on any failure or
        /// a missing subkey it falls back to HKEY_CURRENT_USER of the process in the same registry
        /// view.
        /// </summary>
        public static RegistryKey GetCurrentUserKey()
        {
            try
            {
                using (var hive = RegistryKey.OpenBaseKey(RegistryHive.Users, GetRegistryViewDesktopProductInstallation()))
                {
                    // OpenSubKey returns null rather than throwing when the SID has no loaded
                    // hive, which is why the null check and the final fallback are both needed.
                    RegistryKey userKey =
                        hive.OpenSubKey(GetSID(), RegistryKeyPermissionCheck.ReadWriteSubTree,
                            System.Security.AccessControl.RegistryRights.FullControl);

                    if (userKey != null)
                        return userKey;
                }
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Error("Error occurred trying to open SubKey with full control registry rights.", ex);
                // A failed SID lookup or a denied full-control open both end here, so callers
                // always get a key back and never an exception.
                return RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, GetRegistryViewDesktopProductInstallation());
            }

            return RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, GetRegistryViewDesktopProductInstallation());
        }

        /// <summary>
        /// Returns the SID string of the session's interactive user, falling back to the process
        /// identity when the session query fails.
        /// </summary>
        private static string GetSID()
        {
            NTAccount ntAccount;
            try
            {
                //this will get the user name and domain of the actual interactive user, not the profile of the service running the session...
                //therefore, in the case of running a remote session by a service, you would get SYSTEM otherwise
                WinStationInformation info = GetWinStationInformation();
                // Translate to a SecurityIdentifier can still throw outside this try if the domain
                // or name from the session cannot be resolved.
                ntAccount = new NTAccount(info.Domain, info.UserName);

            }
            catch (Exception)
            {
                // Under a service this can resolve to the service account rather than the person
                // logged on, so the hive opened may differ.
                ntAccount = new NTAccount(Environment.UserDomainName, Environment.UserName);
            }

            return ntAccount.Translate(typeof(SecurityIdentifier)).ToString();
        }

        /// <summary>
        /// Throws a bare Exception when the query returns zero, so GetSID falls back to the
        /// environment user.
        /// </summary>
        private static WinStationInformation GetWinStationInformation()
        {
            int ReturnLength = 0;
            var info = new WinStationInformation();
            // The buffer length passed must match the marshalled struct size, or the call fails
            // and the fallback path is taken.
            var bResult = WinStationQueryInformation(IntPtr.Zero, Process.GetCurrentProcess().SessionId,
                // 8 is for WinStationInformation
                8, ref info, Marshal.SizeOf(typeof(WinStationInformation)), ref ReturnLength);

            // A zero byte from the native call means failure.
            if (bResult != 0)
                return info;
            else
                throw new Exception();
        }

        /// <summary>
        /// Presence of the App Paths key under HKEY_LOCAL_MACHINE is the only test; the bitness of
        /// the registry view is not chosen here.
        /// </summary>
        public static bool IsOutlookInstalled()
        {
            const string sKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\Outlook.exe";

            using (var rootKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(sKey))
            {
                return rootKey != null;
            }
        }

        public static bool IsCalendarInstalled(string sProduct)
        {
            return FeatureInstalled(sProduct, "Calendar");
        }

        public static bool IsContactInstalled(string sProduct)
        {
            return FeatureInstalled(sProduct, "Contacts");
        }

        public static bool IsEmailInstalled(string sProduct)
        {
            return FeatureInstalled(sProduct, "Email");
        }

        private static bool Is64BitOperatingSystem
        {
            get
            {
                return Environment.Is64BitOperatingSystem;
            }
        }

        /// <summary>
        /// Necessary to read and write to the 32 bit registry in Desktop on 64 bit operating systems.
        /// </summary>
        /// <returns></returns>
        private static RegistryView GetRegistryViewDesktopProductInstallation()
        {
            // On a 32-bit OS there is only one view, so Default is used; Registry32 would still
            // work but is not needed.
            if (!Is64BitOperatingSystem)
                return RegistryView.Default;

            return RegistryView.Registry32;
        }

        /// <summary>
        /// The caller owns and must dispose the returned key; it is null when the product key is
        /// absent in the view searched.
        /// </summary>
        private static RegistryKey OutlookKey(string sProduct)
        {
            string sKeyValue = string.Format(@"Software\Minerex West\PA\InstalledProducts\{0}\Outlook", sProduct);
            try
            {
                using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, GetRegistryViewDesktopProductInstallation()))
                {
                    // Opening a child key from a key disposed at the end of this using is fine
                    // because the child key has its own handle.
                    return hklm.OpenSubKey(sKeyValue);
                }
            }
            catch
            {
                //assume Per user install
                using (RegistryKey hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, GetRegistryViewDesktopProductInstallation()))
                {
                    return hkcu.OpenSubKey(sKeyValue);
                }
            }
        }

        /// <summary>
        /// Defaults to true: a feature counts as installed unless the product key exists, is
        /// enabled, and the feature value is explicitly 0.
        /// </summary>
        private static bool FeatureInstalled(string sProduct, string sFeature)
        {
            try
            {
                using (RegistryKey outlookKey = OutlookKey(sProduct))
                {
                    // The casts assume DWORD values; a value stored as another type throws, is
                    // swallowed below, and the feature reads as installed.
                    if (outlookKey != null &&
                        (int)outlookKey.GetValue("Enabled", 1) == 1 &&
                        (int)outlookKey.GetValue(sFeature, 0) == 0)
                        return false;
                }
            }
            catch (Exception)
            {
            }

            return true;
        }

        /// <summary>
        /// The PA_Desktop_Outlook2007 Addin would get disabled after a crash of Outlook if too many other Addins were in the 'Not Responding' or other not clean Exit state.  
        /// This method allows us to add it to  a 'Do Not Disable' list. See http://msdn.microsoft.com/en-us/library/cc178697.aspx for another option if we wish to go back 
        /// to this in the future.
        /// </summary>
        public static void AddAddinToAlwaysEnableList()
        {
            try
            {
                // Only Outlook 15 and later are handled; older versions return without touching
                // the registry.
                if (VersionInfo.OutlookMajorVersion < 15)
                    return;

                string outlookVersion = string.Format("{0}.{1}", VersionInfo.OutlookMajorVersion, VersionInfo.OutlookMinorVersion);

                Context.Current.Logger.InfoFormat("In AddAddinToAlwaysEnableList. Outlook Version: {0}.", outlookVersion);

                // Always the 32-bit view, unlike GetRegistryViewDesktopProductInstallation,
                // because HKCU Office keys are shared between views.
                using (var hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                {
                    using (RegistryKey key = hkcu.OpenSubKey(string.Format(@"Software\Microsoft\Office\{0}\Outlook\Resiliency", outlookVersion), true))
                    {
                        // The Resiliency key is not created when absent; nothing is written then.
                        if (key != null)
                        {
                            RegistryKey subKey = key.CreateSubKey("DoNotDisableAddinList");
                            //SetValue does not Dispose the RegistryKey
                            if (subKey != null)
                            {
                                subKey.SetValue("MellaLor.Outlook2007", 1, RegistryValueKind.DWord);
                                subKey.Dispose();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Error("Error occurred trying to set Outlook Addin to always enable.", ex);
            }
        }

        /// <summary>
        /// This should remove PA_Desktop from DisabledItems (and consequently, from All Applications as the Active Addin), used only if DoNotDisableAddinList 
        /// is not read by Outlook(This issue occurred in Win8 beta). This should be a transient resolution while Outlook is waiting on a fix as it does appear to 
        /// remove itself from DisabledItems after a few Outlook restarts.
        /// </summary>
        public static void RemoveAddinFromDisabledItems()
        {
            try
            {
                string outlookVersion = string.Format("{0}.{1}", VersionInfo.OutlookMajorVersion, VersionInfo.OutlookMinorVersion);

                using (var hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry32))
                {
                    using (RegistryKey key = hkcu.OpenSubKey(string.Format(@"Software\Microsoft\Office\{0}\Outlook\Resiliency\DisabledItems", outlookVersion), true))
                    {
                        if (key != null)
                        {
                            // Stops at the first binary value whose Unicode text contains the
                            // add-in name; any further matching entries stay in place.
                            foreach (string valueName in key.GetValueNames())
                            {
                                if (key.GetValueKind(valueName) != RegistryValueKind.Binary)
                                    continue;

                                var arr = key.GetValue(valueName) as byte[];
                                // A null byte array from the 'as' cast would throw here, which the
                                // outer catch logs.
                                string val = Encoding.Unicode.GetString(arr);

                                if (val.IndexOf("MellaLor.Outlook2007", StringComparison.InvariantCultureIgnoreCase) >= 0)
                                {
                                    Context.Current.Logger.Info("Removing Outlook Addin from Disabled Items.");
                                    key.DeleteValue(valueName, false);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Error("Error occurred trying to remove Outlook Addin from Disabled Items.", ex);
            }
        }

        /// <summary>
        /// VersionInfo.OutlookArchiteccture gets the value from 
        /// [HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\OUTLOOK.EXE\InURLMapKey]
        /// which indicates whether Outlook is 32-bit or 64-bit.
        /// </summary>
        /// <returns></returns>
        public static bool Is64BitOutlook()
        {
            if (!IsGreaterThanOutlook2007())
                return false;

            Context.Current.Logger.InfoFormat("VersionInfo.OutlookArchiteccture value is: {0}", VersionInfo.OutlookArchitecture);
            return VersionInfo.OutlookArchitecture == @"64bit";
        }

        /// <summary>
        /// The version number for Outlook 2007 is 12.XXXX, so since we only want version numbers greater than 2007, we test for a major version greater than 12
        /// </summary>
        /// <returns></returns>
        public static bool IsGreaterThanOutlook2007()
        {
            try
            {
                return VersionInfo.OutlookMajorVersion > 12;
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Error("Caught exception in IsGreateThanOutlook2007.", ex);
            }
            return false;
        }

        private static string s_profilesKey = string.Empty;

        public static string GetProfilesKeyPath()
        {
            // Cached on first call; a later change of Outlook version in the same process is not
            // picked up.
            if (string.IsNullOrWhiteSpace(s_profilesKey))
            {
                string outlookVersion = string.Format("{0}.{1}", VersionInfo.OutlookMajorVersion, VersionInfo.OutlookMinorVersion);
                // Below 15 the profiles live under the shared Windows Messaging Subsystem key,
                // e.g. major 14 gives that path, major 16 minor 0 gives
                // Office\16.0\Outlook\Profiles.
                s_profilesKey = VersionInfo.OutlookMajorVersion < 15 ? ProfilesKeyFor2007_2010 : string.Format(ProfilesKeyForHigherThan2010, outlookVersion);
            }
            return s_profilesKey;
        }

        private static string s_roamingStreamsCacheKey = string.Empty;
        public static string GetRoamingStreamsCacheKeyPath()
        {
            if (string.IsNullOrWhiteSpace(s_roamingStreamsCacheKey))
            {
                string outlookVersion = string.Format("{0}.{1}", VersionInfo.OutlookMajorVersion, VersionInfo.OutlookMinorVersion);
                // Always uses the per-version Office path, whatever the major version.
                s_roamingStreamsCacheKey = string.Format(RoamingStreamsCacheKeyForHigherThan2010, outlookVersion);
            }
            return s_roamingStreamsCacheKey;
        }

    }

}
