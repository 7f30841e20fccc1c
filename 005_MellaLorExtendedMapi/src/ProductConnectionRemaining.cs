using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using MellaLor.ExtendedMapi.Business.Folders;
using MellaLor.ExtendedMapi.Helpers;
using MellaLor.Utilities;
using logger = MellaLor.Utilities.Context;

namespace MellaLor.ExtendedMapi
{
    public partial class ProductConnection 
    {
        public void GetErrorInfo(uint errorCode, out string errorMessage, out string errorComponent, out uint componentContext)
        {
            errorComponent = String.Empty;
            componentContext = 0;
            errorMessage = ErrorHandling.GetErrorMessage(errorCode);
        }

        /// <summary>
        /// Base appointment properties for a new item; folder-specific properties are added only
        /// when the entry ID is non-empty and names a known folder.
        /// </summary>
        public object[,] GetDefaultMessageProperties(byte[] entryId)
        {
            var properties = new List<Property>();
            // PR_ message properties --------------------------------------------------
            var creationTime = (long)DateTime.Now.ToFileTime();
            properties.Add(Properties.Find(PropertyIDs.PR_CREATION_TIME).Clone(creationTime));
            properties.Add(Properties.Find(PropertyIDs.PR_DISPLAY_TO).Clone(String.Empty));
            properties.Add(Properties.Find(PropertyIDs.PR_DISPLAY_CC).Clone(String.Empty));
            properties.Add(Properties.Find(PropertyIDs.PR_DISPLAY_BCC).Clone(String.Empty));
            properties.Add(Properties.Find(PropertyIDs.PR_LAST_MODIFICATION_TIME).Clone((long)DateTime.Now.ToFileTime()));
            properties.Add(Properties.Find(PropertyIDs.PR_MESSAGE_ATTACHMENTS).Clone(1));
            properties.Add(Properties.Find(PropertyIDs.PR_MESSAGE_CLASS).Clone("IPM.Appointment.MellaLor"));
            properties.Add(Properties.Find(PropertyIDs.PR_MESSAGE_RECIPIENTS).Clone(1));
            properties.Add(Properties.Find(PropertyIDs.PR_MESSAGE_FLAGS).Clone(1));
            properties.Add(Properties.Find(PropertyIDs.PR_MESSAGE_CC_ME).Clone(false));
            properties.Add(Properties.Find(PropertyIDs.PR_MESSAGE_RECIP_ME).Clone(false));
            properties.Add(Properties.Find(PropertyIDs.PR_MESSAGE_TO_ME).Clone(false));
            properties.Add(Properties.Find(PropertyIDs.PR_NORMALIZED_SUBJECT_W).Clone(String.Empty));
            // A new GUID per call, so each default message gets a distinct search key.
            properties.Add(Properties.Find(PropertyIDs.PR_SEARCH_KEY).Clone(Guid.NewGuid().ToByteArray()));
            properties.Add(Properties.Find(PropertyIDs.PR_APPOINTMENTNOTALLOWPROPOSE).Clone(true));
            // Product specific message proeprties -------------------------------------
            if (entryId != null && entryId.Length > 0)
            {
                int folderType = EntryIdHelper.GetIdType(entryId);
                MessageStoreFolder folder = GetFolderByEntryId(folderType, entryId);
                if (folder != null)
                {
                    List<Property> otherProperties = folder.GetProductProperties();
                    if (otherProperties != null)
                        properties.AddRange(otherProperties);
                }
            }
            return properties.ToArray().ToMAPIPropertyArray(CommonItemProperties);
        }

        public object[,] GetRecurrenceInstances(byte[] entryId, uint attachIndex)
        {
            int folderType = EntryIdHelper.GetIdType(entryId);
            MessageStoreFolder folder = GetFolderByEntryId(folderType, entryId);
            if (folder == null)
                return (null);

            List<Property> props = folder.GetRecurrenceInstances(entryId, attachIndex);
            if (props == null)
                return null;
            return props.ToArray().ToMAPIPropertyArray(null);
        }

        public object[,,] GetItemRecurrenceTable(byte[] entryId, uint attachIndex)
        {
            // The recurrence table is served only for the item itself, shown as the
            // UInt32.MaxValue attachment index; any real attachment index gets null.
            if (attachIndex != UInt32.MaxValue)
                return null;
            int folderType = EntryIdHelper.GetIdType(entryId);
            MessageStoreFolder folder = GetFolderByEntryId(folderType, entryId);
            if (folder == null)
                return (null);

            var tables = folder.GetItemRecurrenceTable(entryId);
            return tables.ToMAPIPropertyTable(null);  // translate the table to Outlook/MAPI compatible formats
        }

        public object[,,] GetItemRecipientsTable(byte[] entryId)
        {
            return null;
        }


        public byte[] CreateTemporaryEntryID()
        {
            // Marked temporary and built from a new GUID, so each call gives a distinct event ID.
            return EntryIdHelper.BuildEntryId(_mapiUID, SpecialFolderType.Event, Guid.NewGuid().ToByteArray(), true, 1);
        }

        public int RegisterNotificationSink(INotificationSink sink)
        {
            return notificationSink.RegisterSink(sink);
        }

        public void UnregisterNotificationSink(int connectionID)
        {
            notificationSink.UnregisterSink(connectionID);
        }
    }
}
