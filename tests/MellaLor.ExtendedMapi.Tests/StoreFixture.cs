using System;
using System.Collections.Generic;
using System.Linq;
using MapiHost;
using Xunit;

namespace MellaLor.ExtendedMapi.Tests
{
    [CollectionDefinition("Store")]
    public class StoreCollection : ICollectionFixture<StoreFixture>
    {
    }

    /// <summary>
    /// The tests' bus, the stand-in agent with one event on the server, and the MAPI store opened
    /// by the host example's provider side as the native provider opens it (product DAV, the
    /// agent's Orion product), with its calendar folder there.
    /// </summary>
    public sealed class StoreFixture : IDisposable
    {
        public static readonly DateTime KickOffStart = new DateTime(2030, 3, 1, 9, 0, 0, DateTimeKind.Utc);

        public StoreFixture()
        {
            TestEnv.Init();
            TestEnv.StartBus();
            Agent = new FakeAgent();
            KickOffXUid = Agent.Add(Ics("Kick-off meeting", KickOffStart, KickOffStart.AddHours(1),
                                        "LOCATION:Room 7", "DESCRIPTION:Agenda follows."));

            Provider = new NativeProvider();
            Provider.Open("DAV");
            var folder = Provider.WaitForCalendarFolder(TimeSpan.FromSeconds(60));
            Assert.True(folder != null, "the calendar folder did not appear");
            FolderId = folder.GetID();
        }

        public FakeAgent Agent { get; private set; }
        public NativeProvider Provider { get; private set; }
        public byte[] FolderId { get; private set; }
        public string KickOffXUid { get; private set; }

        public IProductConnectionEx Store
        {
            get { return Provider.Store; }
        }

        public NamedTags Named
        {
            get { return Provider.Named; }
        }

        public void Dispose()
        {
            Provider.Close();
            Agent.Dispose();
        }

        /// <summary>The contents-table row of the event with this subject, or null.</summary>
        public Dictionary<uint, object> Row(string subject)
        {
            return Provider.Contents(FolderId).FirstOrDefault(r => Equals(r.ContainsKey(Tags.PR_SUBJECT_W) ? r[Tags.PR_SUBJECT_W] : null, subject));
        }

        /// <summary>Puts events on the server and has the agent report them, as a change made on the web.</summary>
        public string AddOnServer(string vcalendar)
        {
            var since = DateTime.UtcNow;
            var xuid = Agent.Add(vcalendar);
            Agent.BroadcastChange(MellaLor.Utilities.ElvoLix.Notifications.CalendarDataAction.Edit, xuid);
            Assert.NotNull(WaitForContentsChange(since));
            return xuid;
        }

        public Notification WaitForContentsChange(DateTime since)
        {
            return Provider.WaitForNotification(n => n.Type == NotificationType.TableModified && n.Table == TableNotificationType.ContentsTable &&
                                                     n.ItemId.SequenceEqual(FolderId), since, TimeSpan.FromSeconds(20));
        }

        /// <summary>A VCALENDAR with one event in UTC; more content lines go into the event.</summary>
        public static string Ics(string summary, DateTime startUtc, DateTime endUtc, params string[] lines)
        {
            return "BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//MellaLor tests//EN\r\n" + Event(summary, startUtc, endUtc, lines) + "END:VCALENDAR\r\n";
        }

        public static string Event(string summary, DateTime startUtc, DateTime endUtc, params string[] lines)
        {
            return "BEGIN:VEVENT\r\n" +
                   "UID:" + Guid.NewGuid() + "@tests\r\n" +
                   "DTSTAMP:" + Utc(DateTime.UtcNow) + "\r\n" +
                   "DTSTART:" + Utc(startUtc) + "\r\n" +
                   "DTEND:" + Utc(endUtc) + "\r\n" +
                   "SUMMARY:" + summary + "\r\n" +
                   "SEQUENCE:0\r\n" +
                   string.Concat(lines.Select(l => l + "\r\n")) +
                   "END:VEVENT\r\n";
        }

        public static string Utc(DateTime utc)
        {
            return utc.ToString("yyyyMMdd'T'HHmmss'Z'");
        }
    }
}
