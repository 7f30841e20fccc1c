using System;
using System.Collections.Generic;
using System.Linq;
using Ical.Net.DataTypes;
using MapiHost;
using MellaLor.ExtendedMapi.Helpers.Recurrence;
using MellaLor.Tests.Shared;
using MellaLor.Utilities.ElvoLix.Notifications;
using Xunit;

namespace MellaLor.ExtendedMapi.Tests
{
    /// <summary>
    /// The store's jobs, driven as the native provider drives them (MapiHost's provider side)
    /// against the stand-in agent on the bus.
    /// </summary>
    [Collection("Store")]
    public class StoreJobTests
    {
        private readonly StoreFixture _fixture;

        public StoreJobTests(StoreFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void TheCalendarFolderListsTheServiceEventsWithTheirProperties()
        {
            var folder = _fixture.Provider.Properties(_fixture.FolderId);
            Assert.Equal("IPF.Appointment", folder[Tags.PR_CONTAINER_CLASS_W]);

            var row = _fixture.Row("Kick-off meeting");
            Assert.NotNull(row);
            var properties = _fixture.Provider.Properties((byte[]) row[Tags.PR_ENTRYID]);
            Assert.Equal(StoreFixture.KickOffStart, NativeProvider.FromFileTime(properties[_fixture.Named.StartWhole]));
            Assert.Equal(StoreFixture.KickOffStart.AddHours(1), NativeProvider.FromFileTime(properties[_fixture.Named.EndWhole]));
            Assert.Equal("Room 7", properties[_fixture.Named.Location]);
            Assert.Equal("Agenda follows.", properties[Tags.PR_BODY_W]);
            Assert.Equal(_fixture.KickOffXUid, properties[Tags.PR_INTERNET_MESSAGE_ID_W]);

            // An event the web sends without SEQUENCE keeps its subject.
            var start = StoreFixture.KickOffStart.AddDays(2);
            _fixture.AddOnServer(StoreFixture.Ics("Without a sequence", start, start.AddHours(1)).Replace("SEQUENCE:0\r\n", ""));
            Assert.NotNull(_fixture.Row("Without a sequence"));
        }

        [Fact]
        public void AnAppointmentCreatedInOutlookReachesTheServiceAndTheTable()
        {
            var start = new DateTime(2030, 4, 2, 14, 0, 0, DateTimeKind.Utc);
            var since = DateTime.UtcNow;

            var entryId = Program.NewAppointment(_fixture.Provider, _fixture.FolderId, "Created in Outlook", start, start.AddMinutes(30), -1);

            Assert.NotNull(entryId);
            var xuid = _fixture.Agent.FindBySummary("Created in Outlook");
            Assert.NotNull(xuid);
            var sent = FakeAgent.Load(_fixture.Agent.Text(xuid)).SelectMany(c => c.Events).Single();
            Assert.Equal(start, sent.Start.AsUtc);
            Assert.Equal(start.AddMinutes(30), sent.End.AsUtc);
            Assert.Equal("Room 1", sent.Location);

            var properties = _fixture.Provider.Properties(entryId);
            Assert.Equal(xuid, properties[Tags.PR_INTERNET_MESSAGE_ID_W]);
            Assert.NotNull(_fixture.Row("Created in Outlook"));
            Assert.NotNull(_fixture.Provider.WaitForNotification(n => n.Type == NotificationType.ItemCreated && n.ItemId.SequenceEqual(entryId), since, TimeSpan.FromSeconds(10)));
        }

        [Fact]
        public void AChangedAppointmentIsSentAndShown()
        {
            var start = new DateTime(2030, 4, 3, 8, 0, 0, DateTimeKind.Utc);
            var entryId = Program.NewAppointment(_fixture.Provider, _fixture.FolderId, "To be changed", start, start.AddHours(1), -1);
            var xuid = _fixture.Agent.FindBySummary("To be changed");

            var changes = new Dictionary<uint, object> { { Tags.PR_SUBJECT_W, "Changed in Outlook" }, { _fixture.Named.Location, "Room 9" } };
            var changed = _fixture.Store.UpdateItem(entryId, NativeProvider.ToPropertyArray(changes));

            Assert.NotNull(changed);
            var onServer = FakeAgent.Load(_fixture.Agent.Text(xuid)).SelectMany(c => c.Events).Single();
            Assert.Equal("Changed in Outlook", onServer.Summary);
            Assert.Equal("Room 9", onServer.Location);
            Assert.Equal(start, onServer.Start.AsUtc);
            var properties = _fixture.Provider.Properties(changed);
            Assert.Equal("Changed in Outlook", properties[Tags.PR_SUBJECT_W]);
            Assert.Equal("Room 9", properties[_fixture.Named.Location]);
        }

        [Fact]
        public void ADeletedAppointmentLeavesTheServiceAndTheTable()
        {
            var start = new DateTime(2030, 4, 4, 8, 0, 0, DateTimeKind.Utc);
            var entryId = Program.NewAppointment(_fixture.Provider, _fixture.FolderId, "To be deleted", start, start.AddHours(1), -1);
            var xuid = _fixture.Agent.FindBySummary("To be deleted");

            Assert.True(_fixture.Store.DeleteItem(entryId));

            Assert.Null(_fixture.Agent.Text(xuid));
            Assert.Null(_fixture.Row("To be deleted"));
            var error = Assert.Throws<System.Runtime.InteropServices.COMException>(() => _fixture.Store.GetItemProperties(entryId));
            Assert.Equal(0x80040E08u, (uint) error.ErrorCode);  // no properties: the item is gone
        }

        [Fact]
        public void ARecurringEventWithAnExceptionExpandsAsTheRecurrenceBlobSays()
        {
            var first = new DateTime(2030, 3, 4, 9, 0, 0, DateTimeKind.Utc);
            var series = StoreFixture.Event("Daily stand-up", first, first.AddMinutes(15),
                                            "RRULE:FREQ=DAILY;COUNT=5", "EXDATE:" + StoreFixture.Utc(first.AddDays(2)));
            var moved = StoreFixture.Event("Stand-up moved", first.AddDays(3).AddHours(2), first.AddDays(3).AddHours(2).AddMinutes(15),
                                           "RECURRENCE-ID:" + StoreFixture.Utc(first.AddDays(3))).Replace("SEQUENCE:0", "SEQUENCE:1");
            var uid = series.Split(new[] { "\r\n" }, StringSplitOptions.None)[1];
            moved = moved.Replace(moved.Split(new[] { "\r\n" }, StringSplitOptions.None)[1], uid);
            _fixture.AddOnServer("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//MellaLor tests//EN\r\n" + series + moved + "END:VCALENDAR\r\n");

            var entryId = (byte[]) _fixture.Row("Daily stand-up")[Tags.PR_ENTRYID];
            var properties = _fixture.Provider.Properties(entryId);
            Assert.Equal(true, properties[_fixture.Named.Recurring]);

            // The blob Outlook reads gives back the rule, the deleted day and the moved day.
            var parser = new RecurrenceParser((byte[]) properties[_fixture.Named.Recur], "UTC");
            var rule = parser.GetRecurrencePattern();
            Assert.Equal(Ical.Net.FrequencyType.Daily, rule.Frequency);
            Assert.Equal(1, rule.Interval);
            Assert.Equal(5, rule.Count);
            var deleted = parser.GetExceptionDates().Select(p => p.StartTime.AsUtc).ToList();
            Assert.Equal(new[] { first.AddDays(2) }, deleted);

            // Expanding the blob's rule gives the days the server's rule gives.
            var fromBlob = new Ical.Net.Event { Start = new CalDateTime(first), End = new CalDateTime(first.AddMinutes(15)) };
            fromBlob.RecurrenceRules.Add(rule);
            fromBlob.ExceptionDates.Add(parser.GetExceptionDates());
            var days = Ical.Net.Utility.RecurrenceUtil.GetOccurrences(fromBlob, new CalDateTime(first.AddDays(-1)), new CalDateTime(first.AddDays(30)), false)
                                                    .Select(o => o.Period.StartTime.AsUtc).OrderBy(d => d).ToList();
            Assert.Equal(new[] { first, first.AddDays(1), first.AddDays(3), first.AddDays(4) }, days);

            // The moved occurrence is an exception (an embedded message) with its own subject and time.
            var exceptions = NativeProvider.Rows(_fixture.Store.GetItemRecurrenceTable(entryId, uint.MaxValue));
            var exception = Assert.Single(exceptions);
            var message = NativeProvider.Row(_fixture.Store.GetRecurrenceInstances(entryId, Convert.ToUInt32(exception[Tags.PR_ATTACH_NUM])));
            Assert.Equal("Stand-up moved", message[Tags.PR_SUBJECT_W]);
            Assert.Equal(first.AddDays(3).AddHours(2), NativeProvider.FromFileTime(message[_fixture.Named.StartWhole]));
        }

        [Fact]
        public void AMovedOccurrenceWithAnAccentedSubjectAndLocationKeepsThemInTheRecurrenceBlob()
        {
            var first = new DateTime(2030, 7, 1, 9, 0, 0, DateTimeKind.Utc);
            var series = StoreFixture.Event("Weekly review", first, first.AddMinutes(30), "RRULE:FREQ=DAILY;COUNT=3", "LOCATION:Room 1");
            var moved = StoreFixture.Event("Revue d\u00e9plac\u00e9e", first.AddDays(1).AddHours(1), first.AddDays(1).AddHours(1).AddMinutes(30),
                                           "RECURRENCE-ID:" + StoreFixture.Utc(first.AddDays(1)), "LOCATION:Salle \u00e9t\u00e9").Replace("SEQUENCE:0", "SEQUENCE:1");
            var uid = series.Split(new[] { "\r\n" }, StringSplitOptions.None)[1];
            moved = moved.Replace(moved.Split(new[] { "\r\n" }, StringSplitOptions.None)[1], uid);
            _fixture.AddOnServer("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//MellaLor tests//EN\r\n" + series + moved + "END:VCALENDAR\r\n");

            var properties = _fixture.Provider.Properties((byte[]) _fixture.Row("Weekly review")[Tags.PR_ENTRYID]);
            var parser = new RecurrenceParser((byte[]) properties[_fixture.Named.Recur], "UTC");
            var parent = new Ical.Net.Event { Start = new CalDateTime(first), End = new CalDateTime(first.AddMinutes(30)), Summary = "Weekly review", Location = "Room 1" };

            var exception = Assert.Single(parser.GetExceptionOccurrences(parent));
            Assert.Equal("Revue d\u00e9plac\u00e9e", exception.Summary);
            Assert.Equal("Salle \u00e9t\u00e9", exception.Location);
        }

        [Fact]
        public void AMonthlyLastMondayIsWrittenAsOutlooksLastAndReadBackAsTheLast()
        {
            var first = new DateTime(2030, 9, 30, 9, 0, 0, DateTimeKind.Utc);
            _fixture.AddOnServer(StoreFixture.Ics("Month-end review", first, first.AddHours(1), "RRULE:FREQ=MONTHLY;BYDAY=MO;BYSETPOS=-1;COUNT=4"));
            var blob = (byte[]) _fixture.Provider.Properties((byte[]) _fixture.Row("Month-end review")[Tags.PR_ENTRYID])[_fixture.Named.Recur];

            // MS-OXOCAL: the Nth-weekday pattern's N follows the weekday mask at offset 22; 5 means the last.
            Assert.Equal(5, BitConverter.ToInt32(blob, 26));
            var rule = new RecurrenceParser(blob, "UTC").GetRecurrencePattern();
            Assert.Equal(new[] { -1 }, rule.BySetPosition.ToArray());
        }

        [Fact]
        public void AMonthEndPatternIsReadAsTheLastDayOfEachMonth()
        {
            var first = new DateTime(2030, 1, 31, 9, 0, 0, DateTimeKind.Utc);
            _fixture.AddOnServer(StoreFixture.Ics("Month-end close", first, first.AddHours(1), "RRULE:FREQ=MONTHLY;BYMONTHDAY=31;COUNT=3"));
            var blob = (byte[]) _fixture.Provider.Properties((byte[]) _fixture.Row("Month-end close")[Tags.PR_ENTRYID])[_fixture.Named.Recur];

            // MS-OXOCAL: the pattern type at offset 6; Outlook may store the same rule as month-end (4), its day following.
            blob[6] = 4;
            var rule = new RecurrenceParser(blob, "UTC").GetRecurrencePattern();
            Assert.Equal(3, rule.Count);
            Assert.Equal(new[] { 28, 29, 30, 31 }, rule.ByMonthDay.ToArray());
        }

        [Fact]
        public void AnEventWithALinkAttachmentListsIt()
        {
            var start = new DateTime(2030, 8, 5, 8, 0, 0, DateTimeKind.Utc);
            _fixture.AddOnServer(StoreFixture.Ics("With a link", start, start.AddHours(1), "ATTACH:https://files.example/agenda.pdf"));
            var entryId = (byte[]) _fixture.Row("With a link")[Tags.PR_ENTRYID];

            Assert.Equal(true, _fixture.Provider.Properties(entryId)[Tags.PR_HAS_ATTACH]);
            Assert.Single(NativeProvider.Rows(_fixture.Store.GetItemAttachmentTable(entryId, uint.MaxValue)));
        }

        [Fact]
        public void AReminderShowsInTheReminderFolderAndASnoozeIsSentInTheBackground()
        {
            var start = new DateTime(2030, 5, 6, 10, 0, 0, DateTimeKind.Utc);
            _fixture.AddOnServer(StoreFixture.Ics("With a reminder", start, start.AddHours(1),
                                            "BEGIN:VALARM", "ACTION:DISPLAY", "DESCRIPTION:Reminder", "TRIGGER:-PT15M", "END:VALARM"));
            var entryId = (byte[]) _fixture.Row("With a reminder")[Tags.PR_ENTRYID];
            var properties = _fixture.Provider.Properties(entryId);
            Assert.Equal(true, properties[_fixture.Named.ReminderSet]);
            Assert.Equal(15L, Convert.ToInt64(properties[_fixture.Named.ReminderDelta]));
            Assert.Equal(start.AddMinutes(-15), NativeProvider.FromFileTime(properties[_fixture.Named.ReminderSignalTime]));
            var reminders = _fixture.Provider.Contents(_fixture.Store.GetSpecialFolderID(SpecialFolderType.Reminder).GetID());
            Assert.Contains(reminders, r => ((byte[]) r[Tags.PR_ENTRYID]).SequenceEqual(entryId));

            // Outlook snoozes it: only the signal time moves.
            var sentBefore = _fixture.Agent.Received.Count;
            var snoozedUntil = NativeProvider.FileTime(start.AddMinutes(-5));
            var snooze = new Dictionary<uint, object> { { _fixture.Named.ReminderSignalTime, snoozedUntil }, { _fixture.Named.ReminderSet, true } };
            Assert.Equal(entryId, _fixture.Store.UpdateItem(entryId, NativeProvider.ToPropertyArray(snooze)));

            Assert.Equal(snoozedUntil, Convert.ToInt64(_fixture.Provider.Properties(entryId)[_fixture.Named.ReminderSignalTime]));
            LocalBus.WaitFor(() => _fixture.Agent.Received.Count > sentBefore, 15, "the reminder update");
            var sent = FakeAgent.Load(_fixture.Agent.Received.Last()).SelectMany(c => c.Events).Single();
            Assert.Equal(snoozedUntil.ToString(), Convert.ToString(sent.Properties["X-TRSNOOZEDTIME"].Value));
        }

        [Fact]
        public void AFileAttachedInOutlookIsSentWithTheEventAndListedInItsAttachmentTable()
        {
            var start = new DateTime(2030, 4, 5, 8, 0, 0, DateTimeKind.Utc);
            var entryId = Program.NewAppointment(_fixture.Provider, _fixture.FolderId, "With an attachment", start, start.AddHours(1), -1);
            var file = System.IO.Path.Combine(TestEnv.Root, "agenda.txt");
            System.IO.File.WriteAllText(file, "1. Budget");
            var attachment = new Dictionary<uint, object>
            {
                { Tags.PR_ATTACH_METHOD, 1 },
                { Tags.PR_ATTACH_LONG_FILENAME_W, "agenda.txt" },
                { Tags.PR_ATTACH_EXTENSION_W, ".txt" }
            };
            var number = _fixture.Store.GetNextAttachmentIndex();

            _fixture.Store.CreateOrUpdateAttachment(entryId, NativeProvider.ToPropertyArray(attachment), number, file, uint.MaxValue);
            var saved = _fixture.Store.UpdateItem(entryId, NativeProvider.ToPropertyArray(new Dictionary<uint, object>()));

            Assert.NotNull(saved);
            var onServer = FakeAgent.Load(_fixture.Agent.Text(_fixture.Agent.FindBySummary("With an attachment"))).SelectMany(c => c.Events).Single();
            var sent = Assert.Single(onServer.Attachments);
            Assert.Equal("1. Budget", System.Text.Encoding.UTF8.GetString(sent.Data));
            var row = Assert.Single(NativeProvider.Rows(_fixture.Store.GetItemAttachmentTable(saved, uint.MaxValue)));
            Assert.Equal("agenda.txt", row[Tags.PR_ATTACH_LONG_FILENAME_W]);
            var properties = NativeProvider.Row(_fixture.Store.GetAttachmentProperties(saved, Convert.ToUInt32(row[Tags.PR_ATTACH_NUM]), uint.MaxValue));
            Assert.Equal("1. Budget", System.IO.File.ReadAllText((string) properties[Tags.PR_ATTACH_LONG_PATHNAME_W]));
        }

        [Fact]
        public void NamedPropertiesAreMappedToTheStoresIdsAndBack()
        {
            var manager = _fixture.Store.GetPropertyManager();

            var names = manager.GetNamesForIds(new[] { _fixture.Named.StartWhole, _fixture.Named.MatterId }, null);

            Assert.Equal(0x820D, Convert.ToInt32(names[0, 0]));
            Assert.Equal(NamedTags.PSETID_Appointment, new Guid((byte[]) names[0, 1]));
            Assert.Equal("MatterID", names[1, 0]);
            Assert.Equal(_fixture.Named.MatterId, Convert.ToUInt32(names[1, 2]));
            Assert.Equal(_fixture.Named.StartWhole, _fixture.Named.Resolve(new object[] { 0x820D, NamedTags.PSETID_Appointment })[0]);
        }

        [Fact]
        public void AChangeOnTheServiceUpdatesTheTableAndTellsTheProvider()
        {
            var start = new DateTime(2030, 6, 1, 12, 0, 0, DateTimeKind.Utc);
            var xuid = _fixture.AddOnServer(StoreFixture.Ics("Changed on the web", start, start.AddHours(1)));
            var entryId = (byte[]) _fixture.Row("Changed on the web")[Tags.PR_ENTRYID];

            var since = DateTime.UtcNow;
            _fixture.Agent.Replace(xuid, _fixture.Agent.Text(xuid).Replace("SUMMARY:Changed on the web", "SUMMARY:Changed on the web again"));
            _fixture.Agent.BroadcastChange(CalendarDataAction.Edit, xuid);

            Assert.NotNull(_fixture.WaitForContentsChange(since));
            Assert.NotNull(_fixture.Provider.WaitForNotification(n => n.Type == NotificationType.ItemChanged && n.ItemId.SequenceEqual(entryId), since, TimeSpan.FromSeconds(5)));
            Assert.Equal("Changed on the web again", _fixture.Provider.Properties(entryId)[Tags.PR_SUBJECT_W]);

            since = DateTime.UtcNow;
            _fixture.Agent.Remove(xuid);
            _fixture.Agent.BroadcastChange(CalendarDataAction.OnlyRemove, xuid);

            Assert.NotNull(_fixture.Provider.WaitForNotification(n => n.Type == NotificationType.ItemDeleted && n.ItemId.SequenceEqual(entryId), since, TimeSpan.FromSeconds(20)));
            Assert.Null(_fixture.Row("Changed on the web again"));
        }
    }
}
