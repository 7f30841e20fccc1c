using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Ical.Net;
using Ical.Net.Collections;
using Ical.Net.Interfaces;
using MellaLor.ExtendedMapi.Helpers;
using MellaLor.ExtendedMapi.Helpers.DeadlineAssistant;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.ElvoLix.Resources;

namespace MellaLor.ExtendedMapi.Business.Folders
{
    /// <summary>
    /// One calendar of the web service (a FolderProps of the provider metadata) as an Outlook
    /// calendar folder. Its events come from the agent (ContentManager), are turned into MAPI
    /// properties by CalendarEventFactory and kept in the Cache; events Outlook creates, changes or
    /// deletes are turned back into iCal by ICalEventFactory and sent to the agent. Changes the agent
    /// reports for this calendar reload the items and notify the client.
    /// </summary>
    public class CalendarFolder : MessageStoreFolder
    {
        /// <summary>Identifiers asked for in one request to the agent.</summary>
        private const int ItemsPerRequest = 50;

        /// <summary>
        /// ICalEventFactory keeps the properties of the last SerializeCalendarItem in a static field
        /// that GetDDayCalColl reads, so the two calls of every folder run under one lock.
        /// </summary>
        private static readonly object SerializeLock = new object();

        private readonly object _itemsLock = new object();
        private readonly Cache _cache = new Cache();
        private readonly AttachmentCache _attachCache;
        private readonly ContentManager _contentManager;
        private readonly FolderProps _folderProps;
        private readonly CalendarEventFactory _eventFactory;
        private readonly ICalEventFactory _iCalEventFactory;
        private readonly ReminderUpdateQueueLoader _reminderUpdateQueueLoader;

        public CalendarFolder(SpecialFolderType parent, byte[] entryId, PersistentNamedPropertyManager propManager,
                              AttachmentCache attachCache, ContentManager contentManager, FolderProps folderProps)
            : base(propManager, entryId, parent)
        {
            _attachCache = attachCache;
            _contentManager = contentManager;
            _folderProps = folderProps;
            _eventFactory = new CalendarEventFactory(attachCache, _cache, folderProps, GetCategories());
            _iCalEventFactory = new ICalEventFactory(attachCache);
            _reminderUpdateQueueLoader = new ReminderUpdateQueueLoader(this);

            _contentManager.OnCalendarDataChanged += OnCalendarDataChanged;

            // The folder is announced to the client after it is built, so it comes with its items.
            try
            {
                Reload(false);
            }
            catch (Exception ex)
            {
                ProductConnection.Logger.Error(string.Format("The items of calendar {0} could not be loaded.", _folderProps.ID), ex);
            }
        }

        public string FolderClientId
        {
            get { return _folderProps.ID; }
        }

        public Cache GetCache()
        {
            return _cache;
        }

        /// <summary>
        /// Accepts its own folder ID and the IDs of events of this calendar (the calendar's client ID
        /// is the extra information of an event ID); temporary event IDs (new items not saved yet)
        /// are taken by the first calendar folder asked.
        /// </summary>
        public override bool IsMine(int iType, byte[] entryId)
        {
            if (entryId == null)
                return false;
            if (iType == (int) SpecialFolderType.Calendar)
                return IsFolderId(entryId);
            if (iType == (int) SpecialFolderType.Event)
                return IsTemporaryId(entryId) || EntryIdHelper.GetExtraInformation(entryId) == _folderProps.ID;
            return false;
        }

        /// <summary>The folder itself is removed from the store when the connection is lost.</summary>
        internal override void OnParentSet(MessageStoreFolder parentFolder)
        {
            if (parentFolder == null)
            {
                _contentManager.OnCalendarDataChanged -= OnCalendarDataChanged;
                _reminderUpdateQueueLoader.Reset();
            }
        }

        protected override SpecialFolderType GetFolderTypeInternal()
        {
            return SpecialFolderType.Calendar;
        }

        #region Reading

        public override Property[] GetItemProperties(byte[] entryId)
        {
            if (IsFolderId(entryId))
                return GetFolderProperties(entryId);

            var calendarEvent = _cache.Get(entryId);
            return calendarEvent == null ? null : calendarEvent.GetAll().ToArray();
        }

