using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.ADC.Cache;
using CyvaVio.Desktop.Agent.OnePass;
using MellaLor.JabberAgentService.ADC;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Signon;
using MellaLor.Utilities.Registry;
using MellaLor.Utilities.Services;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using MellaLor.Tests.Shared;
using Xunit;

namespace CyvaVio.Desktop.Agent.Tests.Adc
{
    [CollectionDefinition("Adc")]
    public class AdcCollection : ICollectionFixture<AdcFixture>
    {
    }

    /// <summary>
    /// The web-service stand-in (stubs/AdcServer) on a free 127.0.0.1 port, the registry entries
    /// that point the product ADCTEST at it, and the agent's provider chain for that product
    /// (path mapper over cache over ADCProductConnection), connected with a test account.
    /// </summary>
    public class AdcFixture : IDisposable
    {
        public const string ProductId = "ADCTEST";
        public const string Firm = "ADC Test Firm";
        public const string AgentToken = "agent-token";
        public const string SeedToken = "seed-token";
        public const string PrismGuid = "0f2d1a8e-6c1b-4f3e-9d0a-1b2c3d4e5f60";

        private const string ProductKey = @"Software\Minerex West\PA\InstalledProducts\" + ProductId;

        public AdcFixture()
        {
            AgentFixture.EnsureLogger();
            UseOwnRegistryIfFree();

            DataDirectory = Path.Combine(Path.GetTempPath(), "adc-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDirectory);
            Server = new AdcServer.AdcService(LocalBus.FreePort(), Path.Combine(DataDirectory, "server"));
            // Listings expire at once, so folders the tests make through the service are seen at
            // the next lookup (by a delta listing: the account has delta listings on).
            Server.ListingLifetime = TimeSpan.Zero;
            Server.Start();

            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var urls = baseKey.CreateSubKey(ProductKey + @"\ProductURLs\" + PaProducts.GetTargetEnvironmentName()))
            {
                urls.SetValue("ADCURL", Server.BaseUrl);
                urls.SetValue("ADCVERSION", "v1");
            }

            Seed = new SeedClient(Server.BaseUrl);
            Seed.Post("/Stub/Accounts", new JObject
            {
                ["FirmName"] = Firm,
                ["Tokens"] = new JArray(AgentToken, SeedToken),
                ["Features"] = new JObject { ["WebdavConfiguration"] = new JObject { ["DesktopDeltaEnhancementsEnabled"] = "true" } }
            });
            Seed.StartSession(SeedToken);

            Product = new Product { ID = ProductId, DisplayName = ProductId, ProductFamily = PaProductFamily.SLWB };
            TokenProvider = new TestTokenProvider(Signon(AgentToken));
            Connection = new ADCProductConnection(Product, Registration(AgentToken), TokenProvider);
            Provider = new ADCResourcePathMapper(new ADCResourceCache(Connection));
            Assert.True(Wait(Provider.Connect(TokenProvider)), "the agent did not start a session");
            AgentFixture.WaitFor(() => Provider.CurrentCollections != null, 10);
        }

        public AdcServer.AdcService Server { get; private set; }
        public SeedClient Seed { get; private set; }
        public string DataDirectory { get; private set; }
        public Product Product { get; private set; }
        public TestTokenProvider TokenProvider { get; private set; }
        public ADCProductConnection Connection { get; private set; }
        internal IADCResourceProvider Provider { get; private set; }

        public string Folders { get { return @"\" + ProductId + "-folders"; } }

        public void Dispose()
        {
            Provider.Disconnect(true);
            Server.Dispose();
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    baseKey.DeleteSubKeyTree(ProductKey, false);
                }
                Directory.Delete(DataDirectory, true);
            }
            catch (Exception)
            {
            }
        }

        public static Signon Signon(string token)
        {
            return new Signon { GenericProduct = ProductId, RegistrationKey = "registration-1", SignonToken = token, PrismGuidKey = "PrismGuid", PrismGuid = PrismGuid };
        }

        public RegistrationInformation Registration(string token)
        {
            return new RegistrationInformation
            {
                Key = "registration-1",
                Product = Product,
                ProductName = ProductId,
                SignonToken = token,
                Properties = new[] { new RegistrationInformationProperties { Key = "PrismGuid", Value = PrismGuid } }
            };
        }

        /// <summary>A folder tree of its own for each test: client and matter folders made through the service.</summary>
        public string NewMatter([CallerMemberName] string test = "")
        {
            var client = "Client " + test;
            Assert.Equal(201, Seed.Send("MKCOL", DavUrl(client), (string)null).Item1);
            Assert.Equal(201, Seed.Send("MKCOL", DavUrl(client + "/Matter"), (string)null).Item1);
            return client + "/Matter";
        }

        /// <summary>
        /// Lists the folders from the collection down to the given one, as a user opening them does:
        /// each listing brings what the service holds now into the agent's path tree.
        /// </summary>
        public ResourceSet Browse(string relative)
        {
            var path = Folders;
            var set = Wait(Provider.GetFolderMetaData(new FolderMetaDataRequest(path, FolderMetaDataRequest.CacheUsageOptions.Prefer, FolderMetaDataRequest.DepthTypes.One)));
            foreach (var part in relative.Split('/'))
            {
                path += @"\" + part;
                set = Wait(Provider.GetFolderMetaData(new FolderMetaDataRequest(path, FolderMetaDataRequest.CacheUsageOptions.Prefer, FolderMetaDataRequest.DepthTypes.One)));
            }
            return set;
        }

        public string ResourcePath(string relative)
        {
            return Folders + @"\" + relative.Replace('/', '\\');
        }

        public static string DavUrl(string relative)
        {
            var url = "/remote/dav/v1/folders";
            foreach (var part in relative.Split('/')) url += "/" + Uri.EscapeDataString(part);
            return url;
        }

        public static T Wait<T>(Deferred<T> deferred, int seconds = 30)
        {
            DeferredResult<T> result = null;
            var done = new ManualResetEventSlim();
            deferred.AddBoth(r =>
            {
                result = r;
                done.Set();
                return r;
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(seconds)), "the call did not finish");
            if (result.IsError)
            {
                throw new AdcCallFailed(((DeferredError<T>)result).Exception);
            }
            return result.Data;
        }

        public static Exception WaitForError<T>(Deferred<T> deferred)
        {
            var failed = Assert.Throws<AdcCallFailed>(() => Wait(deferred));
            return failed.InnerException;
        }

        /// <summary>
        /// Mono keeps HKEY_LOCAL_MACHINE in the folder MONO_REGISTRY_PATH names when the registry is
        /// first used: this process's copy of the seed (TestBus), so that the entries written here
        /// stay out of the work tree.
        /// </summary>
        private static void UseOwnRegistryIfFree()
        {
            TestBus.UseOwnRegistry();
        }
    }

    public class AdcCallFailed : Exception
    {
        public AdcCallFailed(Exception inner) : base(inner.Message, inner)
        {
        }
    }

    /// <summary>The sign-on side as the agent sees it: one registration of ADCTEST.</summary>
    public class TestTokenProvider : IAccessTokenProvider
    {
        private readonly Signon _signon;

        public TestTokenProvider(Signon signon)
        {
            _signon = signon;
        }

        public int SignonRequests { get; private set; }

        public Deferred<SignonToken> GetSignonData()
        {
            SignonRequests++;
            return Deferred<SignonToken>.Success(new SignonToken { SignonList = new SignonList { _signon } });
        }

        public Deferred<TransferTokenResponse> GetTransferToken()
        {
            return Deferred<TransferTokenResponse>.Failure(new NotSupportedException());
        }

        public string GetUserProfileName()
        {
            return "adc-tests";
        }
    }

    /// <summary>
    /// A plain HTTP client of the stand-in with its own session, for building a test's starting
    /// state with the same requests a client sends and for checking what the service holds.
    /// </summary>
    public class SeedClient
    {
        private readonly string _baseUrl;
        private readonly CookieContainer _cookies = new CookieContainer();

        public SeedClient(string baseUrl)
        {
            _baseUrl = baseUrl;
        }

        public void StartSession(string token)
        {
            var status = Send("POST", "/Remote/Session/v1/Start", "{\"SignonToken\":\"" + token + "\",\"SoftwareVersion\":\"1.0\"}", "application/json");
            Assert.Equal(200, status.Item1);
        }

        public void Post(string path, JObject body)
        {
            var status = Send("POST", path, body.ToString(), "application/json");
            Assert.True(status.Item1 < 300, path + " answered " + status.Item1);
        }

        public Tuple<int, string, WebHeaderCollection> Send(string method, string path, string body, string contentType = "text/xml", IDictionary<string, string> headers = null)
        {
            return Send(method, path, body == null ? null : Encoding.UTF8.GetBytes(body), contentType, headers);
        }

        public Tuple<int, string, WebHeaderCollection> Send(string method, string path, byte[] body, string contentType, IDictionary<string, string> headers = null)
        {
            string answer;
            WebHeaderCollection answerHeaders;
            var status = RealAgent.Send(_baseUrl + path, _cookies, method, body, contentType, headers, out answer, out answerHeaders);
            return Tuple.Create(status, answer, answerHeaders);
        }
    }
}
