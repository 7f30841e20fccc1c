using System.IO;
using CyvaVio.DesktopCosi;
using MellaLor.Utilities.Helpers;
using Xunit;

namespace MellaLor.Utilities.Tests
{
    public class StoreProviderTests
    {
        private static LocalToken Token(OnePassEnvironment environment, string access)
        {
            return new LocalToken { ProductName = "ORION", OnePassEnvironment = environment, AccessToken = access, RegistrationKey = "reg-" + access, ProductKey = "pk-" + access };
        }

        [Fact]
        public void Tokens_AreKeptPerProductAndEnvironment_Encrypted()
        {
            var folder = TestEnv.NewFolder();
            var store = new StoreProvider(folder);
            Assert.Null(store.GetToken("ORION", OnePassEnvironment.Production, null));

            store.SetToken(Token(OnePassEnvironment.Production, "prod-1"));
            store.SetToken(Token(OnePassEnvironment.Development, "dev-1"));
            store.SetToken(Token(OnePassEnvironment.Production, "prod-2"));
            Assert.DoesNotContain("value=\"prod-2\"", File.ReadAllText(store.FilePath));

            var reread = new StoreProvider(folder);
            var prod = reread.GetToken("ORION", OnePassEnvironment.Production, null);
            Assert.Equal(new[] { "prod-2", "reg-prod-2", "pk-prod-2" }, new[] { prod.AccessToken, prod.RegistrationKey, prod.ProductKey });
            Assert.Equal("dev-1", reread.GetToken("ORION", OnePassEnvironment.Development, null).AccessToken);
            Assert.Null(reread.GetToken("WB", OnePassEnvironment.Production, null));

            reread.DeleteToken("ORION", OnePassEnvironment.Production, null);
            Assert.Null(store.GetToken("ORION", OnePassEnvironment.Production, null));
            Assert.Equal("dev-1", store.GetToken("ORION", OnePassEnvironment.Development, null).AccessToken);
        }

        [Fact]
        public void DamagedStore_IsDiscardedAndWrittenAnew()
        {
            var store = new StoreProvider(TestEnv.NewFolder());
            File.WriteAllText(store.FilePath, "<configuration><StoreProvider><environment");
            Assert.Null(store.GetToken("ORION", OnePassEnvironment.Production, null));

            store.SetToken(Token(OnePassEnvironment.Production, "fresh"));
            Assert.Equal("fresh", store.GetToken("ORION", OnePassEnvironment.Production, null).AccessToken);
        }
    }
}