        /// <summary>What every new message of this calendar starts with (GetDefaultMessageProperties).</summary>
        public override List<Property> GetProductProperties()
        {
            return new List<Property>
            {
                Properties.Find(PropertyIDs.PR_PRODUCTFAMILY).Clone(_folderProps.CurrentProduct.ProductFamily.ToString()),
                Properties.Find(PropertyIDs.PR_FOLDERCLIENTNAME).Clone(_folderProps.ClientName),
                Properties.Find(PropertyIDs.PR_FOLDERCLIENTID).Clone(_folderProps.ID),
                Properties.Find(PropertyIDs.PR_PARENT_ENTRYID).Clone(EntryId)
            };
        }

        /// <summary>A calendar has no subfolders.</summary>
        public override List<List<Property>> GetItemHeirarchyTable(byte[] entryId)
        {
            return null;
        }

        public override List<List<Property>> GetItemContentTableData(byte[] entryid = null)
        {
            return _cache.Select(calendarEvent => calendarEvent.GetAll()).ToList();
        }

        /// <summary>
        /// The file attachments of the event (subAttachmentIndex uint.MaxValue) or of one of its
        /// exceptions (the exception's attachment number); the event's own table also lists the
        /// exceptions, which Outlook keeps as embedded messages.
        /// </summary>
        public override List<List<Property>> GetItemAttachmentTableData(byte[] entryId, uint subAttachmentIndex)
        {
            var rows = new List<List<Property>>();
            var attachments = _attachCache.Get(entryId);
            if (attachments != null)
            {
                rows.AddRange(attachments.ToList()
                                         .Where(a => a.SubAttachmentNumber == subAttachmentIndex)
                                         .Select(a => a.AttachmentProperties.ToList()));
            }

            var calendarEvent = _cache.Get(entryId);
            if (calendarEvent != null && subAttachmentIndex == uint.MaxValue)
            {
                rows.AddRange(calendarEvent.GetAttachmentMessages().Select(m => m.AttachProperties.ToList()));
            }

            return rows;
        }

        /// <summary>
        /// A file attachment's properties; its content is downloaded first when only its URL is
        /// known. For an exception, the properties of its attachment.
        /// </summary>
        public override Property[] GetAttachmentProperties(byte[] entryId, uint attachIndex)
        {
            var attachments = _attachCache.Get(entryId);
            var attachment = attachments == null ? null : attachments.ToList().FirstOrDefault(a => a.AttachmentNumber == attachIndex);
            if (attachment != null)
            {
                EnsureAttachmentContent(attachment);
                return attachment.AttachmentProperties;
            }

            var calendarEvent = _cache.Get(entryId);
            var message = calendarEvent == null ? null : calendarEvent.GetAttachmentMessage(attachIndex);
            return message == null ? null : message.AttachProperties.ToArray();
        }

        /// <summary>The message properties of one exception (the embedded message of attachment attachIndex).</summary>
        public override List<Property> GetRecurrenceInstances(byte[] entryId, uint attachIndex)
        {
            var calendarEvent = _cache.Get(entryId);
            var message = calendarEvent == null ? null : calendarEvent.GetAttachmentMessage(attachIndex);
            return message == null ? null : new List<Property>(message.MessageProperties);
        }

        /// <summary>One row per exception of a recurring event: its attachment properties.</summary>
        public override List<List<Property>> GetItemRecurrenceTable(byte[] entryId)
        {
            var calendarEvent = _cache.Get(entryId);
            if (calendarEvent == null)
                return null;

            return calendarEvent.GetAttachmentMessages().Select(m => m.AttachProperties.ToList()).ToList();
        }

        #endregion

        #region Writing

        /// <summary>
        /// Sends the new event to the server and keeps what comes back; returns the event's entry ID.
        /// </summary>
        public override byte[] CreateNewItem(byte[] parentId, List<Property> properties)
        {
            if (!_contentManager.IsConnected)
                ErrorHandling.ThrowComException(ErrorHandling.Errors.DisconnectedCreate);

            CalendarEvent[] created;
            lock (_itemsLock)
            {
                CalDavSendResponse response;
                IICalendarCollection calendars;
                lock (SerializeLock)
                {
                    var vcal = _iCalEventFactory.SerializeCalendarItem(properties, true, null);
                    response = _contentManager.SendCalendarToServer(vcal, false, _folderProps.ID, MatterIdOf(properties)) as CalDavSendResponse;
                    if (response == null)
                        ErrorHandling.ThrowComException(ErrorHandling.Errors.GeneralCreateError);
                    if (response.StatusCode == 403)
                        ErrorHandling.ThrowComException(ErrorHandling.Errors.Forbidden);

                    calendars = _iCalEventFactory.GetDDayCalColl(vcal, response, true);
                }

                created = _eventFactory.CreateCalendarEvent(calendars, false);
                if (created.Length == 0)
                    ErrorHandling.ThrowComException(ErrorHandling.Errors.GeneralCreateError);
                foreach (var calendarEvent in created)
                    _cache.AddOrReplace(calendarEvent);
            }

            // The attachments Outlook added under the temporary ID now belong to the event.
            var temporaryId = properties.FirstOrDefault(p => p.Identifier == PropertyIDs.PR_TEMPORARYENTRYID);
            if (temporaryId != null && temporaryId.Value is byte[])
                _attachCache.Remove((byte[]) temporaryId.Value);

            return created[0].EntryId;
        }

