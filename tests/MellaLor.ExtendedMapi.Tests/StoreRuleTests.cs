using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using MapiHost;
using MellaLor.ExtendedMapi.Business;
using MellaLor.ExtendedMapi.Helpers;
using MellaLor.ExtendedMapi.Helpers.PropertyMerge;
using MellaLor.Tests.Shared;
using Xunit;

namespace MellaLor.ExtendedMapi.Tests
{
    /// <summary>
    /// The rules, branches and error paths the store's jobs rest on. They share the fixture's store
    /// because the store's statics (its logger, texts and UID) come with it.
    /// </summary>
    [Collection("Store")]
    public class StoreRuleTests
    {
        private static readonly long NoReminder = new DateTime(4501, 1, 1, 0, 0, 0).ToFileTimeUtc();

        private readonly StoreFixture _fixture;
        private readonly PersistentNamedPropertyManager _manager = new PersistentNamedPropertyManager();

        public StoreRuleTests(StoreFixture fixture)
        {
            _fixture = fixture;
        }

        #region Connection

        [Fact]
        public void ALostConnectionRemovesTheCalendarAndAReconnectBringsItBackWithItsEvents()
        {
            var ipmRoot = _fixture.Store.GetSpecialFolderID(SpecialFolderType.IpmRoot).GetID();
            var since = DateTime.UtcNow;
            try
            {
                _fixture.Agent.SetSignedOn(false);

                LocalBus.WaitFor(() => _fixture.Provider.CalendarFolders().Length == 0, 20, "the calendar folder to go");
                Assert.NotNull(_fixture.Provider.WaitForNotification(n => n.Table == TableNotificationType.HeirarchyTable && n.ItemId.SequenceEqual(ipmRoot),
                                                               since, TimeSpan.FromSeconds(5)));
            }
            finally
            {
                _fixture.Agent.SetSignedOn(true);
            }

            var folder = _fixture.Provider.WaitForCalendarFolder(TimeSpan.FromSeconds(30));
            Assert.NotNull(folder);
            Assert.Equal(_fixture.FolderId, folder.GetID());
            Assert.NotNull(_fixture.Row("Kick-off meeting"));
        }

        #endregion

        #region Refused changes

        [Fact]
        public void ADeadlineTakesReminderChangesOnlyAndCannotBeDeleted()
        {
            var start = new DateTime(2030, 7, 1, 9, 0, 0, DateTimeKind.Utc);
            _fixture.AddOnServer(StoreFixture.Ics("Filing deadline", start, start.AddHours(1), "X-TREVENTTYPE:DeadlineCalculator"));
            var entryId = (byte[]) _fixture.Row("Filing deadline")[Tags.PR_ENTRYID];

            var rename = new Dictionary<uint, object> { { Tags.PR_SUBJECT_W, "Moved deadline" } };
            var error = Assert.Throws<COMException>(() => _fixture.Store.UpdateItem(entryId, NativeProvider.ToPropertyArray(rename)));
            Assert.Equal(0x80040E01u, (uint) error.ErrorCode);
            Assert.Equal("Deadlines cannot be changed here.", ErrorText(0x80040E01));

            var remind = new Dictionary<uint, object>
            {
                { _fixture.Named.ReminderSet, true },
                { _fixture.Named.ReminderSignalTime, NativeProvider.FileTime(start.AddHours(-1)) }
            };
            Assert.Equal(entryId, _fixture.Store.UpdateItem(entryId, NativeProvider.ToPropertyArray(remind)));

            error = Assert.Throws<COMException>(() => _fixture.Store.DeleteItem(entryId));
            Assert.Equal(0x80040E02u, (uint) error.ErrorCode);
            Assert.NotNull(_fixture.Row("Filing deadline"));
        }

