// Stand-in for Redemption's RDOSession (a COM library over Extended MAPI, which can't be had). It works
// on the MAPI session Outlook hands over in MAPIOBJECT (here the Outlook stand-in's NameSpace): folders
// and messages are opened by entry id and wrap the same in-memory folders and items Outlook shows.
// A session whose MAPIOBJECT was never set is not logged on, and every call on it fails as in
// Redemption (MAPI_E_NOT_INITIALIZED).
using System;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public interface IRDOSession
    {
        object MAPIOBJECT { get; set; }

        RDOMail GetMessageFromID(string EntryIDMessage, object EntryIDStore = null, object Flags = null);

        RDOFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null, object Flags = null);
    }

    public class RDOSession : IRDOSession
    {
        private const int MapiENotInitialized = unchecked((int)0x80040605);
        private NameSpace _session;

        /// <summary>Logs the session on to the MAPI session Outlook gives (Namespace.MAPIOBJECT).</summary>
        public object MAPIOBJECT
        {
            get { return _session; }
            set
            {
                var session = value as NameSpace;
                if (session == null)
                    throw new COMException("MAPIOBJECT must be a MAPI session.", unchecked((int)0x80070057));
                _session = session;
            }
        }

        /// <summary>The profile's work-offline state.</summary>
        public bool Offline
        {
            get { return Session.Offline; }
            set { Session.Offline = value; }
        }

        public RDOMail GetMessageFromID(string EntryIDMessage, object EntryIDStore = null, object Flags = null)
        {
            var mail = Session.GetItemFromID(EntryIDMessage, EntryIDStore) as MailItem;
            if (mail == null)
                throw new COMException("The message " + EntryIDMessage + " is not a mail.", unchecked((int)0x8004010F));
            return new RDOMail(mail);
        }

        /// <summary>Every folder opens as an RDOFolder2.</summary>
        public RDOFolder GetFolderFromID(string EntryIDFolder, object EntryIDStore = null, object Flags = null)
        {
            return new RDOFolder2(Session, Session.GetFolderFromID(EntryIDFolder, EntryIDStore));
        }

        private NameSpace Session
        {
            get
            {
                if (_session == null)
                    throw new COMException("The RDOSession is not logged on.", MapiENotInitialized);
                return _session;
            }
        }
    }

    public class RDOFolder
    {
        private readonly NameSpace _session;
        private readonly MAPIFolder _folder;

        internal RDOFolder(NameSpace session, MAPIFolder folder)
        {
            _session = session;
            _folder = folder;
        }

        public string EntryID
        {
            get { return _folder.EntryID; }
        }

        public RDOStore Store
        {
            get { return new RDOStore(_session, _folder.Store); }
        }
    }

    /// <summary>The folder interface of Redemption's later versions; it adds to RDOFolder what 007 needs none of.</summary>
    public class RDOFolder2 : RDOFolder
    {
        internal RDOFolder2(NameSpace session, MAPIFolder folder) : base(session, folder)
        {
        }
    }

    public class RDOStore
    {
        private readonly NameSpace _session;
        private readonly Store _store;

        internal RDOStore(NameSpace session, Store store)
        {
            _session = session;
            _store = store;
        }

        public string Name
        {
            get { return _store.DisplayName; }
        }

        /// <summary>The store's search root (MAPI's finder folder).</summary>
        public RDOFolder SearchRootFolder
        {
            get { return new RDOFolder(_session, _store.SearchRoot); }
        }
    }
}
