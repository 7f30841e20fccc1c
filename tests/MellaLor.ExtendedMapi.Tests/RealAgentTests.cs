using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using MapiHost;
using MellaLor.Tests.Shared;
using MellaLor.Utilities.ElvoLix.Signon;
using MellaLor.Utilities.Services;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

// The store stays in the room for the whole run: the stand-in agent's tests first, then the real
// agent's (which, once started, stays for the rest of the process).
[assembly: TestCollectionOrderer("MellaLor.ExtendedMapi.Tests.RealAgentLast", "MellaLor.ExtendedMapi.Tests")]

namespace MellaLor.ExtendedMapi.Tests
{
    public class RealAgentLast : ITestCollectionOrderer
    {
        public IEnumerable<ITestCollection> OrderTestCollections(IEnumerable<ITestCollection> testCollections)
        {
            return testCollections.OrderBy(c => c.DisplayName == "RealAgent" ? 1 : 0).ThenBy(c => c.DisplayName);
        }
    }

    [CollectionDefinition("RealAgent")]
    public class RealAgentCollection : ICollectionFixture<RealAgentFixture>
    {
    }

    /// <summary>
    /// The whole chain on the tests' bus: the web-service stand-in (stubs/AdcServer) at the ADCURL of
    /// the seed's installed product ORION, holding a client/matter folder and a calendar event; the agent (011)
    /// started in this process, signed on by a uidisplay authority answered here as the tray answers
    /// it; and the MAPI store opened by the host example's provider side.
    /// </summary>
    public sealed class RealAgentFixture : IDisposable
    {
        public const string Token = "e2e-token";
        // Within the months the agent keeps in its calendar cache.
        public static readonly DateTime HearingStart = DateTime.UtcNow.Date.AddDays(7).AddHours(14);

        private readonly ContentManagerService _tray;
        private readonly CookieContainer _cookies = new CookieContainer();