        [Fact]
        public void AnEventTheServiceForbidsIsRefusedWithThePermissionError()
        {
            var start = new DateTime(2030, 7, 2, 9, 0, 0, DateTimeKind.Utc);
            _fixture.Agent.RefuseUploadsWith = "forbidden";
            try
            {
                var error = Assert.Throws<COMException>(() => Program.NewAppointment(_fixture.Provider, _fixture.FolderId, "Not allowed", start, start.AddHours(1), -1));
                Assert.Equal(0x80040E14u, (uint) error.ErrorCode);
                Assert.Equal("You do not have permission to create items in this calendar.", ErrorText(0x80040E14));
            }
            finally
            {
                _fixture.Agent.RefuseUploadsWith = null;
            }
            Assert.Null(_fixture.Row("Not allowed"));
        }

        [Fact]
        public void FoldersAreNotUpdatedAndEventsOfAnotherCalendarAreNotFound()
        {
            var root = _fixture.Store.GetSpecialFolderID(SpecialFolderType.Root).GetID();
            var changes = NativeProvider.ToPropertyArray(new Dictionary<uint, object> { { Tags.PR_SUBJECT_W, "x" } });
            Assert.Null(_fixture.Store.UpdateItem(root, changes));
            Assert.False(_fixture.Store.DeleteItem(root));

            var kickOff = (byte[]) _fixture.Row("Kick-off meeting")[Tags.PR_ENTRYID];
            Assert.Equal(FakeAgent.FolderId, EntryIdHelper.GetExtraInformation(kickOff));
            var elsewhere = EntryIdHelper.BuildEntryId_V2(NativeProvider.ProviderUid, SpecialFolderType.Event,
                                                          Encoding.UTF8.GetBytes(EntryIdHelper.GetUid(kickOff)), Encoding.UTF8.GetBytes("another-calendar"));
            Assert.Null(_fixture.Store.GetItemProperties(elsewhere));
            Assert.Null(_fixture.Store.UpdateItem(elsewhere, changes));
        }

        #endregion

        #region Property merger

        [Theory]
        [InlineData(true, 15, true, 15, 0L, false)]      // unchanged
        [InlineData(true, 15, true, 30, 0L, true)]       // another delta
        [InlineData(false, 15, true, 15, 0L, true)]      // switched on
        [InlineData(true, 15, false, 15, -1L, true)]     // dismissed: switched off with the "no reminder" time
        [InlineData(true, 15, false, 15, 0L, false)]     // switched off otherwise
        public void AReminderCountsAsModifiedWhenItsDeltaChangesOrItIsSwitchedOnOrDismissed(bool oldSet, int oldDelta, bool set, int delta, long signal, bool modified)
        {
            var old = Reminder(oldSet, oldDelta, 100L);
            var now = Reminder(set, delta, signal == -1 ? NoReminder : 100L);

            Assert.Equal(modified, PropertyMerger.ReminderModified(now, old));
        }

        [Fact]
        public void AMovedSignalTimeIsASnoozeAndSwitchingOffWithTheNoReminderTimeADismiss()
        {
            var old = Reminder(true, 15, 100L);

            Assert.True(PropertyMerger.ReminderSnoozedOrDismissed(Reminder(true, 15, 200L), old));
            Assert.True(PropertyMerger.ReminderSnoozedOrDismissed(Reminder(false, 15, NoReminder), old));
            Assert.False(PropertyMerger.ReminderSnoozedOrDismissed(Reminder(true, 15, 100L), old));
            Assert.False(PropertyMerger.ReminderSnoozedOrDismissed(Reminder(false, 15, 200L), Reminder(false, 15, 100L)));
        }

        [Fact]
        public void AnUpdateIsNeededForAChangedSubjectButNotForAMovedReminder()
        {
            var cached = new List<Property>
            {
                _manager.Find(PropertyIDs.PR_SUBJECT_W).Clone("Planning"),
                _manager.Find(PropertyIDs.PR_LOCATION).Clone("Room 1")
            };
            cached.AddRange(Reminder(true, 15, 100L));

            var renamed = cached.Select(p => p.Identifier == PropertyIDs.PR_SUBJECT_W ? p.Clone("Planning (moved)") : p).ToList();
            var snoozed = cached.Select(p => p.Identifier == PropertyIDs.PR_REMINDERSIGNALTIME ? p.Clone(200L) : p).ToList();

            Assert.True(new PropertyMerger(renamed, null).IsUpdateNeeded(new CalendarEvent(cached, null, null)));
            var calendarEvent = new CalendarEvent(cached, null, null);
            Assert.False(new PropertyMerger(snoozed, null).IsUpdateNeeded(calendarEvent));
            Assert.True(calendarEvent.ReminderUpdateNeeded);
            Assert.False(calendarEvent.ReminderModified);
        }

