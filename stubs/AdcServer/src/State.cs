// Stand-in for the product's web service (ADC), which can't be had: the state it keeps for its
// accounts. Everything clients create is kept here (files themselves on disk) and every answer is
// built from it; the whole of it is saved to <data>/state.json after each change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace AdcServer
{
    public class ServerState
    {
        /// <summary>Accounts by firm name.</summary>
        public Dictionary<string, Account> Accounts = new Dictionary<string, Account>();

        /// <summary>Sign-on token to firm name. Tokens not listed sign on to the default firm.</summary>
        public Dictionary<string, string> Tokens = new Dictionary<string, string>();
    }

    public class Account
    {
        public string FirmName;
        /// <summary>0 Individual, 1 Company (the agent compares it with its RegistrationType).</summary>
        public int UserType;
        /// <summary>Feature type name to its FeatureAccess flags, e.g. WebdavConfiguration/DesktopDeltaEnhancementsEnabled.</summary>
        public Dictionary<string, Dictionary<string, string>> Features = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>Base URL of the server the account lives at when it is not this one (session start answers 302).</summary>
        public string RedirectTo;
        /// <summary>Lowest SoftwareVersion the account accepts (412 with status 1001 below it).</summary>
        public string MinimumVersion;
        /// <summary>A notice shown once at the next session start (status 1008).</summary>
        public Notice PendingNotice;
        /// <summary>Translations sent at session start (key to text).</summary>
        public Dictionary<string, string> Messages = new Dictionary<string, string>();
        /// <summary>Bytes the account may store; 0 is no limit.</summary>
        public long StorageLimit;
        public string CalendarId = Guid.NewGuid().ToString();

        /// <summary>Folder tree items by path relative to the folders collection ("" is its root).</summary>
        public Dictionary<string, ItemMeta> Items = new Dictionary<string, ItemMeta>();

        public List<ContactRecord> Contacts = new List<ContactRecord>();
        public string Customizations;

        public List<EventRecord> Events = new List<EventRecord>();
        public List<EventDeletion> Deletions = new List<EventDeletion>();
        /// <summary>Deletion records older than this were dropped; a delta from before it can't be served.</summary>
        public DateTime DeletionsKeptSince = DateTime.MinValue;

        public List<Dictionary<string, string>> Timers = new List<Dictionary<string, string>>();
        public int NextTimerId = 1;

        /// <summary>Reference tables, one XML item per entry, as PUT/POSTed to the collection that lists them.</summary>
        public List<string> Activities = new List<string>();
        public List<string> PhaseTaskLists = new List<string>();
        public List<string> Rates = new List<string>();
        public List<string> Categories = new List<string>();
        public List<string> FileTypes = new List<string>();

        public List<string> Log = new List<string>();
    }

    public class Notice
    {
        public string Title;
        public string Message;
        public string Url;
    }

    public class ItemMeta
    {
        public string Id = Guid.NewGuid().ToString();
        public bool IsFolder;
        public DateTime CreatedUtc = DateTime.UtcNow;
        /// <summary>When the server last changed the item (listings, deltas, X-LastModifiedDate).</summary>
        public DateTime ChangedUtc = DateTime.UtcNow;
        public DateTime? OriginalCreation;
        public DateTime? OriginalModification;
        public bool Hidden;
        public bool ReadOnly;
        public string EmailUnread;
        /// <summary>Matter folders: "Open" or "Closed". Client folders: unused.</summary>
        public string MatterStatus = "Open";
        public string ClientType = "Business";

        public ItemMeta CopyWithNewId()
        {
            var copy = (ItemMeta)MemberwiseClone();
            copy.Id = Guid.NewGuid().ToString();
            copy.ChangedUtc = DateTime.UtcNow;
            return copy;
        }
    }

    public class ContactRecord
    {
        public string Id = Guid.NewGuid().ToString();
        /// <summary>Last segment of the URL it was PUT to.</summary>
        public string Name;
        public string VCard;
        public DateTime ModifiedUtc = DateTime.UtcNow;
    }

    public class EventRecord
    {
        public string XUid;
        public string EventId;
        public string MatterId;
        /// <summary>The VEVENT lines, without BEGIN/END and without the properties the server sets.</summary>
        public string Body;
        /// <summary>The VEVENT lines of its changed occurrences (RECURRENCE-ID), as Body.</summary>
        public List<string> Occurrences = new List<string>();
        public DateTime StartUtc;
        public DateTime EndUtc;
        public bool Recurs;
        public DateTime ModifiedUtc;
        public List<string> AttachmentIds = new List<string>();
    }

    public class EventDeletion
    {
        public string XUid;
        public string EventId;
        public string MatterId;
        /// <summary>True when a whole matter went (every event carrying its X-TRMATTERID).</summary>
        public bool WholeMatter;
        public DateTime DeletedUtc;
    }

    /// <summary>
    /// The state, its lock and where it lives on disk.
    /// </summary>
    public class Store
    {
        private readonly string _stateFile;

        public Store(string dataDirectory, string defaultFirm)
        {
            DataDirectory = Path.GetFullPath(dataDirectory);
            DefaultFirm = defaultFirm;
            Directory.CreateDirectory(DataDirectory);
            _stateFile = Path.Combine(DataDirectory, "state.json");
            State = File.Exists(_stateFile)
                ? JsonConvert.DeserializeObject<ServerState>(File.ReadAllText(_stateFile))
                : new ServerState();
        }

        public object Lock { get; } = new object();
        public ServerState State { get; private set; }
        public string DataDirectory { get; private set; }
        public string DefaultFirm { get; private set; }

        public void Save()
        {
            var temp = _stateFile + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(State, Formatting.Indented));
            if (File.Exists(_stateFile)) File.Delete(_stateFile);
            File.Move(temp, _stateFile);
        }

        public Account GetOrCreateAccount(string firm)
        {
            Account account;
            if (!State.Accounts.TryGetValue(firm, out account))
            {
                account = new Account { FirmName = firm };
                account.Items[""] = new ItemMeta { IsFolder = true };
                State.Accounts[firm] = account;
                Directory.CreateDirectory(FilesRoot(account));
            }
            return account;
        }

        public Account AccountForToken(string token)
        {
            string firm;
            if (!State.Tokens.TryGetValue(token, out firm)) firm = DefaultFirm;
            return GetOrCreateAccount(firm);
        }

        public string AccountDirectory(Account account)
        {
            var safe = new string(account.FirmName.Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
            uint hash = 2166136261;
            foreach (var c in account.FirmName) hash = (hash ^ c) * 16777619;
            return Path.Combine(DataDirectory, safe + "-" + (hash & 0xffff).ToString("x4"));
        }

        public string FilesRoot(Account account)
        {
            return Path.Combine(AccountDirectory(account), "files");
        }

        public string AttachmentsRoot(Account account)
        {
            return Path.Combine(AccountDirectory(account), "attachments");
        }

        /// <summary>The disk path of an item of the folder tree ("a/b.doc").</summary>
        public string DiskPath(Account account, string relative)
        {
            var root = FilesRoot(account);
            return relative.Length == 0 ? root : Path.Combine(root, relative.Replace('/', Path.DirectorySeparatorChar));
        }
    }
}