        public RealAgentFixture()
        {
            TestEnv.Init();
            TestEnv.StartBus();
            Server = new AdcServer.AdcService(TestEnv.AdcPort, Path.Combine(TestEnv.Root, "adc"));
            Server.Start();

            // A client folder with a matter, and an event on the firm's calendar, made through the service.
            Assert.Equal(200, Send("POST", "/Remote/Session/v1/Start", "{\"SignonToken\":\"" + Token + "\",\"SoftwareVersion\":\"1.0\"}", "application/json"));
            Assert.Equal(201, Send("MKCOL", "/remote/dav/v1/folders/Acme", null));
            Assert.Equal(201, Send("MKCOL", "/remote/dav/v1/folders/Acme/Lease", null));
            Assert.Equal(201, Send("POST", "/remote/dav/v1/calendarEvents", StoreFixture.Ics("Lease hearing", HearingStart, HearingStart.AddHours(2), "LOCATION:Court 3")));

            // The store keeps the calendar mapping of the first agent it met (ContentManager): the
            // stand-in agent's tests ran before on this bus, so the store meets this agent as new.
            var manager = typeof(ProductConnection).GetField("_contentManager", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            if (manager != null)
                manager.GetType().GetField("_mapper", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(manager, null);

            _tray = RealAgent.SignOnAuthority(() => new[] { new Signon { GenericProduct = "ORION", RegistrationKey = "registration-1", SignonToken = Token, PrismGuidKey = "PrismGuid", PrismGuid = "5c1d2e3f-4a5b-4c6d-8e7f-90a1b2c3d4e5" } });
            RealAgent.Call("AgentStart");

            Provider = new NativeProvider();
            Provider.Open("DAV");
            LocalBus.WaitFor(() => Folder() != null, 60, "the agent's calendar folder in the store");
            FolderId = Folder().GetID();
        }

        public AdcServer.AdcService Server { get; private set; }
        public NativeProvider Provider { get; private set; }
        public byte[] FolderId { get; private set; }

        public void Dispose()
        {
            Provider.Close();
            RealAgent.Call("AgentStop");
            Server.Dispose();
        }

        /// <summary>The calendar folder the agent offers (not the stand-in agent's, which may linger).</summary>
        private ISpecialFolder Folder()
        {
            return Provider.CalendarFolders().FirstOrDefault(f => !Equals(Provider.Properties(f.GetID())[Tags.PR_DISPLAY_NAME_W], FakeAgent.ClientName));
        }

        public Dictionary<uint, object> Row(string subject)
        {
            return Provider.Contents(FolderId).FirstOrDefault(r => Equals(r.ContainsKey(Tags.PR_SUBJECT_W) ? r[Tags.PR_SUBJECT_W] : null, subject));
        }

        /// <summary>The service's events (the whole calendar, as the legacy GET answers it).</summary>
        public string ServerCalendar()
        {
            string text;
            Assert.Equal(200, Send("GET", "/remote/dav/v1/calendarEvents", null, null, out text));
            return text;
        }

        /// <summary>Another client's changes on the service, through its HTTP API: a new event's X-UID is the service's answer header.</summary>
        public string CreateOnServer(string vcalendar)
        {
            string ignored;
            WebHeaderCollection headers;
            Assert.Equal(201, Send("POST", "/remote/dav/v1/calendarEvents", vcalendar, "text/calendar", out ignored, out headers));
            return headers["X-UID"];
        }

        public int ChangeOnServer(string vcalendar)
        {
            return Send("PUT", "/remote/dav/v1/calendarEvents", vcalendar);
        }

        public int DeleteOnServer(string xuid)
        {
            return Send("DELETE", "/remote/dav/v1/calendarEvents/" + xuid, null);
        }

        /// <summary>
        /// The agent's calendar poll, now: what its cache strategy's timer runs every few minutes
        /// (DateRangeRequestStrategy.GetDelta, the calendar changes request and its notification),
        /// called here rather than waited for.
        /// </summary>
        public void PollNow()
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
            var agent = System.Reflection.Assembly.Load("CyvaVio.Desktop.Agent").GetType("CyvaVio.Desktop.Agent.Agent", true).GetField("_agent", flags).GetValue(null);
            var signon = agent.GetType().GetField("_centralSignon", flags).GetValue(agent);
            var cache = signon.GetType().GetProperty("CalendarCache", flags).GetValue(signon);
            var strategies = ((System.Collections.IEnumerable) cache.GetType().GetField("_cacheGroups", flags).GetValue(cache)).Cast<object>()
                .Select(g => g.GetType().GetProperty("Strategy", flags).GetValue(g)).ToList();
            Assert.NotEmpty(strategies);
            foreach (var strategy in strategies)
                strategy.GetType().GetMethod("GetDelta", flags, null, new[] { typeof(object) }, null).Invoke(strategy, new object[] { null });
        }

        /// <summary>The events of the agent's calendar cache (what the store reads in a new session).</summary>
        public string AgentCalendar()
        {
            const BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static;
            var agent = System.Reflection.Assembly.Load("CyvaVio.Desktop.Agent").GetType("CyvaVio.Desktop.Agent.Agent", true).GetField("_agent", flags).GetValue(null);
            var signon = agent.GetType().GetField("_centralSignon", flags).GetValue(agent);
            var cache = signon.GetType().GetProperty("CalendarCache", flags).GetValue(signon);
            var text = new StringBuilder();
            foreach (var group in ((System.Collections.IEnumerable) cache.GetType().GetField("_cacheGroups", flags).GetValue(cache)).Cast<object>())
            {
                var items = (Stream) cache.GetType().GetMethod("GetAllItems").Invoke(cache, new object[] { group.GetType().GetProperty("ClientUID", flags).GetValue(group) });
                using (var reader = new StreamReader(items)) text.Append(reader.ReadToEnd());
            }
            return text.ToString();
        }

        private int Send(string method, string path, string body, string contentType = "text/calendar")
        {
            string ignored;
            return Send(method, path, body, contentType, out ignored);
        }

        private int Send(string method, string path, string body, string contentType, out string answer)
        {
            WebHeaderCollection ignored;
            return Send(method, path, body, contentType, out answer, out ignored);
        }

        private int Send(string method, string path, string body, string contentType, out string answer, out WebHeaderCollection headers)
        {
            return RealAgent.Send(Server.BaseUrl + path, _cookies, method, body, contentType, out answer, out headers);
        }
    }

    /// <summary>
    /// The store's jobs through the real chain: host → store → bus → agent → web service.
    /// </summary>
    [Collection("RealAgent")]
    public class RealAgentTests
    {
        private readonly RealAgentFixture _fixture;