        /// <summary>
        /// Merges the changed properties into the cached event. Changes the server must know are
        /// sent and the server's version kept; a changed reminder alone is sent in the background;
        /// anything else stays local. Deadline and task events take reminder changes only.
        /// </summary>
        public override byte[] UpdateItem(byte[] entryId, object[,] properties)
        {
            var calendarEvent = _cache.Get(entryId);
            if (calendarEvent == null)
                return null;
            if (!_contentManager.IsConnected)
                ErrorHandling.ThrowComException(ErrorHandling.Errors.DisconnectedUpdate);

            var newProperties = properties.FromMAPIPropertyArray(Properties);
            var oldProperties = calendarEvent.GetAll();
            var merged = Merge(oldProperties, newProperties);

            // The event as it would be saved is compared with the event as it is.
            var eventType = EventTypeOf(calendarEvent);
            if ((eventType == EventType.DeadlineCalculator || eventType == EventType.Task) &&
                !DAUtilities.ChangesAreAllowed(oldProperties.ToArray(), merged))
            {
                ErrorHandling.ThrowComException(eventType == EventType.Task
                    ? ErrorHandling.Errors.TaskEventSave
                    : ErrorHandling.Errors.DeadlineCalcSave);
            }

            lock (_itemsLock)
            {
                CalDavSendResponse response;
                IICalendarCollection calendars;
                lock (SerializeLock)
                {
                    var vcal = _iCalEventFactory.SerializeCalendarItem(merged, false, calendarEvent);
                    if (!calendarEvent.UpdateNeeded)
                    {
                        if (calendarEvent.ReminderUpdateNeeded)
                        {
                            var reminderProperties = _reminderUpdateQueueLoader.QueueReminderUpdate(merged,
                                new ReminderUpdateRequest { VCalString = vcal, MatterId = MatterIdOf(merged) });
                            calendarEvent.SetProperties(reminderProperties);
                        }

                        calendarEvent.SetProperties(newProperties);
                        return entryId;
                    }

                    response = _contentManager.SendCalendarToServer(vcal, false, _folderProps.ID, MatterIdOf(merged)) as CalDavSendResponse;
                    if (response == null)
                        return null;
                    if (response.StatusCode == 403)
                        ErrorHandling.ThrowComException(ErrorHandling.Errors.ForbiddenUpdate);

                    calendars = _iCalEventFactory.GetDDayCalColl(vcal, response, false);
                }

                var updated = _eventFactory.CreateCalendarEvent(calendars, false);
                if (updated.Length == 0)
                    return null;
                foreach (var updatedEvent in updated)
                {
                    if (!EntryIdsEqual(updatedEvent.EntryId, entryId))
                        _cache.Remove(entryId);
                    _cache.AddOrReplace(updatedEvent);
                }

                return updated[0].EntryId;
            }
        }

        /// <summary>
        /// Sent by the reminder queue (reminderOnly) with the iCal of an event whose reminder was
        /// snoozed, dismissed or changed.
        /// </summary>
        public void UpdateCalendarItem(string vcal, string matterId, bool reminderOnly)
        {
            var response = _contentManager.SendCalendarToServer(vcal, false, _folderProps.ID, matterId) as CalDavSendResponse;
            if (response == null || response.StatusCode == 403)
            {
                ProductConnection.Logger.WarnFormat("The {0}update of an event of calendar {1} was refused.",
                                                    reminderOnly ? "reminder " : "", _folderProps.ID);
            }
        }

