using System;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using Xunit;

namespace IxtaRia.Tests
{
    public class MapiRegistryTests : IxtaRiaTestBase
    {
        private const string FirmCentralGuid = "EB9113A1-603E-419B-9018-D89D5A3C0D02";
        private const string ConcourseGuid = "669B98C1-856B-4825-877E-8AAA005B4D9A";

        private static readonly string[] s_profiles = { "Outlook", "Second" };

        private const string InstalledProductsKeyPath = @"Software\Minerex West\PA\InstalledProducts";

        public MapiRegistryTests()
        {
            Registry.LocalMachine.DeleteSubKeyTree(InstalledProductsKeyPath, false);
            foreach (var profileName in s_profiles)
            {
                Registry.CurrentUser.CreateSubKey(ProfilesKeyPath + @"\" + profileName).Dispose();
            }
        }

        [Theory]
        [InlineData("-FCAddMapiRegistry", FirmCentralGuid, "Firm Central")]
        [InlineData("-ConcourseAddMapiRegistry", ConcourseGuid, "Concourse")]
        public void AddMapiRegistry_WritesTheServiceAndItsStoreProviderIntoEveryProfile(string @switch, string productGuid, string displayName)
        {
            var serviceUid = new Guid(productGuid);

            Assert.Equal(0, Run(@switch));

            foreach (var profileName in s_profiles)
            {
                using (var profile = OpenProfile(profileName))
                using (var service = profile.OpenSubKey(SectionName(serviceUid)))
                {
                    Assert.Equal("MELLALOR", ReadString(service, "001e3d09"));
                    Assert.Equal(displayName, ReadString(service, "001e3001"));
                    Assert.Equal("PAMSP.DLL", ReadString(service, "001e3d0a"));
                    Assert.Equal("ServiceEntry", ReadString(service, "001e3d0b"));
                    Assert.Equal(serviceUid.ToByteArray(), service.GetValue("01023d0c"));

                    var providerUid = new Guid((byte[])service.GetValue("01023d00"));
                    using (var provider = profile.OpenSubKey(SectionName(providerUid)))
                    {
                        Assert.Equal(33, BitConverter.ToInt32((byte[])provider.GetValue("00033e03"), 0));
                        Assert.Equal("PAMSP.DLL", ReadString(provider, "001e300a"));
                        Assert.Equal(displayName, ReadString(provider, "001e3001"));
                        Assert.Equal(serviceUid.ToByteArray(), provider.GetValue("01023d0c"));
                    }
                }
            }
        }

        [Theory]
        [InlineData("-fcremovemapiregistry", ConcourseGuid)]
        [InlineData("-concourseremovemapiregistry", FirmCentralGuid)]
        public void RemoveMapiRegistry_DeletesTheProductsSectionsAndKeepsTheOtherProducts(string @switch, string keptGuid)
        {
            Assert.Equal(0, Run("-fcaddmapiregistry"));
            Assert.Equal(0, Run("-concourseaddmapiregistry"));

            Assert.Equal(0, Run(@switch));

            foreach (var profileName in s_profiles)
            {
                using (var profile = OpenProfile(profileName))
                using (var kept = profile.OpenSubKey(SectionName(new Guid(keptGuid))))
                {
                    var keptProvider = SectionName(new Guid((byte[])kept.GetValue("01023d00")));
                    Assert.Equal(new[] { SectionName(new Guid(keptGuid)), keptProvider }.OrderBy(n => n), profile.GetSubKeyNames().OrderBy(n => n));
                }
            }
        }

        [Fact]
        public void RemoveMapiRegistry_WhenTheEntriesAreAlreadyGone_PrintsTheErrorAndReturnsZero()
        {
            Assert.Equal(0, Run("-fcremovemapiregistry"));

            Assert.Contains("No MAPI profile has the Firm Central service.", Output);
        }

        [Fact]
        public void AddMapiRegistry_WithoutOutlookProfiles_ReturnsMinusOne()
        {
            Registry.CurrentUser.DeleteSubKeyTree(ProfilesKeyPath);

            Assert.Equal(-1, Run("-concourseaddmapiregistry"));

            Assert.Contains("No MAPI profiles under HKEY_CURRENT_USER", Output);
        }

        [Theory]
        [InlineData("FirmCentral", FirmCentralGuid, "Firm Central")]
        [InlineData("Concourse", ConcourseGuid, "Concourse")]
        public void ChangeMapiGuid_MovesTheServiceToTheGuidOfTheInstalledProduct(string productFamily, string productGuid, string displayName)
        {
            using (var product = Registry.LocalMachine.CreateSubKey(InstalledProductsKeyPath + @"\" + productFamily))
            {
                product.SetValue("ProductFamily", productFamily);
            }

            // A service Outlook added from mapisvc.inf, under a UID of its own.
            var oldUid = Guid.NewGuid();
            var providerUid = Guid.NewGuid();
            using (var profile = OpenProfile("Outlook", true))
            {
                using (var service = profile.CreateSubKey(SectionName(oldUid)))
                {
                    service.SetValue("001e3d09", Encoding.ASCII.GetBytes("MELLALOR\0"), RegistryValueKind.Binary);
                    service.SetValue("001e3001", Encoding.ASCII.GetBytes("MellaLor MAPI Store Provider\0"), RegistryValueKind.Binary);
                    service.SetValue("01023d0c", oldUid.ToByteArray(), RegistryValueKind.Binary);
                    service.SetValue("01023d00", providerUid.ToByteArray(), RegistryValueKind.Binary);
                }

                using (var provider = profile.CreateSubKey(SectionName(providerUid)))
                {
                    provider.SetValue("01023d0c", oldUid.ToByteArray(), RegistryValueKind.Binary);
                }
            }

            Assert.Equal(0, Run("-ChangeMapiGuid"));

            var serviceUid = new Guid(productGuid);
            using (var profile = OpenProfile("Outlook"))
            {
                Assert.Equal(new[] { SectionName(providerUid), SectionName(serviceUid) }.OrderBy(n => n), profile.GetSubKeyNames().OrderBy(n => n));
                using (var service = profile.OpenSubKey(SectionName(serviceUid)))
                {
                    Assert.Equal("MELLALOR", ReadString(service, "001e3d09"));
                    Assert.Equal(displayName, ReadString(service, "001e3001"));
                    Assert.Equal(serviceUid.ToByteArray(), service.GetValue("01023d0c"));
                    Assert.Equal(providerUid.ToByteArray(), service.GetValue("01023d00"));
                }

                using (var provider = profile.OpenSubKey(SectionName(providerUid)))
                {
                    Assert.Equal(serviceUid.ToByteArray(), provider.GetValue("01023d0c"));
                }
            }

            using (var second = OpenProfile("Second"))
            {
                Assert.Empty(second.GetSubKeyNames());
            }
        }

        [Fact]
        public void ChangeMapiGuid_WithoutAnInstalledProduct_WritesUnknownProductCodeAndReturnsZero()
        {
            Assert.Equal(0, Run("-changemapiguid"));

            Assert.Contains("Unknown product code.", Output);
        }

        private static RegistryKey OpenProfile(string profileName, bool writable = false)
        {
            return Registry.CurrentUser.OpenSubKey(ProfilesKeyPath + @"\" + profileName, writable);
        }

        private static string SectionName(Guid uid)
        {
            return string.Concat(uid.ToByteArray().Select(b => b.ToString("x2")));
        }

        private static string ReadString(RegistryKey key, string name)
        {
            return Encoding.ASCII.GetString((byte[])key.GetValue(name)).TrimEnd('\0');
        }
    }
}
