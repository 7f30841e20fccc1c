using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using MellaLor.Utilities.Services;
using Xunit;

namespace CyvaVio.Desktop.Agent.Tests.Adc
{
    /// <summary>
    /// One test per web-service job, through the agent's ADC code (path mapper, cache and
    /// ADCProductConnection) against the stand-in service.
    /// </summary>
    [Collection("Adc")]
    public class AdcJobTests
    {
        private readonly AdcFixture _fixture;

        public AdcJobTests(AdcFixture fixture)
        {
            _fixture = fixture;
        }

        private string LocalFile(string name, string content)
        {
            var path = Path.Combine(_fixture.DataDirectory, Guid.NewGuid().ToString("N"), name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void Connect_StartsASessionNamedAfterTheFirmAndReadsTheCollections()
        {
            Assert.True(_fixture.Provider.IsConnected);
            Assert.Equal(AdcFixture.Firm, _fixture.Provider.Name);
            Assert.Contains(_fixture.Provider.CurrentCollections, c => c.UID == _fixture.Folders && c.Uri == "/remote/dav/v1/folders");
            Assert.Contains(_fixture.Provider.CurrentCollections, c => c.CollectionType == CyvaVio.Desktop.Agent.ADC.ADCCollection.ADCCollectionType.CalendarEvents);
        }

        [Fact]
        public void FolderListing_ShowsTheFoldersAndFilesOfAMatter()
        {
            var matter = _fixture.NewMatter();
            _fixture.Seed.Send("MKCOL", AdcFixture.DavUrl(matter + "/Letters"), (string)null);
            _fixture.Seed.Send("PUT", AdcFixture.DavUrl(matter + "/brief.txt"), "hello", "application/octet-stream");

            var set = _fixture.Browse(matter);

            var file = set.Resources.Single(r => r.DisplayName == "brief.txt");
            Assert.False(file.IsCollection);
            Assert.Equal(MetaDataTypes.StdFile, file.MetaDataType);
            Assert.Equal("5", file.Properties.PropOrNull("getcontentlength"));
            Assert.Equal(_fixture.ResourcePath(matter + "/brief.txt"), file.Path);
            var folder = set.Resources.Single(r => r.DisplayName == "Letters");
            Assert.True(folder.IsCollection);
            Assert.Equal(MetaDataTypes.Subfolder, folder.MetaDataType);
            Assert.Contains(set.Resources, r => r.DisplayName == "Matter" && r.MetaDataType == MetaDataTypes.Matter);
        }

        [Fact]
        public void Upload_StoresTheFileWithItsOriginalDates()
        {
            var matter = _fixture.NewMatter();
            var local = LocalFile("memo.txt", "memo body");
            var created = new DateTime(2021, 3, 4, 5, 6, 7, DateTimeKind.Utc);
            var modified = new DateTime(2022, 8, 9, 10, 11, 12, DateTimeKind.Utc);

            _fixture.Browse(matter);
            Assert.True(AdcFixture.Wait(_fixture.Provider.UploadFile(local, local, _fixture.ResourcePath(matter + "/memo.txt"), null, created, modified, DuplicacteFileOption.None)));

            var stored = _fixture.Seed.Send("GET", AdcFixture.DavUrl(matter + "/memo.txt"), (string)null);
            Assert.Equal(200, stored.Item1);
            Assert.Equal("memo body", stored.Item2);
            Assert.Equal(modified, DateTime.Parse(stored.Item3["X-OriginalModificationDate"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal));
            Assert.Equal(created, DateTime.Parse(stored.Item3["X-OriginalCreationDate"], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal));
        }

        [Fact]
        public void Download_WritesTheFileWithTheServiceModificationTime()
        {
            var matter = _fixture.NewMatter();
            _fixture.Seed.Send("PUT", AdcFixture.DavUrl(matter + "/deed.txt"), Encoding.UTF8.GetBytes("the deed"), "application/octet-stream",
                new System.Collections.Generic.Dictionary<string, string> { { "X-OriginalModificationDate", "2020-01-02T03:04:05Z" } });
            var destination = Path.Combine(_fixture.DataDirectory, Guid.NewGuid().ToString("N"), "deed.txt");

            _fixture.Browse(matter);
            var response = AdcFixture.Wait(_fixture.Provider.DownloadFile(new FileDownloadRequest { Source = _fixture.ResourcePath(matter + "/deed.txt"), Destination = destination }));

            Assert.True(response.IsSuccess);
            Assert.Equal("the deed", File.ReadAllText(destination));
            Assert.Equal(new DateTime(2020, 1, 2, 3, 4, 5, DateTimeKind.Utc), File.GetLastWriteTimeUtc(destination));
        }

        [Fact]
        public void Rename_MovesTheFileToItsNewName()
        {
            var matter = _fixture.NewMatter();
            _fixture.Seed.Send("PUT", AdcFixture.DavUrl(matter + "/draft.txt"), "v1", "application/octet-stream");

            _fixture.Browse(matter);
            var response = AdcFixture.Wait(_fixture.Provider.RenameFile(new FileRenameRequest { SourceFile = _fixture.ResourcePath(matter + "/draft.txt"), NewFileName = "final.txt" }));

            Assert.True(response.IsSuccess);
            Assert.Equal(404, _fixture.Seed.Send("GET", AdcFixture.DavUrl(matter + "/draft.txt"), (string)null).Item1);
            Assert.Equal("v1", _fixture.Seed.Send("GET", AdcFixture.DavUrl(matter + "/final.txt"), (string)null).Item2);
        }

        [Fact]
        public void Delete_RemovesTheFileFromTheService()
        {
            var matter = _fixture.NewMatter();
            _fixture.Seed.Send("PUT", AdcFixture.DavUrl(matter + "/old.txt"), "old", "application/octet-stream");

            _fixture.Browse(matter);
            Assert.True(AdcFixture.Wait(_fixture.Provider.DeleteFile(new FilePaths(_fixture.ResourcePath(matter + "/old.txt"), Path.Combine(_fixture.DataDirectory, "old.txt")))));

            Assert.Equal(404, _fixture.Seed.Send("GET", AdcFixture.DavUrl(matter + "/old.txt"), (string)null).Item1);
        }

        [Fact]
        public void Contacts_AreUploadedListedAndDeleted()
        {
            var card = "BEGIN:VCARD\r\nVERSION:3.0\r\nFN:Jane Roe\r\nEMAIL:jane.roe@example.com\r\nEND:VCARD\r\n";
            var request = new ContactSendRequest { Source = LocalFile("jane.vcf", card), Destination = @"\ADCTEST-contacts\jane.vcf" };

            Assert.True(AdcFixture.Wait(_fixture.Provider.UploadContact(request)));
            Assert.Contains("\"Id\"", request.ResponseData);

            var listed = AdcFixture.Wait(_fixture.Provider.GetContacts(new ContactsGetRequest { Path = @"\ADCTEST-contacts", ContactType = ContactTypes.Both }));
            Assert.Contains(listed.VCFDatas, v => v.Data.Contains("FN:Jane Roe"));

            Assert.True(AdcFixture.Wait(_fixture.Provider.DeleteContact(@"\ADCTEST-contacts\jane.vcf")));
            var after = AdcFixture.Wait(_fixture.Provider.GetContacts(new ContactsGetRequest { Path = @"\ADCTEST-contacts", ContactType = ContactTypes.Both }));
            Assert.DoesNotContain(after.VCFDatas, v => v.Data.Contains("FN:Jane Roe"));
        }

        [Fact]
        public void CalendarEvent_IsSentListedInItsRangeAndItsDeletionShowsInTheChanges()
        {
            var calendar = "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nBEGIN:VEVENT\r\nUID:hearing-1\r\nDTSTART:20300105T100000Z\r\nDTEND:20300105T110000Z\r\nSUMMARY:Hearing\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";

            var sent = AdcFixture.Wait(_fixture.Provider.UploadCalDavItem(new CalDavSendRequest(@"\ADCTEST-caldav", calendar, false)));
            Assert.False(string.IsNullOrEmpty(sent.XUid));
            Assert.False(string.IsNullOrEmpty(sent.Id));

            var range = ReadEvents(_fixture.Provider.GetCalendarEventsByDate(new CalDavEventsByDateRequest
            {
                ResourcePath = @"\ADCTEST-calendarEvents",
                StartDate = new CalendarRequestDate(new DateTime(2030, 1, 1)),
                EndDate = new CalendarRequestDate(new DateTime(2030, 1, 31))
            }), r => r.ResponseStream, r => r.StatusCode);
            Assert.Contains("X-UID:" + sent.XUid, range);
            Assert.Contains("SUMMARY:Hearing", range);

            var since = DateTime.UtcNow.AddSeconds(-1);
            var vcal = "BEGIN:VCALENDAR\r\nBEGIN:VEVENT\r\nX-UID:" + sent.XUid + "\r\nEND:VEVENT\r\nEND:VCALENDAR\r\n";
            Assert.True(AdcFixture.Wait(_fixture.Provider.DeleteCalDavItem(new CalDavFilePaths(@"\ADCTEST-caldav", vcal))));

            var changes = ReadEvents(_fixture.Provider.GetCalendarEventsDelta(new CalDavEventsDeltaRequest
            {
                ResourcePath = @"\ADCTEST-calendarEvents",
                StartDate = new CalendarRequestDate(new DateTime(2030, 1, 1)),
                EndDate = new CalendarRequestDate(new DateTime(2030, 1, 31)),
                LastModifiedDateTime = since.ToString("o")
            }), r => r.ResponseStream, r => r.StatusCode);
            Assert.Contains("X-UID:" + sent.XUid, changes);
            Assert.Contains("X-ISDELETED:true", changes);
        }

        /// <summary>The calendar answer's stream is read inside the callback, as the agent's cache does (the response closes after it).</summary>
        private static string ReadEvents<T>(Deferred<T> deferred, Func<T, Stream> stream, Func<T, HttpStatusCode> status)
        {
            string text = null;
            var done = new ManualResetEventSlim();
            deferred.AddBoth(r =>
            {
                if (!r.IsError && status(r.Data) == HttpStatusCode.OK)
                {
                    text = new StreamReader(stream(r.Data)).ReadToEnd();
                }
                done.Set();
                return r;
            });
            Assert.True(done.Wait(TimeSpan.FromSeconds(30)));
            Assert.NotNull(text);
            return text;
        }

        [Fact]
        public void Matters_ListTheMatterFoldersWithTheirClients()
        {
            var matter = _fixture.NewMatter();
            var client = matter.Split('/')[0];

            var response = AdcFixture.Wait(_fixture.Provider.GetMatters(new MattersRequest(@"\ADCTEST-caldavmatternames", false, false)));

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var found = response.Matters.Single(m => m.ClientDisplayName == client);
            Assert.Equal("Matter", found.Name);
            Assert.Equal(_fixture.Server.BaseUrl + AdcFixture.DavUrl(matter), found.MatterURL);
            Assert.False(found.IsClosed);
        }

        [Fact]
        public void Timers_AreCreatedListedPausedAndDeleted()
        {
            const string timeAndBilling = @"\ADCTEST-timeAndBilling";

            var created = AdcFixture.Wait(_fixture.Provider.CreateNewTimer(new CreateNewTimerRequest(timeAndBilling) { RecordedDate = DateTime.UtcNow, Action = "Play" }));
            Assert.Equal(HttpStatusCode.Created, created.StatusCode);
            var id = created.Timer.TimerId;
            Assert.False(string.IsNullOrEmpty(id));

            var listed = AdcFixture.Wait(_fixture.Provider.GetAllTimers(timeAndBilling + @"\timers"));
            Assert.Equal("false", listed.List.Single(t => t.TimerId == id).Paused);

            var updated = AdcFixture.Wait(_fixture.Provider.UpdateTimers(new UpdateTimersRequest
            {
                ResourcePath = timeAndBilling,
                TimerList = new TimerDataList { new TimerData { TimerId = id, Action = "Pause", EndDateTime = DateTime.UtcNow.AddMinutes(2) } }
            }));
            Assert.Equal(200, updated.ResultList.Single().HttpCode);
            var paused = AdcFixture.Wait(_fixture.Provider.GetAllTimers(timeAndBilling + @"\timers")).List.Single(t => t.TimerId == id);
            Assert.Equal("true", paused.Paused);
            Assert.True(paused.ElapsedDuration >= 119, "elapsed " + paused.ElapsedDuration);

            var deleted = AdcFixture.Wait(_fixture.Provider.DeleteTimer(new DeleteTimerRequest { ResourcePath = timeAndBilling, TimerId = id }));
            Assert.Equal(HttpStatusCode.NoContent, deleted.StatusCode);
            Assert.DoesNotContain(AdcFixture.Wait(_fixture.Provider.GetAllTimers(timeAndBilling + @"\timers")).List, t => t.TimerId == id);
        }
    }
}
