using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using CyvaVio.DesktopCosi.Helpers;

namespace CyvaVio.DesktopCosi.Tests
{
    /// <summary>
    /// The sign-on key material of the tests. The shipped resources of 012 hold no keys (SecurityKey
    /// and the encrypted DSKADC API keys stay absent), so the tests put a ResourceManager of their own
    /// into Properties.Resources, holding a passphrase and API keys made here and encrypted here with
    /// SecurityUtility.Encrypt. The sign-on stand-in is seeded with the same API keys.
    /// </summary>
    internal static class TestKeys
    {
        public static readonly string Passphrase = Guid.NewGuid().ToString("N");
        public static readonly string DskadcApiKey = Guid.NewGuid().ToString("N");
        public static readonly string DskadcApiKeySecret = Guid.NewGuid().ToString("N");
        public static readonly string ProductApiKey = Guid.NewGuid().ToString("N");
        public static readonly string ProductApiKeySecret = Guid.NewGuid().ToString("N");

        private static readonly FieldInfo ResourceMan = typeof(Properties.Resources).GetField("resourceMan", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly TestResources Resources = new TestResources();

        static TestKeys()
        {
            // The passphrase goes in first: SecurityUtility reads it once, at its first use.
            Resources.Values["SecurityKey"] = Passphrase;
            UseTestKeys();
            Resources.Values["QAEncryptedDSKADCApiKey"] = SecurityUtility.Encrypt(DskadcApiKey, Passphrase);
            Resources.Values["QAEncryptedDSKADCApiKeySecret"] = SecurityUtility.Encrypt(DskadcApiKeySecret, Passphrase);
            Resources.Values["PRODEncryptedDSKADCApiKey"] = SecurityUtility.Encrypt(DskadcApiKey, Passphrase);
            Resources.Values["PRODEncryptedDSKADCApiKeySecret"] = SecurityUtility.Encrypt(DskadcApiKeySecret, Passphrase);
        }

        public static void UseTestKeys()
        {
            ResourceMan.SetValue(null, Resources);
        }

        /// <summary>
        /// Back to the shipped resources (Properties.Resources builds its ResourceManager again).
        /// </summary>
        public static void UseShippedResources()
        {
            ResourceMan.SetValue(null, null);
        }

        /// <summary>
        /// The caller's API key or secret as a caller passes it (encryption scheme "1").
        /// </summary>
        public static string Encrypted(string value)
        {
            return SecurityUtility.EncryptTextByEncryptionSchemeVersion(value, "1");
        }

        /// <summary>
        /// The test's strings, and the shipped resources (the images) for everything else.
        /// </summary>
        private class TestResources : ResourceManager
        {
            public readonly Dictionary<string, string> Values = new Dictionary<string, string>();
            private readonly ResourceManager _shipped = new ResourceManager("CyvaVio.DesktopCosi.Properties.Resources", typeof(Properties.Resources).Assembly);

            public override string GetString(string name, CultureInfo culture)
            {
                string value;
                return Values.TryGetValue(name, out value) ? value : _shipped.GetString(name, culture);
            }

            public override object GetObject(string name, CultureInfo culture)
            {
                return _shipped.GetObject(name, culture);
            }
        }
    }
}
