using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using MellaLor.Utilities;

namespace MellaLor.JabberAgentService.ADC
{
    /// <summary>
    /// The settings of the error-logging appender (does it post errors to the service's logging
    /// collection, to which URL, with which session cookies), kept as appSettings of the user's
    /// users.config in the application data folder.
    /// </summary>
    public class ErrorApiConfig
    {
        private const string EnabledKey = "ErrorApi.Enabled";
        private const string UrlKey = "ErrorApi.Url";
        private const string CookiesKey = "ErrorApi.Cookies";

        /// <param name="load">true reads the stored settings; false starts from nothing.</param>
        public ErrorApiConfig(bool load)
        {
            if (!load)
            {
                return;
            }

            var settings = Open().AppSettings.Settings;
            IsEnabled = settings[EnabledKey] != null && settings[EnabledKey].Value == "true";
            Url = settings[UrlKey] == null ? null : settings[UrlKey].Value;
        }

        public bool IsEnabled { get; set; }

        public CookieCollection Cookies { get; set; }

        public string Url { get; set; }

        public static string FilePath
        {
            get { return Path.Combine(FolderLocations.AppDataFolder, "users.config"); }
        }

        public void Save()
        {
            var config = Open();
            var settings = config.AppSettings.Settings;
            Set(settings, EnabledKey, IsEnabled ? "true" : "false");
            Set(settings, UrlKey, Url ?? "");
            Set(settings, CookiesKey, Cookies == null ? "" : string.Join("; ", Cookies.Cast<Cookie>().Select(c => c.Name + "=" + c.Value)));
            config.Save(ConfigurationSaveMode.Modified);
        }

        /// <summary>
        /// Removes the appender settings (the session they were written for has ended).
        /// </summary>
        public void Cleanup()
        {
            if (!File.Exists(FilePath))
            {
                return;
            }

            var config = Open();
            foreach (var key in new[] { EnabledKey, UrlKey, CookiesKey })
            {
                config.AppSettings.Settings.Remove(key);
            }
            config.Save(ConfigurationSaveMode.Modified);
        }

        private static void Set(KeyValueConfigurationCollection settings, string key, string value)
        {
            settings.Remove(key);
            settings.Add(key, value);
        }

        private static Configuration Open()
        {
            var map = new ExeConfigurationFileMap { ExeConfigFilename = FilePath };
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }
    }
}
