using System;
using System.Linq;
using System.Net.NetworkInformation;
using CyvaVio.DesktopCosi.Exceptions;
using CyvaVio.DesktopCosi.Models;
using MellaLor.Utilities.Helpers;
using OnePassServer;
using Xunit;

namespace CyvaVio.DesktopCosi.Tests
{
    /// <summary>
    /// Sign-on through DesktopCosi with 009's StoreProvider against the sign-on stand-in; the login
    /// dialog (its Mono form of the page) is used as a user would.
    /// </summary>
    [Collection("SignOn")]
    public class SignOnTests
    {
        private const string Product = "PRODA";
        private const string Unique = "unique-key";
        private readonly SignOnFixture _fixture;

        public SignOnTests(SignOnFixture fixture)
        {
            _fixture = fixture;
        }

        private System.Threading.Tasks.Task<string> StartGetSignonToken(StoreProvider store)
        {
            var apiKey = TestKeys.Encrypted(TestKeys.ProductApiKey);
            var apiKeySecret = TestKeys.Encrypted(TestKeys.ProductApiKeySecret);
            var cosi = _fixture.NewCosi(store);
            return SignOnFixture.Start(() => cosi.GetSignonToken(Product, "DSKADC", SignOnFixture.ProductKey, apiKey, apiKeySecret, "1", Unique));
        }

        private string SignOnOnce(User user, StoreProvider store)
        {
            var call = StartGetSignonToken(store);
            AtTheScreen.SignOn(user.UserName, SignOnFixture.Password);
            return SignOnFixture.Finish(call);
        }

        private static MultipleSignonRequest MultipleRequest(string viewProduct, params string[] products)
        {
            return new MultipleSignonRequest
            {
                GenericProduct = new ProductRequest { ProductCode = "DSKADC" },
                ProductKey = SignOnFixture.ProductKey,
                ViewProduct = viewProduct,
                ProductSignonList = products,
                UniqueProductKey = Unique
            };
        }

        private static Exception Failure<T>(System.Threading.Tasks.Task<T> call)
        {
            var error = Assert.Throws<AggregateException>(() => SignOnFixture.Finish(call));
            return error.InnerException;
        }

        [Fact]
        public void GetSignonToken_WithNoStoredToken_SignsOnAtTheLoginPageAndStoresTheToken()
        {
            var user = _fixture.NewUser(Product + ":RK-A1");
            var store = SignOnFixture.NewStore();
            var shown = _fixture.Parent.CosiFormsShown;

            var signonToken = SignOnOnce(user, store);

            Assert.Equal(shown + 1, _fixture.Parent.CosiFormsShown);
            Assert.Equal(user.EmailAddress, _fixture.SignonTokenOwner(signonToken, Product));
            var stored = store.GetToken(Product, OnePassEnvironment.QA, Unique);
            Assert.NotNull(stored);
            Assert.Equal(Unique, stored.ProductKey);
            Assert.Equal(user.EmailAddress, _fixture.AccessTokenOwner(stored.AccessToken, Product));
        }

        [Fact]
        public void GetSignonToken_WithAValidStoredToken_ReusesItWithoutTheLoginPage()
        {
            var user = _fixture.NewUser(Product + ":RK-A1");
            var store = SignOnFixture.NewStore();
            var first = SignOnOnce(user, store);
            var accessToken = store.GetToken(Product, OnePassEnvironment.QA, Unique).AccessToken;
            var shown = _fixture.Parent.CosiFormsShown;

            var second = SignOnFixture.Finish(StartGetSignonToken(store));

            Assert.Equal(shown, _fixture.Parent.CosiFormsShown);
            Assert.NotEqual(first, second);
            Assert.Equal(user.EmailAddress, _fixture.SignonTokenOwner(second, Product));
            Assert.Equal(accessToken, store.GetToken(Product, OnePassEnvironment.QA, Unique).AccessToken);
        }

        [Fact]
        public void GetSignonToken_WithARevokedStoredToken_SignsOnAgain()
        {
            var user = _fixture.NewUser(Product + ":RK-A1");
            var store = SignOnFixture.NewStore();
            SignOnOnce(user, store);
            var revoked = store.GetToken(Product, OnePassEnvironment.QA, Unique).AccessToken;
            Assert.True(_fixture.Revoke(revoked));
            var shown = _fixture.Parent.CosiFormsShown;

            var signonToken = SignOnOnce(user, store);

            Assert.Equal(shown + 1, _fixture.Parent.CosiFormsShown);
            Assert.Equal(user.EmailAddress, _fixture.SignonTokenOwner(signonToken, Product));
            var stored = store.GetToken(Product, OnePassEnvironment.QA, Unique).AccessToken;
            Assert.NotEqual(revoked, stored);
            Assert.Equal(user.EmailAddress, _fixture.AccessTokenOwner(stored, Product));
        }

