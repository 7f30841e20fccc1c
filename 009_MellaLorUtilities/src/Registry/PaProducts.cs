using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MellaLor.Utilities.Services;
using Microsoft.Win32;

namespace MellaLor.Utilities.Registry
{
    /// <summary>
    /// The products installed on this machine, read from the 32-bit view of
    /// HKLM\Software\Minerex West\PA\InstalledProducts\&lt;product id&gt; (values DisplayName,
    /// LocalDisplayName, ProductFamily, ShortName, SupportPhoneNumber, ViewProduct, Locale,
    /// CacheRefreshTime, IsRootFolderVisible; sub key ProductURLs\&lt;environment&gt; with ADCURL and
    /// ADCVERSION). The target environment is the TargetEnvironment value under ...\PA, the user's
    /// (HKCU) before the machine's (HKLM).
    /// </summary>
    public static class PaProducts
    {
        private const string PaPath = @"Software\Minerex West\PA";
        private const string InstalledProductsPath = PaPath + @"\InstalledProducts";
        private const string SupportedProductsPath = PaPath + @"\SupportedProducts";
        private const string DefaultTargetEnvironment = "PROD";
        private const string DefaultLocale = "en-US";

        /// <summary>
        /// Mono's registry shares one handle among the keys of a path that are open at once; closing one
        /// drops it for all ("marked for deletion" on a write, nothing read), so keys are used one thread at a time.
        /// </summary>
        internal static readonly object RegistryLock = new object();

