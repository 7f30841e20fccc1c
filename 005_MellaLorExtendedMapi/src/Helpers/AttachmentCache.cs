/*
 * Caches the attachment items of each calendar item, keyed by its entry ID bytes, and hands out
 * attachment numbers from one counter shared by every key.
 */
using System.Collections.Generic;
using System.Linq;
using MellaLor.ExtendedMapi.Business;

namespace MellaLor.ExtendedMapi.Helpers
{
    public class AttachmentCache
    {
        public enum AddBehavior
        {
            Added, Modified
        }

        public uint CurrentAttachmentNumber
        {
            get; 
            private set;
        }

        /// <summary>
        /// ByteArrayComparer replaces the default reference equality of arrays when keys are
        /// matched.
        /// </summary>
        private readonly Dictionary<byte[], List<AttachmentItem>> _attachments = new Dictionary<byte[], List<AttachmentItem>>(new ByteArrayComparer());

        public AttachmentCache()
        {
            CurrentAttachmentNumber = 0U;
        }

        public uint GetNextAttachmentNumber()
        {
            // Pre-increment, so the first call returns 1 and the next 2; Clear does not reset the
            // counter, so numbers are not reused while the cache lives.
            return ++CurrentAttachmentNumber;
        }

        public AddBehavior AddOrUpdate(byte[] id, List<AttachmentItem> attachments)
        {
            // For a known key each incoming item replaces the one with the same AttachmentNumber
            // (SingleOrDefault expects at most one) or is appended; for a new key the caller's
            // list object itself is stored, so later changes to it show in the cache.
            if (_attachments.ContainsKey(id))
            {
                var itemList = _attachments[id];
                foreach (var attachment in attachments)
                {
                    var itemToRemove =
                        itemList.SingleOrDefault(x => x.AttachmentNumber == attachment.AttachmentNumber);
                    if (itemToRemove != null)
                    {
                        _attachments[id].Remove(itemToRemove);
                    }
                    _attachments[id].Add(attachment);
                }
                return AddBehavior.Modified;
            }
            _attachments.Add(id, attachments);
            return AddBehavior.Added;
        }

        /// <param name="id">Entry ID of PersonalAppointmentItem</param>
        public List<AttachmentItem> Get(byte[] id)
        {
            List<AttachmentItem> cachedValue;
            // A missing key leaves cachedValue null, and that null is returned.
            _attachments.TryGetValue(id, out cachedValue);
            return cachedValue;
        }

        public void Remove(byte[] id)
        {
            _attachments.Remove(id);
        }

        public bool ContainsKey(byte[] key)
        {
            return _attachments.ContainsKey(key);
        }

        public void Clear()
        {
            _attachments.Clear();
        }
    }
}
