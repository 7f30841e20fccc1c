using System.Collections.Generic;
using System.Linq;
using MellaLor.ExtendedMapi.Helpers;

namespace MellaLor.ExtendedMapi.Business
{
    /// <summary>
    /// One appointment of a calendar folder as the store serves it: its MAPI properties (built by
    /// CalendarEventFactory from the server's iCal) and the attachment messages that carry the
    /// exceptions of a recurring series.
    /// </summary>
    public class CalendarEvent
    {
        private readonly object _lock = new object();
        private readonly List<Property> _properties;
        private readonly List<AttachmentMessage> _attachmentMessages;

        public CalendarEvent(List<Property> properties, List<uint> propsToDelete, List<AttachmentMessage> attachmentMessages)
        {
            // One property per tag: a generator that comes later overrides an earlier one (the
            // static PR_HAS_ATTACH = false by the attachment generator's value, for instance).
            _properties = new List<Property>();
            SetProperties(properties);
            // Properties the generators asked to drop are not served.
            if (propsToDelete != null)
                _properties.RemoveAll(p => propsToDelete.Contains(p.Identifier));
            _attachmentMessages = attachmentMessages ?? new List<AttachmentMessage>();
        }

        /// <summary>Set when the properties Outlook saved differ from what the server last sent.</summary>
        public bool UpdateNeeded { get; set; }
        public bool ReminderModified { get; set; }
        public bool ReminderUpdateNeeded { get; set; }
        public bool ReminderSnoozed { get; set; }

        public byte[] EntryId
        {
            get
            {
                var entryId = GetProperty(PropertyIDs.PR_ENTRYID);
                return entryId == null ? null : entryId.Value as byte[];
            }
        }

        /// <summary>A copy of the properties, one per tag.</summary>
        public List<Property> GetAll()
        {
            lock (_lock)
                return new List<Property>(_properties);
        }

        /// <summary>The property with this tag, or null.</summary>
        public Property GetProperty(uint identifier)
        {
            lock (_lock)
                return _properties.FirstOrDefault(p => p.Identifier == identifier);
        }

        /// <summary>Replaces the properties of the tags given (in place) and adds the others.</summary>
        public void SetProperties(IEnumerable<Property> properties)
        {
            lock (_lock)
            {
                foreach (var property in properties.Where(p => p != null))
                {
                    var index = _properties.FindIndex(p => p.Identifier == property.Identifier);
                    if (index >= 0)
                        _properties[index] = property;
                    else
                        _properties.Add(property);
                }
            }
        }

        public AttachmentMessage[] GetAttachmentMessages()
        {
            lock (_lock)
                return _attachmentMessages.ToArray();
        }

        public AttachmentMessage GetAttachmentMessage(uint attachmentNumber)
        {
            lock (_lock)
                return _attachmentMessages.FirstOrDefault(m => m.GetAttachmentNumber() == attachmentNumber);
        }

        /// <summary>An attachment message with the same number is replaced.</summary>
        public void AddOrUpdateAttachmentMessage(AttachmentMessage attachmentMessage)
        {
            lock (_lock)
            {
                _attachmentMessages.RemoveAll(m => m.GetAttachmentNumber() == attachmentMessage.GetAttachmentNumber());
                _attachmentMessages.Add(attachmentMessage);
            }
        }

        public void DeleteAttachmentMessage(AttachmentMessage attachmentMessage)
        {
            lock (_lock)
                _attachmentMessages.Remove(attachmentMessage);
        }
    }
}
