using System.IO;
using MellaLor.Utilities.Registry;
using MellaLor.Utilities.Services;
using Microsoft.Win32;
using Xunit;

namespace MellaLor.Utilities.Tests
{
    public class PaProductsTests
    {
        private const string Installed = @"Software\Minerex West\PA\InstalledProducts\";

        private static void Seed(string id, string family, string urlEnvironment, string locale)
        {
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var key = hklm.CreateSubKey(Installed + id))
            {
                key.SetValue("DisplayName", "Minerex Calleria " + id);
                key.SetValue("ProductFamily", family);
                if (locale != null)
                    key.SetValue("Locale", locale);
                using (var urls = key.CreateSubKey(@"ProductURLs\" + urlEnvironment))
                {
                    urls.SetValue("ADCURL", "http://127.0.0.1:8080/" + id);
                    urls.SetValue("ADCVERSION", "7");
                }
            }
        }

        /// <summary>Products come from HKLM; only those with URLs for the target environment (PROD by default) count as installed.</summary>
        [Fact]
        public void InstalledProducts_AreThoseWithUrlsForTheTargetEnvironment()
        {
            Assert.True(Directory.Exists(TestEnv.Root));
            Seed("ORION1", "dav", "PROD", "de-DE");
            Seed("WB1", "WB", "QA", null);
            Assert.True(Directory.Exists(Path.Combine(TestEnv.Root, "registry")));

            var all = PaProducts.GetProducts();
            Assert.Equal("WB1", all[PaProductFamily.SLWB].ID);
            var installed = PaProducts.GetInstalledProducts();
            Assert.False(installed.ContainsKey(PaProductFamily.WB));
            var orion = installed[PaProductFamily.DAV];
            Assert.Equal("ORION1", orion.ID);
            Assert.Equal("Minerex Calleria ORION1", orion.LocalDisplayName);
            Assert.Equal("ORION1", orion.ShortName);

            Assert.Equal("PROD", PaProducts.GetTargetEnvironmentName());
            Assert.Equal("http://127.0.0.1:8080/ORION1", new TargetEnvironment(orion.ID).AdcUrl);
            Assert.Equal("de", PaProducts.GetLocale(true));
        }

        /// <summary>A product whose URLs give no web service version has none, and the version sync passes over it.</summary>
        [Fact]
        public void AProductWithoutAVersion_HasNone_AndTheVersionSyncPassesOverIt()
        {
            using (var hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var key = hklm.CreateSubKey(Installed + "PRISM1"))
            {
                key.SetValue("DisplayName", "Minerex Calleria PRISM1");
                key.SetValue("ProductFamily", "Prism");
                using (var urls = key.CreateSubKey(@"ProductURLs\PROD"))
                    urls.SetValue("ADCURL", "http://127.0.0.1:8080/PRISM1");
            }

            Assert.Null(new TargetEnvironment("PRISM1").AdcVersion);
            PaProducts.SyncLatestVersion();
        }
    }
}
