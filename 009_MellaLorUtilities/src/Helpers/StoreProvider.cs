/*
 * Persists per-product access tokens in a users.config file inside a chosen folder, using
 * System.Configuration as the storage format. GetToken reads the stored records through
 * RetrieveTokensFromFile and picks the one matching product name and environment; SetToken and
 * DeleteToken both go through UpdateConfig, which edits the file and saves it. Records nest as a
 * section named after the provider's runtime type, then one container per environment name, then
 * one record per product name, with each token encrypted through DataProtection and stored as
 * Base64. GetUserConfigurationFile is the shared opener and deletes a file it cannot parse.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.IO;
using MellaLor.Utilities.Configuration.Elements;
using MellaLor.Utilities.Configuration.Sections;
using MellaLor.Utilities.Cryptography;
using CyvaVio.DesktopCosi;

namespace MellaLor.Utilities.Helpers
{
    public class StoreProvider : ILocalStoreProvider
    {
        private const string FileName = "users.config";

        public readonly string FolderPath;
        public readonly string FilePath;

        public StoreProvider()
            : this(FolderLocations.AppDataFolder)
        {
        }

        /// <summary>
        /// FilePath is fixed at construction as folderPath joined with users.config, and
        /// GetUserConfigurationFile always maps this path.
        /// </summary>
        public StoreProvider(string folderPath)
        {
            FolderPath = folderPath;
            FilePath = Path.Combine(FolderPath, FileName);
        }

        public LocalToken GetToken(string productName, OnePassEnvironment onePassEnvironment, string productKey)
        {
            if (productName == null)
                throw new ArgumentNullException("productName");

            // A missing file means no token has been saved, so null is returned without opening
            // the configuration.
            if (!WindowsOSHelper.FileExists(FilePath))
                return null;

            var items = RetrieveTokensFromFile(FilePath);

            // Matching ignores productKey; SingleOrDefault returns null when nothing matches and
            // throws if two records match, and UpdateConfig keeps one record per product in each
            // environment container by overwriting instead of adding.
            return items.SingleOrDefault(localToken => localToken.ProductName == productName
                                                       && localToken.OnePassEnvironment == onePassEnvironment);
        }

        /// <summary>
        /// Creates the folder first so the configuration can be saved there; the token is then
        /// added or, if its product already exists in that environment, overwritten.
        /// </summary>
        public void SetToken(LocalToken token)
        {
            // Create the folder path if it doesn't already exist
            WindowsOSHelper.CreateDirectoryIfNotExists(FolderPath);

            UpdateConfig(token, true);
        }

        public void DeleteToken(string productName, OnePassEnvironment onePassEnvironment, string productKey)
        {
            if (productName == null)
                throw new ArgumentNullException("productName");

            // The lookup both checks that a record exists and supplies the product name and
            // environment UpdateConfig needs; when nothing is stored, no write happens.
            var localToken = GetToken(productName, onePassEnvironment, productKey);

            if (localToken != null)
                UpdateConfig(localToken, false);
        }

        /// <summary>
        /// Retrieve the tokens from the path.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        internal IList<LocalToken> RetrieveTokensFromFile(string filePath)
        {
            var localTokens = new List<LocalToken>();

            if (!WindowsOSHelper.FileExists(filePath))
                return localTokens;

            try
            {
                var userConfigurationSection = GetUserConfigurationFile();

                // Every section of type EnvironmentConfigSection is read, whatever its name; other
                // sections are skipped.
                foreach (var section in userConfigurationSection.Sections)
                {
                    var configSection = section as EnvironmentConfigSection;
                    if (configSection == null)
                        continue;

                    foreach (
                        var containerElement in
                            configSection.Items.Cast<EnvironmentContainerConfigElement>())
                    {
                        foreach (EnvironmentRecordConfigElement element in containerElement.Items)
                        {
                            try
                            {

                                // Any environment name other than Development reads as Production;
                                // for example, a container named Staging gives Production tokens.
                                localTokens.Add(new LocalToken
                                {
                                    OnePassEnvironment = containerElement.Environment ==
                                        OnePassEnvironment.Development.ToString()
                                            ? OnePassEnvironment.Development
                                            : OnePassEnvironment.Production,
                                    ProductName = element.Product,
                                    RegistrationKey = element.Key,
                                    AccessToken = DataProtection.Decrypt(Convert.FromBase64String(element.Token), ""),
                                    ProductKey = element.ProductKey
                                });
                            }
                            catch (Exception ex)
                            {
                                // A record that fails to decode or decrypt is logged and skipped,
                                // so the remaining records are still returned.
                                Context.Current.Logger.ErrorFormat("Error reading file {0} : {1}", filePath, ex.Message);
                            }
                        }
                    }
                }
            }
            catch (ConfigurationErrorsException ex)
            {
                // A parse failure deletes the file so the next open starts empty; tokens gathered
                // before the failure are still returned.
                Context.Current.Logger.Warn(ex.Message);
                // current configuration is corrupted, we need to clean up and try to create it once again

                WindowsOSHelper.TryDeleteFileIfExists(filePath);
            }

            return localTokens;
        }

        public System.Configuration.Configuration GetUserConfigurationFile()
        {
            System.Configuration.Configuration userConfigurationFile = null;
            WindowsOSHelper.CreateDirectoryIfNotExists(FolderPath);
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = FilePath };
            try
            {
                // Mapping the file as an exe configuration with user level None opens it on its
                // own path; a missing file opens as an empty configuration.
                userConfigurationFile = ConfigurationManager.OpenMappedExeConfiguration(fileMap,
                                                                                        ConfigurationUserLevel.None);
            }
            catch (ConfigurationErrorsException ex)
            {
                // current configuration is corrupted, we need to clean up and try to create it once again
                WindowsOSHelper.TryDeleteFileIfExists(FilePath);
                Context.Current.Logger.Error(string.Format("Failed to open user configuration file {0}.", FilePath), ex);
                // The retry is not guarded, so if the file could not be deleted or still fails to
                // parse, the exception reaches the caller.
                userConfigurationFile = ConfigurationManager.OpenMappedExeConfiguration(fileMap,
                                                                                        ConfigurationUserLevel.None);
            }
            return userConfigurationFile;
        }

        /// <summary>
        /// Update the user configuration section using the values supplied 
        /// </summary>
        /// <param name="token"></param>
        /// <param name="addRequired">add or remove the key/token ?</param>
        private void UpdateConfig(LocalToken token, bool addRequired)
        {
            // Get the current Windows User
            var windowsIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
            // With no Windows identity, or on an NT platform with no user SID, nothing is written
            // and the call returns quietly.
            if (windowsIdentity == null || (Environment.OSVersion.Platform == PlatformID.Win32NT && windowsIdentity.User == null))
                return;

            var userConfigurationSection = GetUserConfigurationFile();

            var environmentOption = token.OnePassEnvironment.ToString();

            // The section name comes from the runtime type, so a subclass writes under its own
            // class name.
            var sectionName = GetType().Name;
            var configurationSection = userConfigurationSection.Sections[sectionName] as EnvironmentConfigSection;
            if (configurationSection == null)
            {
                configurationSection = new EnvironmentConfigSection();
                userConfigurationSection.Sections.Add(sectionName, configurationSection);
            }

            // Containers are keyed by the environment's enum name, for example Production, and one
            // is created if absent, even when removing.
            var configElement = configurationSection.Items[environmentOption];

            // create the environment element 
            if (configElement == null)
            {
                configElement = new EnvironmentContainerConfigElement { Environment = environmentOption };
                configurationSection.Items.Add(configElement);
            }

            var element = configElement.Items[token.ProductName];
            if (element != null)
            {
                // Update the critical stuff
                if (addRequired)
                {
                    // For an existing product, the key, encrypted token and product key are
                    // replaced in place, leaving a single record.
                    element.Key = token.RegistrationKey;
                    element.Token = Convert.ToBase64String(DataProtection.Encrypt(token.AccessToken, ""));
                    element.ProductKey = token.ProductKey;
                }
                else
                {
                    // On removal, the section itself is dropped only when it has no environment
                    // containers left.
                    configElement.Items.Remove(element.Product);

                    if (configurationSection.Items.Count == 0)
                    {
                        userConfigurationSection.SectionGroups.Remove(sectionName);
                        userConfigurationSection.Sections.Remove(sectionName);
                    }
                }
            }
            else if (addRequired)
            {
                // Add if it doesn't exist
                var userElement = new EnvironmentRecordConfigElement
                {
                    Product = token.ProductName,
                    Key = token.RegistrationKey,
                    Token = Convert.ToBase64String(DataProtection.Encrypt(token.AccessToken, "")),
                    ProductKey = token.ProductKey
                };

                configElement.Items.Add(userElement);
            }

            // ForceSave makes the section get written even if the configuration sees no change,
            // and Modified mode saves the edited properties to FilePath.
            configurationSection.SectionInformation.ForceSave = true;
            userConfigurationSection.Save(ConfigurationSaveMode.Modified);
        }
    }
}
