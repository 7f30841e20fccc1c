/*
 * Finds installed versions of an accounting product in the 32-bit view of the local machine
 * registry, and reads or writes per-user string settings under a fixed vendor key.
 * GetInstalledProducts walks numeric version subkeys, then each product subkey under them. It
 * keeps entries whose Path value names an existing file and returns them sorted by version. The
 * get and set helpers pass the current-user hive, the key path and the value name to PaProducts.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Microsoft.Win32;

namespace MellaLor.Utilities.Registry
{
    /// <summary>
    /// Holds one installed product as found by GetInstalledProducts; Name is null when the Product
    /// value is absent or not a string.
    /// </summary>
    public class QuickBooksProductInfo
    {
        public QuickBooksProductInfo(float version, string path, string name)
        {
            Version = version;
            Path = path;
            Name = name;
        }

        public float Version
        {
            get;
            private set;
        }

        public string Path
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }
    }

    public static class QuickBooksRegistry
    {
        private const string QBRegPath = @"Software\Minerex West\PA\QuickBooks";

        public static IEnumerable<QuickBooksProductInfo> GetInstalledProducts()
        {
            const string regPath = @"Software\Intuit\QuickBooks";
            var ret = new List<QuickBooksProductInfo>();

            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey qb = baseKey.OpenSubKey(regPath, false))
            {
                // No product key gives an empty list, never null.
                if (qb == null)
                    return ret;

                foreach (var versionKeyName in qb.GetSubKeyNames())
                {
                    float version;
                    // The invariant culture makes "23.0" parse the same under any locale; the
                    // negated comparison also skips "NaN", which parses but fails >= 22.
                    if (!float.TryParse(versionKeyName, NumberStyles.Float, CultureInfo.InvariantCulture, out version) || !(version >= 22))
                        continue;

                    using (RegistryKey versionKey = qb.OpenSubKey(versionKeyName))
                    {
                        foreach (var subKeyName in versionKey.GetSubKeyNames())
                        {
                            using (var subKey = versionKey.OpenSubKey(subKeyName))
                            {
                                var path = subKey.GetValue("Path") as string;
                                // Non-string values come back as null from the as cast and are
                                // skipped like missing or stale paths.
                                if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
                                {
                                    continue;
                                }

                                var productInfo = new QuickBooksProductInfo(version, path, subKey.GetValue("Product") as string);
                                ret.Add(productInfo);
                            }
                        }
                    }
                }
            }
            // Sorted ascending by version; List.Sort is unstable, so entries sharing a version
            // have no set order.
            ret.Sort((info1, info2) => info1.Version.CompareTo(info2.Version));
            return ret;
        }

        public static string GetQBInfoFromRegistry(string sKey)
        {
            string sValue;
            // Callers cannot tell a missing value from a stored empty string.
            return PaProducts.TryGetValueFromRegistry(RegistryHive.CurrentUser, QBRegPath, sKey, out sValue) ? sValue : string.Empty;
        }

        public static void SetQBInfoInRegistry(string sKey, string sValue)
        {
            // The Try result is discarded, so callers get no signal of whether the value was
            // written.
            PaProducts.TryCreateStringValueInRegistry(RegistryHive.CurrentUser, QBRegPath, sKey, sValue);
        }
    }
}
