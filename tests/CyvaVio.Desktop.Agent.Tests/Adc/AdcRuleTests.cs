using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.ADC.Cache;
using CyvaVio.Desktop.Agent.ADC.Files;
using CyvaVio.Desktop.Agent.Providers;
using MellaLor.JabberAgentService.ADC;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Signon;
using MellaLor.Utilities.Jabber.Messages;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CyvaVio.Desktop.Agent.Tests.Adc
{
    /// <summary>
    /// The rules and error paths of the ADC layer: how bodies are sent, re-authentication, refused
    /// writes, the sign-on join, and the queue rules kept in the agent's database.
    /// </summary>
    [Collection("Adc")]
    public class AdcRuleTests
    {
        private readonly AdcFixture _fixture;

        public AdcRuleTests(AdcFixture fixture)
        {
            _fixture = fixture;
        }

        private static WebServiceCallException CallException(Exception e)
        {
            for (; e != null; e = e.InnerException)
            {
                var found = e as WebServiceCallException;
                if (found != null) return found;
            }
            return null;
        }

        [Fact]
        public void APropfindBodyGoesOutWithItsLength()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            long length = -2;
            string body = null;
            var served = new Thread(() =>
            {
                var context = server.GetContext();
                length = context.Request.ContentLength64;
                body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.StatusCode = 207;
                context.Response.ContentLength64 = 0;
                context.Response.Close();
            });
            served.Start();

            WebServiceCallResponse received = null;
            new WebServiceCall { Url = "http://127.0.0.1:" + port + "/remote/dav/v1/folders", Method = "PROPFIND", ContentType = "text/xml", Async = false }
                .Send(r => received = r, new DAVWebServiceRequest("propfind", new DAVRequestParameter("allprop", null)));
            served.Join(10000);
            server.Close();

            Assert.Equal(207, (int)received.StatusCode);
            Assert.Contains("allprop", body);
            Assert.Equal(Encoding.UTF8.GetByteCount(body) + 3, length); // the UTF-8 writer's byte-order mark
        }

        [Fact]
        public void AnEndedSessionIsStartedAgainAndTheCallRetried()
        {
            var matter = _fixture.NewMatter();
            var requestsBefore = _fixture.TokenProvider.SignonRequests;
            _fixture.Seed.Send("POST", "/Stub/Sessions/End", (string)null);
            try
            {
                var response = AdcFixture.Wait(_fixture.Provider.GetMatters(new MattersRequest(@"\ADCTEST-caldavmatternames", false, false)));

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                Assert.Contains(response.Matters, m => m.ClientDisplayName == matter.Split('/')[0]);
                Assert.Equal(requestsBefore + 1, _fixture.TokenProvider.SignonRequests);
                Assert.True(_fixture.Provider.IsConnected);
            }
            finally
            {
                _fixture.Seed.StartSession(AdcFixture.SeedToken);
            }
        }

        [Fact]
        public void AnUploadOverAnExistingFileIsRefusedWithAConflict()
        {
            var matter = _fixture.NewMatter();
            _fixture.Seed.Send("PUT", AdcFixture.DavUrl(matter + "/taken.txt"), "first", "application/octet-stream");
            var local = Path.Combine(_fixture.DataDirectory, Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(local, "second");
            var target = _fixture.ResourcePath(matter + "/taken.txt");

            _fixture.Browse(matter);
            var validation = AdcFixture.WaitForError(_fixture.Provider.ValidateFileUpload(target, local, 6, FileAction.Upload, DuplicacteFileOption.None, KeepAnnotationsType.Unspecified));
            var failure = (DeferredValidationException)validation;
            Assert.Equal(FileValidationFailure.ValidationFailureReason.ConflictingResult, failure.Failure.ValidationFailureCode);
            Assert.Equal(409, failure.Failure.HttpStatusCode);

            var upload = AdcFixture.WaitForError(_fixture.Provider.UploadFile(local, local, target, null, DateTime.UtcNow, DateTime.UtcNow, DuplicacteFileOption.None));
            Assert.Equal(HttpStatusCode.Conflict, CallException(upload).Response.StatusCode);
            Assert.Equal("first", _fixture.Seed.Send("GET", AdcFixture.DavUrl(matter + "/taken.txt"), (string)null).Item2);

            Assert.True(AdcFixture.Wait(_fixture.Provider.UploadFile(local, local, target, null, DateTime.UtcNow, DateTime.UtcNow, DuplicacteFileOption.Replace)));
            Assert.Equal("second", _fixture.Seed.Send("GET", AdcFixture.DavUrl(matter + "/taken.txt"), (string)null).Item2);
        }

        private MellaLor.Utilities.ElvoLix.Contacts.ContactSendRequest Contact(string name, string email, string destination)
        {
            var source = Path.Combine(_fixture.DataDirectory, Guid.NewGuid().ToString("N") + ".vcf");
            File.WriteAllText(source, "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:" + name + "\r\nEMAIL:" + email + "\r\nEND:VCARD\r\n");
            return new MellaLor.Utilities.ElvoLix.Contacts.ContactSendRequest { Source = source, Destination = destination };
        }

        [Fact]
        public void AContactWithAnotherContactsAddressIsAnOverridableConflict()
        {
            Assert.True(AdcFixture.Wait(_fixture.Provider.UploadContact(Contact("Ann", "ann@example.com", @"\ADCTEST-contacts\ann.vcf"))));

            var refused = CallException(AdcFixture.WaitForError(_fixture.Provider.UploadContact(Contact("Ann Two", "ann@example.com", @"\ADCTEST-contacts\ann2.vcf"))));
            Assert.Equal(HttpStatusCode.Conflict, refused.Response.StatusCode);
            Assert.Contains("\"IsOverridableConflict\":true", refused.Response.GetResponseBodyString());

            var overriding = Contact("Ann Two", "ann@example.com", @"\ADCTEST-contacts\ann2.vcf");
            overriding.OverrideOptionalDuplicateCheck = true;
            Assert.True(AdcFixture.Wait(_fixture.Provider.UploadContact(overriding)));
        }

        [Fact]
        public void AContactWithAnInvalidAddressIsRefusedNamingTheField()
        {
            var refused = CallException(AdcFixture.WaitForError(_fixture.Provider.UploadContact(Contact("Bob", "not-an-address", @"\ADCTEST-contacts\bob.vcf"))));

            Assert.Equal(HttpStatusCode.Forbidden, refused.Response.StatusCode);
            Assert.Contains("not-an-address", refused.Message);
        }

        [Fact]
        public void TheFactoryKeepsTheClientGuidOfASignonWithoutAPropertyName()
        {
            ADCProducts.Add(_fixture.Product);
            var signon = AdcFixture.Signon(AdcFixture.AgentToken);
            signon.PrismGuidKey = string.Empty;
            var token = new SignonToken { SignonList = new SignonList { signon } };

            var providers = AdcFixture.Wait(ADCResourceProviderFactory.CreateCosiResourceProviders(new DeferredResult<SignonToken>(token), _fixture.TokenProvider)).ToList();

            Assert.Equal(AdcFixture.PrismGuid, providers.Single().ClientGuid);
        }

        private static string NewProfile()
        {
            var profile = "adc-tests-" + Guid.NewGuid().ToString("N");
            PaDatabase.InitDb(profile);
            return profile;
        }

        [Fact]
        public void AQueuedUploadBlocksAnotherUploadToTheSamePath()
        {
            var profile = NewProfile();
            const string webPath = @"\ADCTEST-folders\Client\Matter\queued.txt";
            var queued = Guid.NewGuid().ToString();
            using (var db = new PaDatabase())
            {
                db.UploadFiles.Add(new UploadFileInfo
                {
                    Guid = queued, LocalPath = "/tmp/queued.txt", WebPath = webPath, EndPointPath = webPath,
                    Status = (int)ProgressInformation.ProgressType.Queued
                });
                db.SaveChanges();
            }

            PersistentQueue.Start(new CentralSignon(), log4net.LogManager.GetLogger(typeof(AdcRuleTests)));
            try
            {
                var request = new UploadValidationRequest("/tmp/other.txt", webPath, DuplicacteFileOption.None, KeepAnnotationsType.Unspecified, true,
                                                          FileAction.Upload, false, false, "", "", "");
                var result = AdcFixture.Wait(new ValidateUploadProcessor(request, _fixture.Provider).Process());

                Assert.Equal(FileValidationFailure.ValidationFailureReason.ConflictInPersistentQueue, result.Response.ValidateFailure.ValidationFailureCode);
            }
            finally
            {
                // The queue keeps its database context for the process: the row is cancelled through
                // it, so the agent of a later test does not find it tracked under a reused key.
                FileUploadProgressHandler cancelled = item => { };
                PersistentQueue.FileUploadStatusChanged += cancelled;
                PersistentQueue.RemoveItemsFromQueue(new List<string> { queued });
                PersistentQueue.FileUploadStatusChanged -= cancelled;
                PersistentQueue.Stop();
                SQLiteConnection.ClearAllPools();
                try { Directory.Delete(Path.Combine(FolderLocations.AppDataFolder, profile), true); } catch (IOException) { }
            }
        }

        [Fact]
        public void AnAggregatorTakesAConnectedAccountOnce_AndWithoutAnAccountForARequestAnswersAFailure()
        {
            // Before its accounts are added, or after a sign-off cleared them.
            var aggregator = new ADCProductConnectionAggregator(AdcFixture.ProductId);
            AdcFixture.WaitForError(aggregator.GetFolderMetaData(new FolderMetaDataRequest(_fixture.Folders, FolderMetaDataRequest.CacheUsageOptions.Prefer, FolderMetaDataRequest.DepthTypes.One)));
            AdcFixture.WaitForError(aggregator.RenameFile(new FileRenameRequest { SourceFile = _fixture.ResourcePath("a.txt"), NewFileName = "b.txt" }));
            AdcFixture.WaitForError(aggregator.GetMatters(new MattersRequest(@"\ADCTEST-caldavmatternames", false, false) { ClientId = AdcFixture.PrismGuid }));

            // An account of its own, as the aggregator culls the collections of the accounts it takes.
            var account = new ADCResourcePathMapper(new ADCResourceCache(new ADCProductConnection(_fixture.Product, _fixture.Registration(AdcFixture.AgentToken), _fixture.TokenProvider)));
            Assert.True(AdcFixture.Wait(account.Connect(_fixture.TokenProvider)));
            AgentFixture.WaitFor(() => account.CurrentCollections != null, 10);
            var client = _fixture.NewMatter().Split('/')[0];
            aggregator.Add(account);
            var matters = AdcFixture.Wait(aggregator.GetMatters(new MattersRequest(@"\ADCTEST-caldavmatternames", false, false)));
            Assert.Single(matters.Matters, m => m.ClientDisplayName == client);
            account.Disconnect(true);
        }

        [Fact]
        public void StartingTheFolderQueueClearsLeftoversWhileFoldersAreQueued()
        {
            var profile = NewProfile();
            using (var db = new PaDatabase())
            {
                db.FolderQueue.Add(new FolderQueueItem { Guid = "queued", LocalPath = "/tmp/a", WebPath = @"\ADCTEST-folders\a", ProgressStatus = (int)ProgressInformation.ProgressType.AvailableToUpload });
                db.FolderQueue.Add(new FolderQueueItem { Guid = "failed", LocalPath = "/tmp/b", WebPath = @"\ADCTEST-folders\b", ProgressStatus = (int)ProgressInformation.ProgressType.Error });
                db.FolderQueue.Add(new FolderQueueItem { Guid = "cut-off", LocalPath = "/tmp/c", WebPath = @"\ADCTEST-folders\c", ProgressStatus = (int)ProgressInformation.ProgressType.Creating });
                db.SaveChanges();
            }

            FolderTreeCreator.Start(new CentralSignon(), log4net.LogManager.GetLogger(typeof(AdcRuleTests)));
            try
            {
                using (var db = new PaDatabase())
                {
                    var left = db.FolderQueue.Select(r => r.Guid).ToList();
                    Assert.DoesNotContain("failed", left);
                    Assert.DoesNotContain("cut-off", left);
                }
            }
            finally
            {
                FolderTreeCreator.Stop();
                SQLiteConnection.ClearAllPools();
                try { Directory.Delete(Path.Combine(FolderLocations.AppDataFolder, profile), true); } catch (IOException) { }
            }
        }
    }
}
