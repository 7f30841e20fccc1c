using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.Services;
using Xunit;
using static CyvaVio.Desktop.Agent.Tests.Adc.AdcFixture;

namespace CyvaVio.Desktop.Agent.Tests
{
    /// <summary>
    /// The agent's file and folder jobs asked through its IQ processors over the bus, by a 009
    /// ContentManagerService, against the web-service stand-in.
    /// </summary>
    [Collection("AgentWeb")]
    public class AgentWebFileTests
    {
        private readonly AgentWebFixture _fixture;

        public AgentWebFileTests(AgentWebFixture fixture)
        {
            _fixture = fixture;
        }

        private string Stored(string relative)
        {
            var stored = _fixture.Seed.Send("GET", DavUrl(relative), (string)null);
            return stored.Item1 == 200 ? stored.Item2 : null;
        }

        private static FileMoveRequest Request(FileAction action, string source, string destination, DuplicacteFileOption duplicate = DuplicacteFileOption.None)
        {
            return new FileMoveRequest
            {
                Action = action, Type = IOTypes.File, Source = source, Destination = destination, CreationDate = DateTime.Now,
                DuplicateAction = duplicate, UploadSnapshotAction = UploadSnapshotAction.KeepFileAfterSnapshot
            };
        }

        [Fact]
        public void Browse_ListsTheFolderTreeDownToTheMattersFoldersAndFiles()
        {
            var matter = _fixture.NewMatter("Browse");
            _fixture.Seed.Send("MKCOL", DavUrl(matter + "/Letters"), (string)null);
            _fixture.Seed.Send("PUT", DavUrl(matter + "/brief.txt"), "hello", "application/octet-stream");

            var listing = _fixture.Browse(matter);

            Assert.Equal(new[] { "Letters" }, listing.Folders.Select(f => f.Name));
            Assert.Equal(new[] { "brief.txt" }, listing.Files.Select(f => f.Name));
            Assert.Equal(5, listing.Files.Single().Size);
        }

        [Fact]
        public void Upload_GoesThroughThePersistentQueueAndTheFileIsListed()
        {
            var matter = _fixture.NewMatter("Upload");
            var destination = _fixture.ResourcePath(matter + "/memo.txt");
            _fixture.Browse(matter);

            _fixture.Service.SendFiles(new List<FileMoveRequest> { Request(FileAction.Upload, _fixture.LocalFile("memo.txt", "memo body"), destination) }, false);

            Assert.Equal(ProgressInformation.ProgressType.Success, _fixture.UploadOutcome(destination));
            Assert.Equal("memo body", Stored(matter + "/memo.txt"));
            Assert.Contains("memo.txt", _fixture.Browse(matter).Files.Select(f => f.Name));
        }

        [Fact]
        public void Download_WritesTheServicesFile()
        {
            var matter = _fixture.NewMatter("Download");
            _fixture.Seed.Send("PUT", DavUrl(matter + "/deed.txt"), "the deed", "application/octet-stream");
            var destination = Path.Combine(_fixture.DataDirectory, Guid.NewGuid().ToString("N"), "deed.txt");
            _fixture.Browse(matter);

            _fixture.Service.GetFileFromServer(new FileDownloadRequest { Source = _fixture.ResourcePath(matter + "/deed.txt"), Destination = destination });

            Assert.Equal("the deed", File.ReadAllText(destination));
        }