        [Fact]
        public void DeleteToken_ForgetsTheStoredToken_SoTheNextSignOnShowsTheLoginPage()
        {
            var user = _fixture.NewUser(Product + ":RK-A1");
            var store = SignOnFixture.NewStore();
            SignOnOnce(user, store);

            _fixture.NewCosi(store).DeleteToken(Product, Unique);

            Assert.Null(store.GetToken(Product, OnePassEnvironment.QA, Unique));
            var shown = _fixture.Parent.CosiFormsShown;
            SignOnOnce(user, store);
            Assert.Equal(shown + 1, _fixture.Parent.CosiFormsShown);
        }

        [Fact]
        public void GetMultipleSignons_ReturnsOneSignonTokenPerRegistrationKey()
        {
            var user = _fixture.NewUser("P1:RK-1a,RK-1b", "P2:RK-2a");
            var store = SignOnFixture.NewStore();
            var cosi = _fixture.NewCosi(store, _fixture.Server.BaseUrl + "/status");

            var call = SignOnFixture.Start(() => cosi.GetMultipleSignons(MultipleRequest("DSKADC", "P1", "P2")));
            AtTheScreen.SignOn(user.UserName, SignOnFixture.Password);
            var response = SignOnFixture.Finish(call);

            Assert.Equal(new[] { "P1/RK-1a", "P1/RK-1b", "P2/RK-2a" }, response.Products.Select(p => p.ProductCode + "/" + p.RegistrationKey).OrderBy(p => p));
            Assert.All(response.Products, p => Assert.Equal(user.EmailAddress, _fixture.SignonTokenOwner(p.SignonToken, p.ProductCode)));
            var withGuid = response.Products.Single(p => p.RegistrationKey == "RK-2a");
            Assert.Equal("PrismGuid", withGuid.PrismGuidKey);
            Assert.Equal(SignOnFixture.PrismGuid + "-RK-2a", withGuid.PrismGuid);
            Assert.Equal(user.Identifier, response.ProfileIdentifier);
            Assert.NotNull(store.GetToken("DSKADC", OnePassEnvironment.QA, Unique));
        }

        [Fact]
        public void GetMultipleSignons_ForFirmCentralWithSeveralKeys_AsksForOneKeyAndSignsOnWithIt()
        {
            var user = _fixture.NewUser("P1:RK-1a,RK-1b");
            var store = SignOnFixture.NewStore();
            var cosi = _fixture.NewCosi(store);

            var call = SignOnFixture.Start(() => cosi.GetMultipleSignons(MultipleRequest("FC", "P1")));
            AtTheScreen.SignOn(user.UserName, SignOnFixture.Password);
            AtTheScreen.SelectKey("RK-1b");
            var response = SignOnFixture.Finish(call);

            var product = Assert.Single(response.Products);
            Assert.Equal("RK-1b", product.RegistrationKey);
            Assert.Equal(user.EmailAddress, _fixture.SignonTokenOwner(product.SignonToken, "P1"));
            Assert.Equal("RK-1b", store.GetToken("DSKADC", OnePassEnvironment.QA, Unique).RegistrationKey);
        }

        [Fact]
        public void GetMultipleSignons_ForFirmCentral_WhenTheKeyDialogIsClosed_SignsOnAgainAndReturnsEachProductOnce()
        {
            var user = _fixture.NewUser("P1:RK-1a", "P2:RK-2a,RK-2b");
            var store = SignOnFixture.NewStore();
            var cosi = _fixture.NewCosi(store);

            var call = SignOnFixture.Start(() => cosi.GetMultipleSignons(MultipleRequest("FC", "P1", "P2")));
            AtTheScreen.SignOn(user.UserName, SignOnFixture.Password);
            AtTheScreen.Close(AtTheScreen.WaitForDialog("FrmSelectKey"));
            AtTheScreen.SignOn(user.UserName, SignOnFixture.Password);
            AtTheScreen.SelectKey("RK-2b");
            var response = SignOnFixture.Finish(call);

            Assert.Equal(new[] { "P1/RK-1a", "P2/RK-2b" }, response.Products.Select(p => p.ProductCode + "/" + p.RegistrationKey).OrderBy(p => p));
        }

