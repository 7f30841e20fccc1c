using System;
using Microsoft.Win32;

namespace CyvaVio.DesktopCosi.Helpers
{
    /// <summary>
    /// The OnePass hosts, from HKLM\Software\Minerex West\PA\OnePass\QA (or \PROD for every other
    /// environment): ServicesURL (the service calls), SignonURL (the login page), UIURL (the
    /// registration page). A value that is missing or empty leaves the given default host.
    /// </summary>
    internal static class OnePassHosts
    {
        private const string KeyPath = @"Software\Minerex West\PA\OnePass\";

        public static Uri Get(string valueName, OnePassEnvironment onePassEnvironment, string defaultUrl)
        {
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var key = hklm.OpenSubKey(KeyPath + (onePassEnvironment == OnePassEnvironment.QA ? "QA" : "PROD")))
            {
                var value = key != null ? key.GetValue(valueName) as string : null;
                return new Uri(string.IsNullOrEmpty(value) ? defaultUrl : value);
            }
        }
    }
}
