// Stand-in for Outlook's Application object (Microsoft.Office.Interop.Outlook; Outlook is not rebuilt):
// one in-memory Outlook with its MAPI session, a main window (Explorer) and the ItemSend event. A new
// Application has the default store "Personal Folders" with Outlook's default folders.
using System;

namespace Microsoft.Office.Interop.Outlook
{
    public class Application
    {
        private readonly NameSpace _session;
        private readonly Explorer _explorer;

        public Application()
        {
            Version = "12.0.6423.1000";
            _session = new NameSpace(this);
            _explorer = new Explorer(_session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
        }

        /// <summary>Outlook's version; 12 is Outlook 2007.</summary>
        public string Version { get; set; }

        public NameSpace Session
        {
            get { return _session; }
        }

        public event ApplicationEvents_11_ItemSendEventHandler ItemSend;

        /// <summary>Only "MAPI" is a namespace Outlook knows.</summary>
        public NameSpace GetNamespace(string Type)
        {
            if (!"MAPI".Equals(Type, StringComparison.OrdinalIgnoreCase))
                throw new System.Runtime.InteropServices.COMException("Unknown namespace " + Type);
            return _session;
        }

        public Explorer ActiveExplorer()
        {
            return _explorer;
        }

        /// <summary>A new unsaved item; Save puts it into the default folder of its kind.</summary>
        public object CreateItem(OlItemType ItemType)
        {
            switch (ItemType)
            {
                case OlItemType.olMailItem:
                    return new MailItem(_session, _session.GetDefaultFolder(OlDefaultFolders.olFolderDrafts));
                case OlItemType.olContactItem:
                    return new ContactItem(_session, _session.GetDefaultFolder(OlDefaultFolders.olFolderContacts));
                case OlItemType.olAppointmentItem:
                    return new AppointmentItem(_session, _session.GetDefaultFolder(OlDefaultFolders.olFolderCalendar));
                default:
                    throw new System.Runtime.InteropServices.COMException("The stand-in Outlook makes no " + ItemType);
            }
        }

        /// <summary>Raised by MailItem.Send before the mail leaves; a handler may cancel it.</summary>
        internal bool RaiseItemSend(object item)
        {
            bool cancel = false;
            var handler = ItemSend;
            if (handler != null)
                handler(item, ref cancel);
            return !cancel;
        }
    }
}