        public RealAgentTests(RealAgentFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void TheServicesEventShowsInTheCalendarTableAndAnEventMadeInTheStoreReachesTheService()
        {
            LocalBus.WaitFor(() => _fixture.Row("Lease hearing") != null, 30, "the service's event in the calendar table");
            var row = _fixture.Row("Lease hearing");
            var properties = _fixture.Provider.Properties((byte[]) row[Tags.PR_ENTRYID]);
            Assert.Equal(RealAgentFixture.HearingStart, NativeProvider.FromFileTime(properties[_fixture.Provider.Named.StartWhole]));
            Assert.Equal(RealAgentFixture.HearingStart.AddHours(2), NativeProvider.FromFileTime(properties[_fixture.Provider.Named.EndWhole]));
            Assert.Equal("Court 3", properties[_fixture.Provider.Named.Location]);

            var start = RealAgentFixture.HearingStart.AddDays(1).AddHours(-5);
            var entryId = Program.NewAppointment(_fixture.Provider, _fixture.FolderId, "Lease signing", start, start.AddMinutes(45), -1);

            Assert.NotNull(entryId);
            var sent = FakeAgent.Load(_fixture.ServerCalendar()).SelectMany(c => c.Events).Single(e => e.Summary == "Lease signing");
            Assert.Equal(start, sent.Start.AsUtc);
            Assert.Equal(start.AddMinutes(45), sent.End.AsUtc);
            Assert.NotNull(_fixture.Row("Lease signing"));
        }

        [Fact]
        public void ANotificationOfAServerChangeUpdatesTheTable()
        {
            // Another client makes an event on the service; the agent's poll finds it in the
            // service's changes and tells the store over the bus, which tells the provider.
            var start = RealAgentFixture.HearingStart.AddDays(2);
            var since = DateTime.UtcNow;
            var ics = StoreFixture.Ics("Mediation", start, start.AddHours(3), "LOCATION:Room 9");
            var xuid = _fixture.CreateOnServer(ics);
            _fixture.PollNow();
            Assert.NotNull(WaitForContentsChange(since));
            LocalBus.WaitFor(() => _fixture.Row("Mediation") != null, 20, "the service's new event in the calendar table");
            var entryId = (byte[]) _fixture.Row("Mediation")[Tags.PR_ENTRYID];
            Assert.Equal("Room 9", _fixture.Provider.Properties(entryId)[_fixture.Provider.Named.Location]);

            // Changed there: the same event, moved and renamed.
            since = DateTime.UtcNow;
            var moved = Regex.Replace(StoreFixture.Ics("Mediation (moved)", start.AddHours(1), start.AddHours(4), "LOCATION:Room 9", "X-UID:" + xuid),
                                      "(?m)^UID:.*$", Regex.Match(ics, "(?m)^UID:.*$").Value);
            Assert.Equal(200, _fixture.ChangeOnServer(moved));
            _fixture.PollNow();
            Assert.NotNull(WaitForContentsChange(since));
            LocalBus.WaitFor(() => _fixture.Row("Mediation (moved)") != null, 20, "the service's change in the calendar table");
            Assert.Null(_fixture.Row("Mediation"));
            var properties = _fixture.Provider.Properties((byte[]) _fixture.Row("Mediation (moved)")[Tags.PR_ENTRYID]);
            Assert.Equal(start.AddHours(1), NativeProvider.FromFileTime(properties[_fixture.Provider.Named.StartWhole]));

            // Deleted there: the row goes.
            since = DateTime.UtcNow;
            Assert.Equal(204, _fixture.DeleteOnServer(xuid));
            _fixture.PollNow();
            Assert.NotNull(_fixture.Provider.WaitForNotification(n => n.Type == NotificationType.ItemDeleted, since, TimeSpan.FromSeconds(20)));
            LocalBus.WaitFor(() => _fixture.Row("Mediation (moved)") == null, 20, "the service's deletion in the calendar table");
        }

        [Fact]
        public void AnEventCreatedChangedAndDeletedInASecondStaysDeletedInTheAgentsCache()
        {
            // The host's jobs, one right after the other: a new appointment with a reminder, changed, deleted.
            var start = RealAgentFixture.HearingStart.AddDays(3);
            var created = Program.NewAppointment(_fixture.Provider, _fixture.FolderId, "Quick call", start, start.AddMinutes(30), 15);
            Assert.NotNull(created);
            var changed = _fixture.Provider.Store.UpdateItem(created, NativeProvider.ToPropertyArray(new Dictionary<uint, object>
            {
                { Tags.PR_SUBJECT_W, "Quick call (changed)" },
                { _fixture.Provider.Named.Location, "Room 2" },
                { Tags.PR_LAST_MODIFICATION_TIME, NativeProvider.FileTime(DateTime.UtcNow) }
            }));
            Assert.NotNull(changed);
            Assert.True(_fixture.Provider.Store.DeleteItem(changed));
            Assert.DoesNotContain("Quick call", _fixture.ServerCalendar());

            // The agent's next poll brings the service's deletion; the cache the next session reads has no trace of it.
            _fixture.PollNow();
            LocalBus.WaitFor(() => !_fixture.AgentCalendar().Contains("Quick call"), 20, "the deleted event gone from the agent's calendar cache");
            Assert.Null(_fixture.Row("Quick call (changed)"));
        }

        [Fact]
        public void AnExceptionAndAnAttachmentComeBackFromTheServiceForTheNextSession()
        {
            // A series whose fourth day was moved, and an appointment with a file attached in the store.
            var first = RealAgentFixture.HearingStart.AddDays(10);
            var series = StoreFixture.Event("Weekly review", first, first.AddHours(1), "RRULE:FREQ=DAILY;COUNT=5");
            var uid = Regex.Match(series, "(?m)^UID:.*$").Value.Trim();
            var moved = Regex.Replace(StoreFixture.Event("Review moved", first.AddDays(3).AddHours(2), first.AddDays(3).AddHours(3),
                                                         "RECURRENCE-ID:" + StoreFixture.Utc(first.AddDays(3))), "(?m)^UID:.*$", uid);
            _fixture.CreateOnServer("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//MellaLor tests//EN\r\n" + series + moved + "END:VCALENDAR\r\n");
            var entryId = Program.NewAppointment(_fixture.Provider, _fixture.FolderId, "With the agenda", first, first.AddMinutes(30), -1);
            var file = Path.Combine(TestEnv.Root, "agenda.txt");
            File.WriteAllText(file, "1. Budget");
            var attachment = new Dictionary<uint, object> { { Tags.PR_ATTACH_METHOD, 1 }, { Tags.PR_ATTACH_LONG_FILENAME_W, "agenda.txt" }, { Tags.PR_ATTACH_EXTENSION_W, ".txt" } };
            _fixture.Provider.Store.CreateOrUpdateAttachment(entryId, NativeProvider.ToPropertyArray(attachment), _fixture.Provider.Store.GetNextAttachmentIndex(), file, uint.MaxValue);
            Assert.NotNull(_fixture.Provider.Store.UpdateItem(entryId, NativeProvider.ToPropertyArray(new Dictionary<uint, object>())));

            // What the service answers is what the agent keeps for a new session of the store: the
            // moved day as its own event, the file with its name, the event with its modification time.
            _fixture.PollNow();
            LocalBus.WaitFor(() => new[] { "Weekly review", "Review moved", "/attachments/" }.All(_fixture.AgentCalendar().Contains), 20, "the service's answer in the agent's calendar cache");
            var events = FakeAgent.Load(_fixture.AgentCalendar()).SelectMany(c => c.Events).ToList();
            Assert.Equal(first.AddDays(3), events.Single(e => e.Summary == "Review moved").RecurrenceId.AsUtc);
            var agenda = events.Single(e => e.Summary == "With the agenda");
            Assert.Equal("agenda.txt", agenda.Attachments.Single().Parameters.Single(p => p.Name == "X-FILENAME").Value);
            Assert.NotNull(agenda.Properties["LAST-MODIFIED"]);
        }

        private Notification WaitForContentsChange(DateTime since)
        {
            return _fixture.Provider.WaitForNotification(n => n.Type == NotificationType.TableModified && n.Table == TableNotificationType.ContentsTable &&
                                                        n.ItemId.SequenceEqual(_fixture.FolderId), since, TimeSpan.FromSeconds(20));
        }
    }
}