        /// <summary>Deletes the event on the server (its iCal names it) and drops it here.</summary>
        public override bool DeleteItem(byte[] entryId)
        {
            var calendarEvent = _cache.Get(entryId);
            if (calendarEvent == null)
                return false;
            if (!_contentManager.IsConnected)
                ErrorHandling.ThrowComException(ErrorHandling.Errors.DisconnectedDelete);

            var eventType = EventTypeOf(calendarEvent);
            if (eventType == EventType.DeadlineCalculator)
                ErrorHandling.ThrowComException(ErrorHandling.Errors.DeadlineCalcDelete);
            if (eventType == EventType.Task)
                ErrorHandling.ThrowComException(ErrorHandling.Errors.TaskEventDelete);

            lock (_itemsLock)
            {
                string vcal;
                lock (SerializeLock)
                {
                    // Marked deleted (X-ISDELETED): the agent applies this iCal to its cache, where only a deletion mark removes the event.
                    var deleted = calendarEvent.GetAll();
                    deleted.Add(Properties.Find(PropertyIDs.PR_TRITEMDELETED).Clone(true));
                    vcal = _iCalEventFactory.SerializeCalendarItem(deleted, false, calendarEvent, true);
                }

                CalDavDeleteResponse response;
                try
                {
                    response = _contentManager.DeleteCalendarItems(vcal, _folderProps.ID);
                }
                catch (Exception ex)
                {
                    ProductConnection.Logger.Error("The event could not be deleted on the server.", ex);
                    return false;
                }

                if (response == null || !response.Success)
                {
                    if (response != null && response.FailedRequests.Any(f => f.StatusCode == HttpStatusCode.Forbidden))
                        ErrorHandling.ThrowComException(ErrorHandling.Errors.ForbiddenDelete);
                    return false;
                }

                _cache.Remove(entryId);
                DropAttachments(entryId);
            }

            return true;
        }

        /// <summary>Outlook saves an exception of a recurring event as an embedded message.</summary>
        public override void CreateOrUpdateAttachmentMessage(byte[] itemId, object[,] attachProperties, uint attachID,
                                                             object[,] messageProperties)
        {
            var calendarEvent = _cache.Get(itemId);
            if (calendarEvent == null)
                return;

            var message = new AttachmentMessage(attachProperties.FromMAPIPropertyArray(Properties),
                                                messageProperties.FromMAPIPropertyArray(Properties));
            message.SetAttachmentNumber(attachID);
            message.CreateOrUpdateAttachmentMessageWasCalled = true;
            calendarEvent.AddOrUpdateAttachmentMessage(message);
        }

        /// <summary>
        /// Copies the file Outlook hands over into the Outlook data folder and keeps the attachment
        /// for the event (or the temporary ID of an event not saved yet); sent with the next save.
        /// </summary>
        public override void CreateOrUpdateAttachment(byte[] itemId, object[,] properties, uint attachID, string filename,
                                                      uint subAttachID)
        {
            var existing = _attachCache.Get(itemId);
            var previous = existing == null ? null : existing.ToList().FirstOrDefault(a => a.AttachmentNumber == attachID);

            var attachProperties = properties.FromMAPIPropertyArray(Properties);
            if (!attachProperties.Any(p => p.Identifier == PropertyIDs.PR_ATTACH_NUM))
                attachProperties.Add(Properties.Find(PropertyIDs.PR_ATTACH_NUM).Clone(attachID));

            var attachment = new AttachmentItem
            {
                AttachmentNumber = attachID,
                SubAttachmentNumber = subAttachID,
                CreateOrUpdateAttachmentWasCalled = true,
                GuidPathFileName = previous == null ? null : previous.GuidPathFileName,
                URL = previous == null ? null : previous.URL
            };
            attachment.SetValuesFromProps(attachProperties.ToArray());
            attachment.WriteContentsToGuidFile(filename, null, previous == null);
            _attachCache.AddOrUpdate(itemId, new List<AttachmentItem> { attachment });

            if (previous != null && previous.GuidPathFileName != attachment.GuidPathFileName)
                previous.DeleteGuidFile();
        }

        public override void DeleteAttachment(byte[] itemId, uint index)
        {
            var calendarEvent = _cache.Get(itemId);
            var attachments = _attachCache.Get(itemId);
            var attachment = attachments == null ? null : attachments.ToList().FirstOrDefault(a => a.AttachmentNumber == index);
            if (attachment != null)
            {
                attachments.Remove(attachment);
                attachment.DeleteGuidFile();
            }
            else if (calendarEvent != null)
            {
                var message = calendarEvent.GetAttachmentMessage(index);
                if (message != null)
                    calendarEvent.DeleteAttachmentMessage(message);
            }

            // The next save sends the event without it.
            if (calendarEvent != null)
                calendarEvent.UpdateNeeded = true;
        }