        /// <summary>Every product listed in the registry, keyed by product family (first one wins).</summary>
        public static Dictionary<PaProductFamily, Product> GetProducts()
        {
            var products = new Dictionary<PaProductFamily, Product>();
            lock (RegistryLock)
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var installed = baseKey.OpenSubKey(InstalledProductsPath, false))
                {
                    if (installed == null)
                        return products;

                    foreach (var id in installed.GetSubKeyNames())
                    {
                        using (var productKey = installed.OpenSubKey(id, false))
                        {
                            if (productKey == null)
                                continue;
                            // The Mono registry hands key names back in lower case; product IDs are upper case (CentralSignon sends them so).
                            var product = ReadProduct(id.ToUpperInvariant(), productKey);
                            if (!products.ContainsKey(product.ProductFamily))
                                products.Add(product.ProductFamily, product);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Error("Error reading the installed products from the registry.", ex);
            }
            return products;
        }

        /// <summary>
        /// The products that can be used in the current target environment, that is those with
        /// ProductURLs for it.
        /// </summary>
        public static Dictionary<PaProductFamily, Product> GetInstalledProducts()
        {
            var environment = GetTargetEnvironmentName();
            return GetProducts().Where(pair => HasEnvironment(pair.Value.ID, environment))
                                .ToDictionary(pair => pair.Key, pair => pair.Value);
        }

        /// <summary>The family of the installed product (of the first one); UNKNOWN when there is none.</summary>
        public static PaProductFamily GetProductCode()
        {
            var products = GetProducts();
            return products.Count == 0 ? PaProductFamily.UNKNOWN : products.First().Key;
        }

        public static bool TryGetValueFromRegistry(RegistryHive hive, string path, string name, out string value)
        {
            value = null;
            lock (RegistryLock)
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
                using (var key = baseKey.OpenSubKey(path, false))
                {
                    var data = key == null ? null : key.GetValue(name);
                    if (data == null)
                        return false;
                    value = Convert.ToString(data, CultureInfo.InvariantCulture);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Error(string.Format("Error reading {0}\\{1} from the registry.", path, name), ex);
                return false;
            }
        }

        public static bool TryCreateStringValueInRegistry(RegistryHive hive, string path, string name, string value)
        {
            lock (RegistryLock)
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
                using (var key = baseKey.CreateSubKey(path))
                {
                    if (key == null)
                        return false;
                    key.SetValue(name, value ?? string.Empty, RegistryValueKind.String);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Context.Current.Logger.Error(string.Format("Error writing {0}\\{1} to the registry.", path, name), ex);
                return false;
            }
        }

        /// <summary>The environment the products connect to ("PROD" when none is set).</summary>
        public static string GetTargetEnvironmentName()
        {
            string environment;
            if (TryGetValueFromRegistry(RegistryHive.CurrentUser, PaPath, "TargetEnvironment", out environment) && !string.IsNullOrWhiteSpace(environment))
                return environment;
            if (TryGetValueFromRegistry(RegistryHive.LocalMachine, PaPath, "TargetEnvironment", out environment) && !string.IsNullOrWhiteSpace(environment))
                return environment;
            return DefaultTargetEnvironment;
        }

        /// <summary>The URLs of the first installed product in the current environment.</summary>
        public static TargetEnvironment GetTargetEnvironment()
        {
            var product = GetInstalledProducts().Values.FirstOrDefault() ?? GetProducts().Values.FirstOrDefault();
            return new TargetEnvironment(product != null ? product.ID : string.Empty);
        }

        /// <summary>
        /// Copies the web service version of the current environment of every installed product
        /// into the user's registry (...\PA\InstalledProducts\&lt;id&gt;, value ADCVERSION) when it
        /// differs, after the target environment changed.
        /// </summary>
        public static void SyncLatestVersion()
        {
            foreach (var product in GetInstalledProducts().Values)
            {
                var latest = new TargetEnvironment(product.ID).AdcVersion;
                if (string.IsNullOrEmpty(latest))
                    continue;

                var userPath = InstalledProductsPath + "\\" + product.ID;
                string current;
                if (!TryGetValueFromRegistry(RegistryHive.CurrentUser, userPath, "ADCVERSION", out current) || current != latest)
                {
                    TryCreateStringValueInRegistry(RegistryHive.CurrentUser, userPath, "ADCVERSION", latest);
                    Context.Current.Logger.InfoFormat("Product {0} now uses web service version {1}.", product.ID, latest);
                }
            }
        }

        /// <summary>
        /// Records that the web service offers this product to the user
        /// (HKCU ...\PA\SupportedProducts\&lt;id&gt;, values ProductFamily and DisplayName, as the Send To entry reads them).
        /// </summary>
        public static void SaveSupportedProduct(Product product)
        {
            if (product == null || string.IsNullOrEmpty(product.ID))
                return;
            TryCreateStringValueInRegistry(RegistryHive.CurrentUser, SupportedProductsPath + "\\" + product.ID, "ProductFamily", product.ProductFamily.ToString());
            TryCreateStringValueInRegistry(RegistryHive.CurrentUser, SupportedProductsPath + "\\" + product.ID, "DisplayName", product.DisplayName);
        }

        /// <summary>
        /// The locale sent to the web service: the Locale of the installed product, else the UI
        /// culture of the user ("en-US" when that is the invariant culture). languageOnly gives
        /// the two-letter language.
        /// </summary>
        public static string GetLocale(bool languageOnly)
        {
            var product = GetInstalledProducts().Values.FirstOrDefault(p => !string.IsNullOrWhiteSpace(p.Locale));
            string locale = product != null ? product.Locale : CultureInfo.CurrentUICulture.Name;
            if (string.IsNullOrWhiteSpace(locale))
                locale = DefaultLocale;

            if (!languageOnly)
                return locale;
            int dash = locale.IndexOf('-');
            return dash > 0 ? locale.Substring(0, dash) : locale;
        }

        private static Product ReadProduct(string id, RegistryKey key)
        {
            Func<string, string> text = name => key.GetValue(name) as string;

            PaProductFamily family;
            if (!Enum.TryParse(text("ProductFamily") ?? string.Empty, true, out family))
                family = PaProductFamily.Unknown;

            var displayName = text("DisplayName") ?? id;
            var rootVisible = Convert.ToString(key.GetValue("IsRootFolderVisible", "0"), CultureInfo.InvariantCulture);

            return new Product
            {
                ID = id,
                DisplayName = displayName,
                LocalDisplayName = text("LocalDisplayName") ?? displayName,
                ProductFamily = family,
                ShortName = text("ShortName") ?? id,
                SupportPhoneNumber = text("SupportPhoneNumber") ?? string.Empty,
                ViewProduct = text("ViewProduct") ?? id,
                Locale = text("Locale"),
                CacheRefreshTime = text("CacheRefreshTime"),
                IsRootFolderVisible = rootVisible == "1" || rootVisible.Equals("true", StringComparison.OrdinalIgnoreCase),
                ContactsInstalled = OutlookFeatureKeys.IsContactInstalled(id),
                EmailInstalled = OutlookFeatureKeys.IsEmailInstalled(id),
                CalendarInstalled = OutlookFeatureKeys.IsCalendarInstalled(id)
            };
        }

        private static bool HasEnvironment(string productId, string environment)
        {
            lock (RegistryLock)
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                using (var urls = baseKey.OpenSubKey(InstalledProductsPath + "\\" + productId + "\\ProductURLs\\" + environment, false))
                {
                    return urls != null;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
