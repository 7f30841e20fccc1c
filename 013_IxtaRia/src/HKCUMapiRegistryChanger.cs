using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using MellaLor.Utilities.NamespaceExtensions;
using MellaLor.Utilities.Registry;

namespace IxtaRia
{
    /// <summary>
    /// Writes, removes and re-keys the provider's message service in every Outlook (MAPI) profile
    /// of the current user. Each product family has its own service section, named after the
    /// product's GUID and holding the values of the [MELLALOR] section of mapisvc.inf; it lists one
    /// store provider section holding the values of [MELLALOR_P]. The profiles key is exported to a
    /// backup file before every change.
    /// </summary>
    public static class HKCUMapiRegistryChanger
    {
        // Profile values are named by their MAPI property tag, type first: PT_STRING8 (001e),
        // PT_LONG (0003), PT_BINARY (0102). Every value is stored as binary, as MAPI stores them.
        private const string PR_STORE_PROVIDERS = "01023d00";
        private const string PR_DISPLAY_NAME = "001e3001";
        private const string PR_PROVIDER_DISPLAY = "001e3006";
        private const string PR_RESOURCE_FLAGS = "00033009";
        private const string PR_PROVIDER_DLL_NAME = "001e300a";
        private const string PR_PROVIDER_UID = "0102300c";
        private const string PR_SERVICE_NAME = "001e3d09";
        private const string PR_SERVICE_DLL_NAME = "001e3d0a";
        private const string PR_SERVICE_ENTRY_NAME = "001e3d0b";
        private const string PR_SERVICE_UID = "01023d0c";
        private const string PR_RESOURCE_TYPE = "00033e03";

        private const int SERVICE_NO_PRIMARY_IDENTITY = 0x00000020;
        private const int STATUS_DEFAULT_STORE = 0x00000001;
        private const int MAPI_STORE_PROVIDER = 33;

        // The same names MapiSvcInfFileChanger writes into mapisvc.inf.
        private const string ServiceName = "MELLALOR";
        private const string ProviderDllName = "PAMSP.DLL";
        private const string ServiceEntryName = "ServiceEntry";
        private const string ProviderDisplay = "MellaLor MAPI Store Provider";

        // Store names as the Outlook add-in shows the root folders.
        private const string FirmCentralDisplayName = "Firm Central";
        private const string ConcourseDisplayName = "Concourse";

        /// <summary>
        /// Firm Central is the Workbench product, Concourse the Orion one; each service section is
        /// named after the root folder GUID of the product.
        /// </summary>
        private static readonly Guid FirmCentralServiceUid = new Guid(Constants.WorkbenchRootFolderGuid);
        private static readonly Guid ConcourseServiceUid = new Guid(Constants.OrionRootFolderGuid);

        /// <summary>
        /// Tag of the backup file, e.g. jsmith_Profile_03-07-24.reg.
        /// </summary>
        private const string BackupNameTag = "Profile";

        public static void AddMapiRegistryEntriesForFirmCentral()
        {
            AddMapiRegistryEntries(FirmCentralServiceUid, FirmCentralDisplayName);
        }

        public static void RemoveMapiRegistryEntriesForFirmCentral()
        {
            RemoveMapiRegistryEntries(FirmCentralServiceUid, FirmCentralDisplayName);
        }

        public static void ChangeMapiRegistryEntriesForFirmCentral()
        {
            ChangeMapiRegistryEntries(FirmCentralServiceUid, FirmCentralDisplayName);
        }

        public static void AddMapiRegistryEntriesForConcourse()
        {
            AddMapiRegistryEntries(ConcourseServiceUid, ConcourseDisplayName);
        }

        public static void RemoveMapiRegistryEntriesForConcourse()
        {
            RemoveMapiRegistryEntries(ConcourseServiceUid, ConcourseDisplayName);
        }

        public static void ChangeMapiRegistryEntriesForConcourse()
        {
            ChangeMapiRegistryEntries(ConcourseServiceUid, ConcourseDisplayName);
        }