        private List<Property> Reminder(bool set, int delta, long signal)
        {
            return new List<Property>
            {
                _manager.Find(PropertyIDs.PR_REMINDERSET).Clone(set),
                _manager.Find(PropertyIDs.PR_REMINDERDELTA).Clone(delta),
                _manager.Find(PropertyIDs.PR_REMINDERTIME).Clone(50L),
                _manager.Find(PropertyIDs.PR_REMINDERSIGNALTIME).Clone(signal)
            };
        }

        #endregion

        #region Named properties

        [Fact]
        public void AnUnknownNameGetsNoIdUnlessAskedToCreateOneWhichThenStays()
        {
            var name = new object[,] { { "Unknown" + Guid.NewGuid().ToString("N"), StringSetIDs.PSETID_PA_DESKTOP.ToByteArray() } };

            Assert.Equal(0u, _manager.GetIdsForNames(name, false)[0]);
            var created = _manager.GetIdsForNames(name, true)[0];
            Assert.True(created >= 0x91000000u);
            Assert.Equal(created, _manager.GetIdsForNames(name, false)[0]);
            Assert.Equal(name[0, 0], _manager.GetNamesForIds(new[] { created }, null)[0, 0]);
        }

        [Fact]
        public void IdsAreMatchedOnTheirHighHalfAndUnknownIdsGiveEmptyRows()
        {
            var names = _manager.GetNamesForIds(new[] { PropertyIDs.PR_MATTERID & 0xFFFF0000u, 0x7ABC0003u }, null);

            Assert.Equal("MatterID", names[0, 0]);
            Assert.Null(names[1, 0]);
            Assert.Equal(0, Convert.ToInt32(names[1, 2]));
            // The parent-deleted flag is no named property, so its id gives no name (the categories' name has an id of its own).
            Assert.Null(_manager.GetNamesForIds(new[] { PropertyIDs.PR_TRPARENTDELETED }, null)[0, 0]);
            Assert.Equal(_manager.GetIdsForNames(null, false).Length, _manager.GetNamesForIds(null, null).GetLength(0));
        }

        #endregion

        #region Notifications

        [Fact]
        public void ARepeatedNotificationIsDeliveredOnceAndAnUnregisteredSinkGetsNone()
        {
            var sinks = new NotificationSink();
            var kept = new NativeProvider();
            var dropped = new NativeProvider();
            sinks.RegisterSink(kept);
            var droppedId = sinks.RegisterSink(dropped);
            sinks.UnregisterSink(droppedId);
            var since = DateTime.UtcNow;

            sinks.ItemChanged(new byte[] { 1, 2 }, NotificationType.ItemChanged);
            sinks.ItemChanged(new byte[] { 1, 2 }, NotificationType.ItemChanged);
            sinks.ItemChanged(new byte[] { 1, 2 }, NotificationType.ItemDeleted);

            Assert.NotNull(kept.WaitForNotification(n => n.Type == NotificationType.ItemDeleted, since, TimeSpan.FromSeconds(5)));
            Assert.Equal(new[] { NotificationType.ItemChanged, NotificationType.ItemDeleted }, kept.Notifications.Select(n => n.Type).ToArray());
            Assert.Empty(dropped.Notifications);
        }

        #endregion

        private string ErrorText(uint code)
        {
            string message, component;
            uint context;
            _fixture.Store.GetErrorInfo(code, out message, out component, out context);
            return message;
        }
    }
}