        [Fact]
        public void Download_IntoTheProductsFolder_IsNotTakenForALocalChangeAndUploaded()
        {
            var client = "Client Local " + Guid.NewGuid().ToString("N").Substring(0, 8);
            Assert.Equal(201, _fixture.Seed.Send("MKCOL", DavUrl(client), (string)null).Item1);
            Assert.Equal(201, _fixture.Seed.Send("MKCOL", DavUrl(client + "/Matter"), (string)null).Item1);
            _fixture.Seed.Send("PUT", DavUrl(client + "/Matter/deed.txt"), "the deed", "application/octet-stream");
            _fixture.Browse(client + "/Matter");
            // The folder the agent's file system monitor watches: the product's local folder.
            var local = Path.Combine(MellaLor.Utilities.NamespaceExtensions.Constants.RootPathBase,
                _fixture.Service.FolderResourceMappers.Single(m => m.ProductFamily == PaProductFamily.Orion).LocalDisplayName, client);
            var destination = Path.Combine(local, "Matter", "deed.txt");
            try
            {
                _fixture.Service.GetFileFromServer(new FileDownloadRequest { Source = _fixture.ResourcePath(client + "/Matter/deed.txt"), Destination = destination });
                Assert.Equal("the deed", File.ReadAllText(destination));

                // The monitor takes up a changed file 5 s after its last event.
                var until = DateTime.Now.AddSeconds(15);
                while (DateTime.Now < until && !_fixture.Uploads.Any(u => u.Item1 == destination)) System.Threading.Thread.Sleep(200);
                Assert.DoesNotContain(_fixture.Uploads, u => u.Item1 == destination);
            }
            finally
            {
                try { Directory.Delete(local, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void Rename_GivesTheFileItsNewName()
        {
            var matter = _fixture.NewMatter("Rename");
            _fixture.Seed.Send("PUT", DavUrl(matter + "/draft.txt"), "v1", "application/octet-stream");
            _fixture.Browse(matter);

            Assert.True(_fixture.Service.RenameFile(new FilePaths(_fixture.ResourcePath(matter + "/draft.txt"), Path.Combine(_fixture.DataDirectory, "draft.txt")), "final.txt", false));

            Assert.Null(Stored(matter + "/draft.txt"));
            Assert.Equal("v1", Stored(matter + "/final.txt"));
        }

        [Fact]
        public void Move_TakesTheFileToAnotherFolderThroughTheQueue()
        {
            var matter = _fixture.NewMatter("Move");
            _fixture.Seed.Send("MKCOL", DavUrl(matter + "/Archive"), (string)null);
            _fixture.Seed.Send("PUT", DavUrl(matter + "/note.txt"), "note", "application/octet-stream");
            _fixture.Browse(matter + "/Archive");
            var destination = _fixture.ResourcePath(matter + "/Archive/note.txt");

            _fixture.Service.SendFiles(new List<FileMoveRequest> { Request(FileAction.Move, _fixture.ResourcePath(matter + "/note.txt"), destination) }, false);

            Assert.Equal(ProgressInformation.ProgressType.Success, _fixture.UploadOutcome(destination));
            Assert.Null(Stored(matter + "/note.txt"));
            Assert.Equal("note", Stored(matter + "/Archive/note.txt"));
        }

        [Fact]
        public void Delete_RemovesTheFileFromTheService()
        {
            var matter = _fixture.NewMatter("Delete");
            _fixture.Seed.Send("PUT", DavUrl(matter + "/old.txt"), "old", "application/octet-stream");
            _fixture.Browse(matter);

            var response = _fixture.Service.DeleteFiles(new List<FilePaths> { new FilePaths(_fixture.ResourcePath(matter + "/old.txt"), Path.Combine(_fixture.DataDirectory, "old.txt")) });

            Assert.NotNull(response);
            Assert.Null(Stored(matter + "/old.txt"));
            Assert.DoesNotContain("old.txt", _fixture.Browse(matter).Files.Select(f => f.Name));
        }

        [Fact]
        public void AnUploadOverAnExistingFile_IsAConflictAndTheQueuedUploadFails()
        {
            var matter = _fixture.NewMatter("Conflict");
            _fixture.Seed.Send("PUT", DavUrl(matter + "/taken.txt"), "first", "application/octet-stream");
            var destination = _fixture.ResourcePath(matter + "/taken.txt");
            var local = _fixture.LocalFile("taken.txt", "second");
            _fixture.Browse(matter);

            var answer = _fixture.Ask(ContentManagerService.FilesNamespace, new UploadValidationRequest(local, destination, DuplicacteFileOption.None,
                KeepAnnotationsType.Unspecified, false, FileAction.Upload, false, false, "", "", ""));
            Assert.Equal(jabber.protocol.client.IQType.result, answer.Type);
            var validation = Payload.Get<UploadValidationResponse>(answer);
            Assert.True(validation.ThereWasAValidationError);
            Assert.Equal(FileValidationFailure.ValidationFailureReason.ConflictingResult, validation.ValidateFailure.ValidationFailureCode);
            Assert.Equal(409, validation.ValidateFailure.HttpStatusCode);

            _fixture.Service.SendFiles(new List<FileMoveRequest> { Request(FileAction.Upload, local, destination) }, false);
            Assert.Equal(ProgressInformation.ProgressType.Error, _fixture.UploadOutcome(destination));
            Assert.Equal("first", Stored(matter + "/taken.txt"));
        }

        [Fact]
        public void AnEndedSession_IsStartedAgainWithNewSignOnDataAndTheQueryAnswered()
        {
            var matter = _fixture.NewMatter("Reauth");
            var requestsBefore = _fixture.SignonRequests;
            ConnectionStatus ignored;
            while (_fixture.Statuses.TryTake(out ignored)) { }
            _fixture.Seed.Send("POST", "/Stub/Sessions/End", (string)null);
            try
            {
                var listing = _fixture.Browse(matter.Split('/')[0]);

                Assert.Contains("Matter", listing.Folders.Select(f => f.Name));
                Assert.True(_fixture.SignonRequests > requestsBefore, "the agent did not ask for sign-on data again");
                // Its clients hear it connecting while it asks for sign-on data, then connected again.
                AgentFixture.WaitFor(() => _fixture.Statuses.Contains(ConnectionStatus.Connecting) && _fixture.Statuses.Last() == ConnectionStatus.Connected, 10);
                var state = Payload.Get<IsSignedOnResponse>(_fixture.Ask(ContentManagerService.NotificationNamespace, new IsSignedOnRequest()));
                Assert.True(state.IsSignedOn);
            }
            finally
            {
                _fixture.Seed.StartSession(AgentWebFixture.SeedToken);
            }
        }

        [Fact]
        public void AFailedUploadThatMovedTheFile_PutsTheFileBackWhereItWas()
        {
            var matter = _fixture.NewMatter("MoveBack");
            _fixture.Seed.Send("PUT", DavUrl(matter + "/taken.txt"), "first", "application/octet-stream");
            var destination = _fixture.ResourcePath(matter + "/taken.txt");
            var local = _fixture.LocalFile("taken.txt", "second");
            _fixture.Browse(matter);

            var upload = Request(FileAction.Upload, local, destination);
            upload.UploadSnapshotAction = UploadSnapshotAction.Move;
            _fixture.Service.SendFiles(new List<FileMoveRequest> { upload }, false);

            Assert.Equal(ProgressInformation.ProgressType.Error, _fixture.UploadOutcome(destination));
            Assert.Equal("second", File.ReadAllText(local));
        }
    }

    /// <summary>Contacts, timers and the calendar through the agent's IQ processors.</summary>
    [Collection("AgentWeb")]
    public class AgentWebItemTests
    {
        private readonly AgentWebFixture _fixture;

        public AgentWebItemTests(AgentWebFixture fixture)
        {
            _fixture = fixture;
        }

        private string[] Cards()
        {
            DateTime timestamp;
            return _fixture.Service.GetContactsData(null, ContactTypes.Both, out timestamp).Select(c => c.Data).ToArray();
        }

        [Fact]
        public void Contacts_AreUploadedGotAndDeleted()
        {
            var contacts = _fixture.Service.ContactResourceMappers.Single().UID;
            var card = "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Jane Roe\r\nEMAIL:jane.roe@example.com\r\nEND:VCARD\r\n";
            var destination = contacts + @"\jane.vcf";

            var sent = _fixture.Service.SendContactToServer(new List<ContactSendRequest> { new ContactSendRequest { Source = _fixture.LocalFile("jane.vcf", card), Destination = destination } });

            Assert.Contains("\"Id\"", sent.Single().ResponseData);
            Assert.Contains(Cards(), c => c.Contains("FN:Jane Roe"));

            _fixture.Service.DeleteContacts(new List<string> { destination });
            Assert.DoesNotContain(Cards(), c => c.Contains("FN:Jane Roe"));
        }

        [Fact]
        public void Timers_AreCreatedListedAndDeleted()
        {
            var created = _fixture.Service.CreateNewTimer(PaProductFamily.Orion);
            Assert.False(string.IsNullOrEmpty(created.TimerId));

            Assert.Contains(_fixture.Service.GetAllTimers().List, t => t.TimerId == created.TimerId);

            _fixture.Service.DeleteTimer(created.TimerId, PaProductFamily.Orion);
            Assert.DoesNotContain(_fixture.Service.GetAllTimers().List, t => t.TimerId == created.TimerId);
        }

        [Fact]
        public void Calendar_HoldsTheRangeLoadedAtSignOnAndTheChangesAfterAnEventIsCreated()
        {
            var caldav = _fixture.Service.CalDavResourceMappers.First(m => m.ProductFamily == PaProductFamily.Orion).UID;
            var start = DateTime.UtcNow.Date.AddDays(3).AddHours(9);

            // Loaded by the range requests the agent starts when it signs on.
            AgentFixture.WaitFor(() => Calendar(caldav).Contains("SUMMARY:" + AgentWebFixture.KickOff), 20);

            // Made on the web meanwhile: the agent learns of it from the changes it asks for after an upload.
            _fixture.Seed.Send("POST", "/remote/dav/v1/caldav", AgentWebFixture.Event("Made on the web", start.AddDays(1)), "text/calendar");
            var changed = new System.Collections.Concurrent.BlockingCollection<CalendarDataChange>();
            CalendarDataChangedEventHandler onChange = change => changed.Add(change);
            _fixture.Service.CalendarDataChanged += onChange;
            try
            {
                var sent = _fixture.Service.SendCalDavItem(caldav, AgentWebFixture.Event("Hearing", start), false, AgentWebFixture.ClientGuid);
                Assert.False(string.IsNullOrEmpty(sent.XUid));

                CalendarDataChange change;
                Assert.True(changed.TryTake(out change, TimeSpan.FromSeconds(20)), "no calendar change was broadcast");
                Assert.Equal(AgentWebFixture.ClientGuid, change.FolderId);
                AgentFixture.WaitFor(() => Calendar(caldav).Contains("SUMMARY:Made on the web"), 20);
                var calendar = Calendar(caldav);
                Assert.Contains("SUMMARY:Hearing", calendar);
                Assert.Contains("X-UID:" + sent.XUid, calendar);
            }
            finally
            {
                _fixture.Service.CalendarDataChanged -= onChange;
            }
        }

        [Fact]
        public void RecentMatters_ComeFromTheRecentsCollection()
        {
            var matter = _fixture.NewMatter("Recent");

            var recent = _fixture.Service.GetRecentMatters(PaProductFamily.Orion, 100);

            Assert.Contains(recent, m => m.MatterURL.EndsWith(DavUrl(matter)));
        }

        [Fact]
        public void SupportedFileTypes_ComeFromTheFileTypesCollection()
        {
            // .txt stays allowed: the other tests upload .txt files to this account.
            foreach (var extension in new[] { "txt", "pdf" })
            {
                Assert.Equal(201, _fixture.Seed.Send("POST", "/remote/dav/v1/fileTypes", "<FileType><Extension>" + extension + "</Extension></FileType>", "application/xml").Item1);
            }

            var types = _fixture.Service.GetSupportedFileTypes(PaProductFamily.Orion, AgentWebFixture.ClientGuid);

            Assert.Contains(types, t => t.FileExtension == ".pdf");
        }

        [Fact]
        public void Categories_ComeFromTheCategoriesCollection()
        {
            Assert.Equal(201, _fixture.Seed.Send("POST", "/remote/dav/v1/categories", "<Category><Name>Court date</Name><Color>Red</Color></Category>", "application/xml").Item1);

            // Asked of ORION, whose aggregator merges its accounts' categories.
            var categories = _fixture.Service.GetCategories(PaProductFamily.Orion);

            Assert.Contains(categories, c => c.Name == "Court date");
        }

        private string Calendar(string caldav)
        {
            var response = _fixture.Service.GetCalendarItems(caldav, false, AgentWebFixture.ClientGuid, new string[0]);
            Assert.Equal(200, response.StatusCode);
            return response.ResponseString;
        }
    }
}
