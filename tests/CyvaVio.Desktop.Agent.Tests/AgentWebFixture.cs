using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using CyvaVio.Desktop.Agent.Tests.Adc;
using jabber.protocol.client;
using MellaLor.Tests.Shared;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.ElvoLix.ResourceMapping;
using MellaLor.Utilities.ElvoLix.Signon;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.Registry;
using MellaLor.Utilities.Services;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyvaVio.Desktop.Agent.Tests
{
    [CollectionDefinition("AgentWeb")]
    public class AgentWebCollection : ICollectionFixture<AgentWebFixture>
    {
    }

    /// <summary>
    /// The agent started in this process (Agent.AgentStart) on the tests' bus, signed on to the product
    /// ORION of the registry seed, whose ADCURL points at the web-service stand-in (stubs/AdcServer) started
    /// here. A 009 ContentManagerService is the client: it is the uidisplay authority that answers the
    /// agent's sign-on request (as the tray does) and asks the agent's IQ processors over the bus.
    /// </summary>
    public class AgentWebFixture : IDisposable
    {
        public const string Firm = "IQ Test Firm";
        public const string Token = "iq-agent-token";
        public const string ClientGuid = "6a1f0c2e-3b4d-4e5f-8a9b-0c1d2e3f4a5b";
        public const string ContactsClientGuid = "7b2a1d3f-4c5e-4f60-9bac-1d2e3f4a5b6c";
        public const string SeedToken = "iq-seed-token";
        public const string KickOff = "Kick-off meeting";
        private const string ProductUrls = @"Software\Minerex West\PA\InstalledProducts\ORION\ProductURLs\";
        /// <summary>
        /// A second installed product on the same service: the ORION aggregator leaves contact collections out,
        /// a single-registration product serves them.
        /// </summary>
        public const string ContactsProduct = "IQTEST";
        private const string ContactsProductKey = @"Software\Minerex West\PA\InstalledProducts\" + ContactsProduct;

        private readonly ManualResetEventSlim _connected = new ManualResetEventSlim();
        private string _oldAdcUrl;

        public AgentWebFixture()
        {
            try
            {
                Start();
            }
            catch (Exception)
            {
                // xunit does not dispose a fixture whose constructor failed: the agent would stay signed on.
                Dispose();
                throw;
            }
        }

        private void Start()
        {
            TestBus.Start();
            AgentFixture.EnsureLogger();

            DataDirectory = Path.Combine(TestBus.Root, "web-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDirectory);
            Server = new AdcServer.AdcService(LocalBus.FreePort(), Path.Combine(DataDirectory, "server"));
            // Listings expire at once, so what the tests change on the service shows at the next listing.
            Server.ListingLifetime = TimeSpan.Zero;
            Server.Start();
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var urls = baseKey.CreateSubKey(ProductUrls + PaProducts.GetTargetEnvironmentName()))
            {
                _oldAdcUrl = urls.GetValue("ADCURL") as string;
                urls.SetValue("ADCURL", Server.BaseUrl);
            }
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var product = baseKey.CreateSubKey(ContactsProductKey))
            using (var urls = product.CreateSubKey(@"ProductURLs\" + PaProducts.GetTargetEnvironmentName()))
            {
                foreach (var name in new[] { "DisplayName", "LocalDisplayName", "ShortName", "ViewProduct" }) product.SetValue(name, ContactsProduct);
                product.SetValue("ProductFamily", PaProductFamily.SLWB.ToString());
                urls.SetValue("ADCURL", Server.BaseUrl);
                urls.SetValue("ADCVERSION", "v1");
            }

            Seed = new SeedClient(Server.BaseUrl);
            Seed.Post("/Stub/Accounts", new JObject
            {
                ["FirmName"] = Firm,
                ["Tokens"] = new JArray(Token, SeedToken),
                ["Features"] = new JObject { ["WebdavConfiguration"] = new JObject { ["DesktopDeltaEnhancementsEnabled"] = "true" } }
            });
            Seed.StartSession(SeedToken);
            // An event the agent's calendar cache loads with its range requests at sign-on.
            Assert.Equal(201, Seed.Send("POST", "/remote/dav/v1/caldav", Event(KickOff, DateTime.UtcNow.Date.AddDays(2).AddHours(10)), "text/calendar").Item1);

            Service = new ContentManagerService("READ_TOKEN_PLACEHOLDER", "WRITE_TOKEN_PLACEHOLDER", "TS_",
                                                () => new[] { "http://cyvavio.com/wsf/uidisplay#authority" });
            Service.OnMultiSignonData += (request, callback) =>
            {
                SignonRequests++;
                callback(new MultiSignonResponse
                {
                    Signons = new SignonList
                    {
                        new Signon { GenericProduct = "ORION", RegistrationKey = "registration-iq", SignonToken = Token, PrismGuidKey = "PrismGuid", PrismGuid = ClientGuid },
                        new Signon { GenericProduct = ContactsProduct, RegistrationKey = "registration-iq2", SignonToken = Token, PrismGuidKey = "PrismGuid", PrismGuid = ContactsClientGuid }
                    },
                    ProfileIdentifier = "iq-tests"
                }, false);
            };
            Service.ConnectionChanged += status =>
            {
                Statuses.Add(status);
                if (status == ConnectionStatus.Connected) _connected.Set();
            };
            Service.UploadStatusChanged += (local, web, status, action, emailSource, emailDestination) => Uploads.Add(Tuple.Create(local, web, status));

            Channel = (ElvoLixChannel)typeof(ContentManagerService).GetField("_channel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Service);

            Agent.AgentStart();
            Assert.True(_connected.Wait(TimeSpan.FromSeconds(60)), "the agent did not sign on");
            // The agent says Connected before its products' collections are read, and the service keeps the first
            // (maybe empty) mapper lists it gets: the agent itself is asked until it maps both products.
            AgentFixture.WaitFor(() => Mappers(ContentManagerService.FilesNamespace, ResourceMapper.Types.Folders).Any(m => m.ProductFamily == PaProductFamily.Orion) &&
                                       Mappers(ContentManagerService.CalDavNamespace, ResourceMapper.Types.CalDav).Any(m => m.ProductFamily == PaProductFamily.Orion) &&
                                       Mappers(ContentManagerService.ContactsNamespace, ResourceMapper.Types.Contacts).Any(), 30);

            Folders = Service.FolderResourceMappers.Single(m => m.ProductFamily == PaProductFamily.Orion).UID;
        }

        public AdcServer.AdcService Server { get; private set; }
        public SeedClient Seed { get; private set; }
        public ContentManagerService Service { get; private set; }
        /// <summary>The service's channel, for the 009 handlers the service has no method for.</summary>
        public ElvoLixChannel Channel { get; private set; }
        public string DataDirectory { get; private set; }
        public int SignonRequests { get; private set; }
        /// <summary>The connection states the agent broadcast, in order.</summary>
        public readonly BlockingCollection<ConnectionStatus> Statuses = new BlockingCollection<ConnectionStatus>();
        public readonly BlockingCollection<Tuple<string, string, ProgressInformation.ProgressType>> Uploads = new BlockingCollection<Tuple<string, string, ProgressInformation.ProgressType>>();

        /// <summary>The resource path of the folders collection (one individual account: no account segment).</summary>
        public string Folders { get; private set; }

        public void Dispose()
        {
            Agent.AgentStop();
            if (Channel != null)
            {
                // The service has no end of its own and joins again 5 s after a disconnect: its rejoin is unhooked first, so
                // that it signs on no agent of a later fixture.
                var disconnected = typeof(ElvoLixChannel).GetEvent("Disconnected");
                disconnected.RemoveEventHandler(Channel, Delegate.CreateDelegate(disconnected.EventHandlerType, Service,
                    typeof(ContentManagerService).GetMethod("ChannelOnDisconnected", BindingFlags.Instance | BindingFlags.NonPublic)));
                Channel.Disconnect();
            }
            if (Server != null) Server.Dispose();
            using (var baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            using (var urls = baseKey.CreateSubKey(ProductUrls + PaProducts.GetTargetEnvironmentName()))
            {
                urls.SetValue("ADCURL", _oldAdcUrl ?? string.Empty);
                baseKey.DeleteSubKeyTree(ContactsProductKey, false);
            }
        }

        /// <summary>A client folder with a matter folder of its own for each test, made on the service.</summary>
        public string NewMatter(string test)
        {
            var client = "Client " + test;
            Assert.Equal(201, Seed.Send("MKCOL", AdcFixture.DavUrl(client), (string)null).Item1);
            Assert.Equal(201, Seed.Send("MKCOL", AdcFixture.DavUrl(client + "/Matter"), (string)null).Item1);
            return client + "/Matter";
        }

        public string ResourcePath(string relative)
        {
            return Folders + @"\" + relative.Replace('/', '\\');
        }

        /// <summary>Lists the folders from the account's folder down to the given one, as a user opening them does.</summary>
        public FolderContentMetaData Browse(string relative)
        {
            var path = Folders;
            var listing = Service.GetFolderContentMetaData(path, FolderMetaDataRequest.CacheUsageOptions.DoNotCheckCache);
            foreach (var part in relative.Split('/'))
            {
                path += @"\" + part;
                listing = Service.GetFolderContentMetaData(path, FolderMetaDataRequest.CacheUsageOptions.DoNotCheckCache);
            }
            return listing;
        }

        /// <summary>
        /// Sends an IQ in the namespace with the payload to the namespace's authority (the agent) and
        /// returns its answer, or null when none came within the time.
        /// </summary>
        public IQ Ask(string ns, object payload, int seconds = 20)
        {
            var query = Channel.CreateQuery(ns, true);
            Payload.Set(payload, query);
            IQ answer = null;
            var answered = new ManualResetEventSlim();
            Channel.SendQuery(query, response => { answer = response as IQ; answered.Set(); });
            answered.Wait(TimeSpan.FromSeconds(seconds));
            return answer;
        }

        private List<ResourceMapper> Mappers(string ns, ResourceMapper.Types type)
        {
            var answer = Ask(ns, new ResourceMappingRequest(type), 5);
            return answer == null || answer.Type != IQType.result ? new List<ResourceMapper>() : Payload.Get<ResourceMappingResponse>(answer).Mappers ?? new List<ResourceMapper>();
        }

        /// <summary>A VCALENDAR with one hour-long event.</summary>
        public static string Event(string summary, DateTime startUtc)
        {
            return "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\nUID:" + Guid.NewGuid() + "@tests\r\nDTSTART:" + startUtc.ToString("yyyyMMdd'T'HHmmss'Z'") +
                   "\r\nDTEND:" + startUtc.AddHours(1).ToString("yyyyMMdd'T'HHmmss'Z'") + "\r\nSUMMARY:" + summary + "\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";
        }

        public string LocalFile(string name, string content)
        {
            var path = Path.Combine(DataDirectory, Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>The next final upload state the agent broadcast for the web path.</summary>
        public ProgressInformation.ProgressType UploadOutcome(string webPath, int seconds = 30)
        {
            var until = DateTime.Now.AddSeconds(seconds);
            Tuple<string, string, ProgressInformation.ProgressType> status;
            while (Uploads.TryTake(out status, until - DateTime.Now > TimeSpan.Zero ? until - DateTime.Now : TimeSpan.Zero))
            {
                if (string.Equals(status.Item2, webPath, StringComparison.OrdinalIgnoreCase) &&
                    (status.Item3 == ProgressInformation.ProgressType.Success || status.Item3 == ProgressInformation.ProgressType.Error))
                {
                    return status.Item3;
                }
            }

            throw new TimeoutException("no final upload state for " + webPath);
        }
    }
}