        /// <summary>
        /// Writes the service section and its store provider section into every profile. A profile
        /// that already has the service keeps its provider UID, so a repeated add rewrites the same
        /// values.
        /// </summary>
        private static void AddMapiRegistryEntries(Guid serviceUid, string displayName)
        {
            using (var profiles = OpenProfilesKey())
            {
                foreach (var profileName in profiles.GetSubKeyNames())
                {
                    using (var profile = profiles.OpenSubKey(profileName, true))
                    {
                        var providerUid = GetStoreProviders(profile, serviceUid).FirstOrDefault();
                        if (providerUid == Guid.Empty)
                        {
                            providerUid = Guid.NewGuid();
                        }

                        using (var service = profile.CreateSubKey(SectionName(serviceUid)))
                        {
                            SetString(service, PR_SERVICE_NAME, ServiceName);
                            SetString(service, PR_DISPLAY_NAME, displayName);
                            SetString(service, PR_SERVICE_DLL_NAME, ProviderDllName);
                            SetString(service, PR_SERVICE_ENTRY_NAME, ServiceEntryName);
                            SetLong(service, PR_RESOURCE_FLAGS, SERVICE_NO_PRIMARY_IDENTITY);
                            service.SetValue(PR_SERVICE_UID, serviceUid.ToByteArray(), RegistryValueKind.Binary);
                            service.SetValue(PR_STORE_PROVIDERS, providerUid.ToByteArray(), RegistryValueKind.Binary);
                        }

                        using (var provider = profile.CreateSubKey(SectionName(providerUid)))
                        {
                            SetLong(provider, PR_RESOURCE_TYPE, MAPI_STORE_PROVIDER);
                            SetString(provider, PR_PROVIDER_DLL_NAME, ProviderDllName);
                            SetLong(provider, PR_RESOURCE_FLAGS, STATUS_DEFAULT_STORE);
                            SetString(provider, PR_DISPLAY_NAME, displayName);
                            SetString(provider, PR_PROVIDER_DISPLAY, ProviderDisplay);
                            SetString(provider, PR_SERVICE_NAME, ServiceName);
                            provider.SetValue(PR_SERVICE_UID, serviceUid.ToByteArray(), RegistryValueKind.Binary);
                            provider.SetValue(PR_PROVIDER_UID, providerUid.ToByteArray(), RegistryValueKind.Binary);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the service section and the provider sections it lists from every profile.
        /// Throws when no profile has the service, so the caller can report entries already gone.
        /// </summary>
        private static void RemoveMapiRegistryEntries(Guid serviceUid, string displayName)
        {
            var removed = 0;

            using (var profiles = OpenProfilesKey())
            {
                foreach (var profileName in profiles.GetSubKeyNames())
                {
                    using (var profile = profiles.OpenSubKey(profileName, true))
                    {
                        if (!HasSection(profile, serviceUid))
                        {
                            continue;
                        }

                        foreach (var providerUid in GetStoreProviders(profile, serviceUid))
                        {
                            profile.DeleteSubKeyTree(SectionName(providerUid), false);
                        }

                        profile.DeleteSubKeyTree(SectionName(serviceUid));
                        removed++;
                    }
                }
            }

            if (removed == 0)
            {
                throw new InvalidOperationException(string.Format("No MAPI profile has the {0} service.", displayName));
            }
        }

        /// <summary>
        /// In each profile, moves the first section of the provider's service that is not named
        /// after the product's GUID (for example one that Outlook added from mapisvc.inf under a UID
        /// of its own) to the product's section, and points its provider sections at it. A profile
        /// that already has the product's section is left as it is.
        /// </summary>
        private static void ChangeMapiRegistryEntries(Guid serviceUid, string displayName)
        {
            using (var profiles = OpenProfilesKey())
            {
                foreach (var profileName in profiles.GetSubKeyNames())
                {
                    using (var profile = profiles.OpenSubKey(profileName, true))
                    {
                        if (HasSection(profile, serviceUid))
                        {
                            continue;
                        }

                        var oldSectionName = profile.GetSubKeyNames().FirstOrDefault(name => IsProviderService(profile, name));
                        if (oldSectionName == null)
                        {
                            continue;
                        }

                        profile.RenameSubKey(oldSectionName, SectionName(serviceUid));

                        using (var service = profile.OpenSubKey(SectionName(serviceUid), true))
                        {
                            SetString(service, PR_DISPLAY_NAME, displayName);
                            service.SetValue(PR_SERVICE_UID, serviceUid.ToByteArray(), RegistryValueKind.Binary);
                        }

                        foreach (var providerUid in GetStoreProviders(profile, serviceUid))
                        {
                            using (var provider = profile.OpenSubKey(SectionName(providerUid), true))
                            {
                                if (provider != null)
                                {
                                    SetString(provider, PR_DISPLAY_NAME, displayName);
                                    provider.SetValue(PR_SERVICE_UID, serviceUid.ToByteArray(), RegistryValueKind.Binary);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Backs the profiles key up, then opens it for writing. Throws when the current user has
        /// no Outlook profiles key.
        /// </summary>
        private static RegistryKey OpenProfilesKey()
        {
            var profilesKeyPath = OutlookFeatureKeys.GetProfilesKeyPath();

            RegistryKeyExporter.ExportKeyToFile(BackupNameTag, profilesKeyPath, Registry.CurrentUser.Name);

            var profiles = Registry.CurrentUser.OpenSubKey(profilesKeyPath, true);
            if (profiles == null)
            {
                throw new InvalidOperationException(string.Format(@"No MAPI profiles under {0}\{1}.", Registry.CurrentUser.Name, profilesKeyPath));
            }

            return profiles;
        }

        /// <summary>
        /// Profile sections are named by the 16 bytes of their UID in lower-case hex.
        /// </summary>
        private static string SectionName(Guid uid)
        {
            return string.Concat(uid.ToByteArray().Select(b => b.ToString("x2")));
        }

        private static bool HasSection(RegistryKey profile, Guid uid)
        {
            using (var section = profile.OpenSubKey(SectionName(uid)))
            {
                return section != null;
            }
        }

        /// <summary>
        /// A section is one of the provider's services when its service name is MELLALOR and it
        /// lists store providers.
        /// </summary>
        private static bool IsProviderService(RegistryKey profile, string sectionName)
        {
            using (var section = profile.OpenSubKey(sectionName))
            {
                return section != null
                       && section.GetValue(PR_STORE_PROVIDERS) is byte[]
                       && section.GetValue(PR_SERVICE_NAME) is byte[] name
                       && Encoding.ASCII.GetString(name).TrimEnd('\0') == ServiceName;
            }
        }

        /// <summary>
        /// UIDs listed in the service section's store provider list; empty when the section or the
        /// list is absent.
        /// </summary>
        private static List<Guid> GetStoreProviders(RegistryKey profile, Guid serviceUid)
        {
            var uids = new List<Guid>();

            using (var service = profile.OpenSubKey(SectionName(serviceUid)))
            {
                if (service != null && service.GetValue(PR_STORE_PROVIDERS) is byte[] list)
                {
                    for (var i = 0; i + 16 <= list.Length; i += 16)
                    {
                        uids.Add(new Guid(list.Skip(i).Take(16).ToArray()));
                    }
                }
            }

            return uids;
        }

        /// <summary>
        /// PT_STRING8 values are stored as ANSI text ending in a NUL.
        /// </summary>
        private static void SetString(RegistryKey key, string name, string value)
        {
            key.SetValue(name, Encoding.ASCII.GetBytes(value + "\0"), RegistryValueKind.Binary);
        }

        /// <summary>
        /// PT_LONG values are stored as four little-endian bytes.
        /// </summary>
        private static void SetLong(RegistryKey key, string name, int value)
        {
            key.SetValue(name, BitConverter.GetBytes(value), RegistryValueKind.Binary);
        }
    }
}