        #endregion

        #region Server data

        /// <summary>
        /// What the agent reports for this calendar: a reset reloads it; changed items are read
        /// again; removed ones (named by their X-UID) are dropped. The client is told of each.
        /// </summary>
        private void OnCalendarDataChanged(CalendarDataChange change)
        {
            if (change == null || change.FolderId != _folderProps.ID)
                return;

            Task.Run(() =>
            {
                try
                {
                    var identifiers = change.ItemIdentifiers.ToList();
                    switch (change.Action)
                    {
                        case CalendarDataAction.Delete:
                        case CalendarDataAction.OnlyRemove:
                            RemoveByServerId(identifiers);
                            break;
                        case CalendarDataAction.AddOrUpdate:
                        case CalendarDataAction.Edit:
                            if (identifiers.Any())
                                LoadItems(identifiers, true);
                            else
                                Reload(true);
                            break;
                        default:
                            Reload(true);
                            break;
                    }
                }
                catch (Exception ex)
                {
                    ProductConnection.Logger.Error(string.Format("The change of calendar {0} could not be applied.", _folderProps.ID), ex);
                }
            });
        }

        /// <summary>Reads every item of the calendar; items the server no longer has are dropped.</summary>
        private void Reload(bool notify)
        {
            var identifiers = _contentManager.GetCalenderItemIdentifiers(_folderProps.ID).ToList();
            lock (_itemsLock)
            {
                var loaded = ReadFromServer(identifiers);
                var keep = new HashSet<byte[]>(loaded.Select(e => e.EntryId), new ByteArrayComparer());
                var removed = _cache.Where(e => !keep.Contains(e.EntryId)).Select(e => e.EntryId).ToList();
                foreach (var entryId in removed)
                {
                    _cache.Remove(entryId);
                    DropAttachments(entryId);
                }

                var changes = Store(loaded);
                if (notify)
                    Notify(changes, removed);
            }
        }

        private void LoadItems(List<string> identifiers, bool notify)
        {
            lock (_itemsLock)
            {
                var changes = Store(ReadFromServer(identifiers));
                if (notify)
                    Notify(changes, new List<byte[]>());
            }
        }

        private void RemoveByServerId(List<string> serverIds)
        {
            lock (_itemsLock)
            {
                var removed = _cache.Where(e => serverIds.Contains(ServerIdOf(e))).Select(e => e.EntryId).ToList();
                foreach (var entryId in removed)
                {
                    _cache.Remove(entryId);
                    DropAttachments(entryId);
                }

                Notify(new Dictionary<byte[], NotificationType>(), removed);
            }
        }

        /// <summary>
        /// Keeps the events; an event the server now knows under another UID (a new event is kept
        /// under the server's ID until the server sends it back) replaces the one of the same X-UID.
        /// </summary>
        private Dictionary<byte[], NotificationType> Store(IEnumerable<CalendarEvent> events)
        {
            var changes = new Dictionary<byte[], NotificationType>(new ByteArrayComparer());
            foreach (var calendarEvent in events)
            {
                var serverId = ServerIdOf(calendarEvent);
                if (!string.IsNullOrEmpty(serverId))
                {
                    foreach (var stale in _cache.Where(e => ServerIdOf(e) == serverId && !EntryIdsEqual(e.EntryId, calendarEvent.EntryId)).ToList())
                    {
                        _cache.Remove(stale.EntryId);
                        changes[stale.EntryId] = NotificationType.ItemDeleted;
                    }
                }

                changes[calendarEvent.EntryId] = _cache.Get(calendarEvent.EntryId) == null
                    ? NotificationType.ItemCreated
                    : NotificationType.ItemChanged;
                _cache.AddOrReplace(calendarEvent);
            }

            return changes;
        }