        [Fact]
        public void GetMultipleSignons_ForAnUnregisteredProduct_RegistersAtTheRegistrationPage()
        {
            var user = _fixture.NewUser("P1:RK-1a");
            var store = SignOnFixture.NewStore();
            var cosi = _fixture.NewCosi(store);

            var call = SignOnFixture.Start(() => cosi.GetMultipleSignons(MultipleRequest("DSKADC", "P3")));
            AtTheScreen.SignOn(user.UserName, SignOnFixture.Password);
            var page = AtTheScreen.WaitForDialog("WebPageViewer", "Submit");
            Assert.Equal("Register P3 for " + user.EmailAddress + ".", AtTheScreen.Read(page, "PageMessage"));
            AtTheScreen.Press(page, "Submit");
            var response = SignOnFixture.Finish(call);

            var product = Assert.Single(response.Products);
            Assert.Equal("P3", product.ProductCode);
            Assert.StartsWith("RK-P3-", product.RegistrationKey);
            Assert.Equal(user.EmailAddress, _fixture.SignonTokenOwner(product.SignonToken, "P3"));
        }

        [Fact]
        public void GetMultipleSignons_WhenTheUserClosesTheRegistrationPage_CancelsAndForgetsTheToken()
        {
            var user = _fixture.NewUser("P1:RK-1a");
            var store = SignOnFixture.NewStore();
            var cosi = _fixture.NewCosi(store);

            var call = SignOnFixture.Start(() => cosi.GetMultipleSignons(MultipleRequest("DSKADC", "P3")));
            AtTheScreen.SignOn(user.UserName, SignOnFixture.Password);
            AtTheScreen.Close(AtTheScreen.WaitForDialog("WebPageViewer", "Submit"));

            Assert.IsType<UserCancelledException>(Failure(call));
            Assert.Null(store.GetToken("DSKADC", OnePassEnvironment.QA, Unique));
        }

        [Fact]
        public void LoginPage_WithAWrongPassword_ShowsThePagesErrorAndStaysOpen()
        {
            var user = _fixture.NewUser(Product + ":RK-A1");
            var store = SignOnFixture.NewStore();
            var call = StartGetSignonToken(store);

            var login = AtTheScreen.WaitForDialog("FrmLogin", "UserName");
            AtTheScreen.Type(login, "UserName", user.UserName);
            AtTheScreen.Type(login, "Password", "not-the-password");
            AtTheScreen.Press(login, "SignOn");
            AtTheScreen.WaitForText(login, "PageMessage", text => text == "Wrong user name or password.");
            Assert.False(call.IsCompleted);

            AtTheScreen.Type(login, "Password", SignOnFixture.Password);
            AtTheScreen.Press(login, "SignOn");
            Assert.Equal(user.EmailAddress, _fixture.SignonTokenOwner(SignOnFixture.Finish(call), Product));
        }

        [Fact]
        public void LoginPage_ClosedByTheUser_CancelsAndStoresNothing()
        {
            var store = SignOnFixture.NewStore();
            var call = StartGetSignonToken(store);

            AtTheScreen.Close(AtTheScreen.WaitForDialog("FrmLogin", "UserName"));

            Assert.IsType<UserCancelledException>(Failure(call));
            Assert.Null(store.GetToken(Product, OnePassEnvironment.QA, Unique));
        }

        [Fact]
        public void GetMultipleSignons_WhenTheStatusPageIsNotOk_FailsBeforeTheLoginPage()
        {
            var store = SignOnFixture.NewStore();
            var cosi = _fixture.NewCosi(store, _fixture.Server.BaseUrl + "/no-status-here");
            var shown = _fixture.Parent.CosiFormsShown;

            Assert.Throws<PingException>(() => cosi.GetMultipleSignons(MultipleRequest("DSKADC", "P1")));

            Assert.Equal(shown, _fixture.Parent.CosiFormsShown);
        }

        [Fact]
        public void WithTheShippedResources_SignOnStopsAtTheMissingKeys()
        {
            var store = SignOnFixture.NewStore();
            var apiKey = TestKeys.Encrypted(TestKeys.ProductApiKey);
            var shown = _fixture.Parent.CosiFormsShown;
            TestKeys.UseShippedResources();
            try
            {
                Assert.Throws<ArgumentNullException>(() => _fixture.NewCosi(store).GetSignonToken(Product, "DSKADC", SignOnFixture.ProductKey, apiKey, apiKey, "1", Unique));
            }
            finally
            {
                TestKeys.UseTestKeys();
            }
            Assert.Equal(shown, _fixture.Parent.CosiFormsShown);
        }
    }
}
