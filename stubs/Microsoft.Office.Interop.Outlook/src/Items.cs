// Stand-in for Outlook's Items collection (Microsoft.Office.Interop.Outlook; Outlook is not rebuilt):
// the items stored in a folder, in the folder's sort order, with the ItemAdd, ItemChange and ItemRemove
// events an add-in listens to. Events are raised on the thread that made the change.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Office.Interop.Outlook
{
    public class Items : IEnumerable<object>
    {
        private readonly MAPIFolder _folder;
        private readonly List<OutlookItem> _items = new List<OutlookItem>();
        private Func<OutlookItem, object> _sortKey;
        private bool _descending;

        internal Items(MAPIFolder folder)
        {
            _folder = folder;
        }

        public event ItemsEvents_ItemAddEventHandler ItemAdd;

        public event ItemsEvents_ItemChangeEventHandler ItemChange;

        public event ItemsEvents_ItemRemoveEventHandler ItemRemove;

        public int Count
        {
            get { return _items.Count; }
        }

        /// <summary>A new unsaved item of the folder; Save stores it here.</summary>
        public object Add(object Type = null)
        {
            var type = Type == null ? _folder.DefaultItemType : (OlItemType)Convert.ToInt32(Type);
            switch (type)
            {
                case OlItemType.olContactItem: return new ContactItem(_folder.Session, _folder);
                case OlItemType.olAppointmentItem: return new AppointmentItem(_folder.Session, _folder);
                default: return new MailItem(_folder.Session, _folder);
            }
        }

        /// <summary>Orders the items by "[ReceivedTime]", "[CreationTime]" or "[Subject]".</summary>
        public void Sort(string Property, object Descending = null)
        {
            switch (Property.Trim('[', ']'))
            {
                case "ReceivedTime": _sortKey = i => i is MailItem ? ((MailItem)i).ReceivedTime : i.CreationTime; break;
                case "CreationTime": _sortKey = i => i.CreationTime; break;
                case "Subject": _sortKey = i => i.Subject ?? string.Empty; break;
                default: throw new System.Runtime.InteropServices.COMException("Cannot sort by " + Property + ".");
            }
            _descending = Descending != null && Convert.ToBoolean(Descending);
        }

        internal IEnumerable<OutlookItem> Stored
        {
            get
            {
                if (_sortKey == null)
                    return _items.ToList();
                return (_descending ? _items.OrderByDescending(_sortKey) : _items.OrderBy(_sortKey)).ToList();
            }
        }

        internal void Store(OutlookItem item)
        {
            _items.Add(item);
            var handler = ItemAdd;
            if (handler != null)
                handler(item);
        }

        internal void Changed(OutlookItem item)
        {
            var handler = ItemChange;
            if (handler != null)
                handler(item);
        }

        internal void Remove(OutlookItem item)
        {
            if (!_items.Remove(item))
                return;
            var handler = ItemRemove;
            if (handler != null)
                handler();
        }

        internal bool Contains(OutlookItem item)
        {
            return _items.Contains(item);
        }

        public IEnumerator<object> GetEnumerator()
        {
            return Stored.Cast<object>().GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
