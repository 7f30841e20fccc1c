using Microsoft.Win32;

namespace MellaLor.Utilities
{
    /// <summary>
    /// Reads per-product settings from the 32-bit view of HKLM, so the same keys are found whether
    /// the process runs as 32-bit or 64-bit.
    /// </summary>
    public class TargetEnvironment
    {
        private readonly string _productName;
        // Mono's registry loses keys one thread closes while another opens them: connections starting together read one at a time.
        private static readonly object RegistryLock = MellaLor.Utilities.Registry.PaProducts.RegistryLock;

        public TargetEnvironment(string productName)
        {
            _productName = productName;
        }

        private string GetProductUrlValue(string productName, string environment, string value)
        {
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (RegistryKey pa = baseKey.OpenSubKey(@"Software\Minerex West\PA\InstalledProducts", false))
            {
                if (pa != null)
                {
                    using (RegistryKey productURLs = pa.OpenSubKey(productName + @"\ProductURLs", false))
                    {
                        if (productURLs != null)
                        {
                            using (RegistryKey url = productURLs.OpenSubKey(environment, false))
                            {
                                if (url != null)
                                {
                                    // If the environment key exists but lacks this value, GetValue
                                    // returns null and the log-and-null path below is taken, as for
                                    // a missing key.
                                    object found = url.GetValue(value);
                                    if (found != null)
                                    {
                                        return found.ToString();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached when any key along the path, or the value, is absent; callers get null and must handle it.
            Context.Current.Logger.Error("Error reading Product Url from registry.");
            return null;
        }

        public static bool TryGetBindingKey(string currentEnv, out string key)
        {
            key = null;
            const RegistryHive hive = RegistryHive.LocalMachine;

            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry32))
            using (RegistryKey pa = baseKey.OpenSubKey(@"Software\Minerex West\PA\BindingKeys", false))
            {
                if (pa != null)
                {
                    key = pa.GetValue(currentEnv) as string;
                    // A value that is present but empty counts as no binding key, and key is still
                    // set to that empty string.
                    return !string.IsNullOrEmpty(key);
                }
            }
            return false;
        }

        /// <summary>
        /// Re-read on every access, so AdcUrl and AdcVersion follow a change of target environment
        /// without a new instance.
        /// </summary>
        public string Current { get { return MellaLor.Utilities.Registry.PaProducts.GetTargetEnvironmentName(); } }

        public string AdcUrl { get { lock (RegistryLock) return GetProductUrlValue(_productName, Current, "ADCURL"); } }

        public string AdcVersion { get { lock (RegistryLock) return GetProductUrlValue(_productName, Current, "ADCVERSION"); } }
    }
}