        /// <summary>The events of these identifiers, read in groups; series and exceptions are joined.</summary>
        private CalendarEvent[] ReadFromServer(List<string> identifiers)
        {
            if (identifiers.Count == 0)
                return new CalendarEvent[0];

            var calendars = new CalendarCollection();
            for (int i = 0; i < identifiers.Count; i += ItemsPerRequest)
            {
                var group = identifiers.Skip(i).Take(ItemsPerRequest).ToList();
                var response = _contentManager.GetCalendarItemsFromServer(false, _folderProps.ID, group) as CalDavGetResponse;
                if (response == null || string.IsNullOrEmpty(response.ResponseString))
                    continue;

                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(response.ResponseString)))
                {
                    calendars.AddRange(Calendar.LoadFromStream(stream));
                }
            }

            return _eventFactory.CreateCalendarEvent(calendars, false);
        }

        private void Notify(Dictionary<byte[], NotificationType> changes, List<byte[]> removed)
        {
            var sink = ProductConnection.notificationSink;
            if (sink == null)
                return;

            foreach (var entryId in removed)
                sink.ItemChanged(entryId, NotificationType.ItemDeleted, TableNotificationType.None);
            foreach (var change in changes)
                sink.ItemChanged(change.Key, change.Value, TableNotificationType.None);

            if (removed.Count + changes.Count == 0)
                return;
            sink.ItemChanged(EntryId, NotificationType.TableModified, TableNotificationType.ContentsTable);
            sink.ItemChanged(ProductConnection.FolderTypeToEntryId(SpecialFolderType.Reminder), NotificationType.TableModified,
                             TableNotificationType.ContentsTable);
        }

        /// <summary>
        /// An attachment whose content is on the server only (its URL) is downloaded into its file.
        /// </summary>
        private void EnsureAttachmentContent(AttachmentItem attachment)
        {
            if (string.IsNullOrEmpty(attachment.URL) || string.IsNullOrEmpty(attachment.GuidPathFileName) ||
                (File.Exists(attachment.GuidPathFileName) && new FileInfo(attachment.GuidPathFileName).Length > 0))
                return;

            var response = _contentManager.DownloadAttachment(attachment.URL, false, _folderProps.ID) as CalDavDownloadAttachmentResponse;
            if (response == null || response.StatusCode != 200 || response.ResponseString == null)
                ErrorHandling.ThrowComException(ErrorHandling.Errors.DownloadAttachment);

            // The agent sends the content as hexadecimal text.
            var hex = response.ResponseString;
            var content = new byte[hex.Length / 2];
            for (int i = 0; i < content.Length; i++)
                content[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            attachment.WriteContentToFile(attachment.GuidPathFileName, content);
        }

        private CategoriesDavList GetCategories()
        {
            try
            {
                return _contentManager.GetCalCategories();
            }
            catch (Exception ex)
            {
                ProductConnection.Logger.Warn("The calendar categories could not be read.", ex);
                return null;
            }
        }

        #endregion

        #region Helpers

        private Property[] GetFolderProperties(byte[] entryId)
        {
            var name = ProductConnection._resourceStrings.GetResourceByKey("DAV.Calendar.Store.CalendarName20102013");
            if (string.IsNullOrEmpty(name))
                name = "Calendar";
            if (!string.IsNullOrEmpty(_folderProps.ClientName))
                name = string.Format("{0} ({1})", name, _folderProps.ClientName);

            return new[]
            {
                Properties.Find(PropertyIDs.PA_ITEM_IDENTIFIER).Clone(_folderProps.ID),
                Properties.Find(PropertyIDs.PR_INSTANCE_KEY).Clone(Encoding.UTF8.GetBytes(_folderProps.ID)),
                Properties.Find(PropertyIDs.PR_RECORD_KEY).Clone(Encoding.UTF8.GetBytes(_folderProps.ID)),
                Properties.Find(PropertyIDs.PR_ENTRYID).Clone(entryId),
                Properties.Find(PropertyIDs.PR_DISPLAY_NAME).Clone(name),
                Properties.Find(PropertyIDs.PR_CONTENT_COUNT).Clone(_cache.Count),
                Properties.Find(PropertyIDs.PR_CONTENT_UNREAD).Clone(0),
                Properties.Find(PropertyIDs.PR_SELECTABLE).Clone(true),
                Properties.Find(PropertyIDs.PR_SUBFOLDERS).Clone(false),
                Properties.Find(PropertyIDs.PR_FOLDER_CHILD_COUNT).Clone(0),
                Properties.Find(PropertyIDs.PR_STATUS).Clone(0),
                Properties.Find(PropertyIDs.PR_ASSOC_CONTENT_COUNT).Clone(0),
                Properties.Find(PropertyIDs.PR_ACCESS).Clone(OutlookConstants.ACCESS_READ | OutlookConstants.ACCESS_MODIFY |
                                                             OutlookConstants.ACCESS_DELETE | OutlookConstants.ACCESS_CREATE_CONTENTS),
                Properties.Find(PropertyIDs.PR_ACCESS_LEVEL).Clone(OutlookConstants.ACCESS_MODIFY),
                Properties.Find(PropertyIDs.PR_CONTAINER_CLASS).Clone("IPF.Appointment"),
                Properties.Find(PropertyIDs.PR_DEPTH).Clone(1),
                Properties.Find(PropertyIDs.PR_DISPLAY_TYPE).Clone(DisplayTypes.DT_FOLDER),
                Properties.Find(PropertyIDs.PR_EXTENDED_FOLDER_FLAGS).Clone(EXTENDED_FOLDER_FLAGS),
                Properties.Find(PropertyIDs.PR_PARENT_ENTRYID).Clone(ProductConnection.FolderTypeToEntryId(Parent)),
                Properties.Find(PropertyIDs.PR_OUTLOOKSTORETYPE_PRIVATE).Clone(0),
                Properties.Find(PropertyIDs.PR_CONTAINER_CONTENTS).Clone(1),
                Properties.Find(PropertyIDs.PR_CONTAINER_HIERARCHY).Clone(1),
                Properties.Find(PropertyIDs.PR_FOLDER_ASSOCIATED_CONTENTS).Clone(1),
                Properties.Find(PropertyIDs.PR_OBJECT_TYPE).Clone(MAPIObjectType.MAPI_FOLDER),
                Properties.Find(PropertyIDs.PR_FOLDER_TYPE).Clone(FolderType.FOLDER_GENERIC),
                Properties.Find(PropertyIDs.PR_PRODUCTFAMILY).Clone(_folderProps.CurrentProduct.ProductFamily.ToString()),
                Properties.Find(PropertyIDs.PR_FOLDERCLIENTNAME).Clone(_folderProps.ClientName),
                Properties.Find(PropertyIDs.PR_FOLDERCLIENTID).Clone(_folderProps.ID)
            };
        }

        private bool IsFolderId(byte[] entryId)
        {
            return EntryIdsEqual(entryId, EntryId);
        }

        private static bool IsTemporaryId(byte[] entryId)
        {
            return entryId.Length > 0 && entryId[0] == 0xFF;
        }

        private static bool EntryIdsEqual(byte[] first, byte[] second)
        {
            return new ByteArrayComparer().Equals(first, second);
        }

        /// <summary>The changed properties over the old ones, one per tag.</summary>
        private static List<Property> Merge(IEnumerable<Property> oldProperties, IEnumerable<Property> newProperties)
        {
            var merged = new List<Property>(oldProperties);
            foreach (var property in newProperties)
            {
                var index = merged.FindIndex(p => p.Identifier == property.Identifier);
                if (index >= 0)
                    merged[index] = property;
                else
                    merged.Add(property);
            }

            return merged;
        }

        /// <summary>The event's identity on the server (X-UID, kept as PR_INTERNET_MESSAGE_ID).</summary>
        private static string ServerIdOf(CalendarEvent calendarEvent)
        {
            var property = calendarEvent.GetProperty(PropertyIDs.PR_INTERNET_MESSAGE_ID);
            return property == null ? null : property.Value as string;
        }

        private static string MatterIdOf(IEnumerable<Property> properties)
        {
            var property = properties.FirstOrDefault(p => p.Identifier == PropertyIDs.PR_MATTERID);
            var matterId = property == null ? null : property.Value as string;
            return string.IsNullOrEmpty(matterId) ? null : matterId;
        }

        private static EventType EventTypeOf(CalendarEvent calendarEvent)
        {
            var property = calendarEvent.GetProperty(PropertyIDs.PR_EVENTTYPE);
            EventType eventType;
            return property != null && Enum.TryParse(Convert.ToString(property.Value), out eventType)
                ? eventType
                : EventType.Default;
        }

        private void DropAttachments(byte[] entryId)
        {
            var attachments = _attachCache.Get(entryId);
            if (attachments == null)
                return;
            foreach (var attachment in attachments.ToList())
                attachment.DeleteGuidFile();
            _attachCache.Remove(entryId);
        }

        #endregion
    }
}
