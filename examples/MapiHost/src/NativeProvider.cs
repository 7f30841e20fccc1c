using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using MellaLor.ExtendedMapi;
using MellaLor.ExtendedMapi.Helpers;

namespace MapiHost
{
    /// <summary>A notification the store sent to the provider's sink.</summary>
    public class Notification
    {
        public byte[] ItemId;
        public NotificationType Type;
        public TableNotificationType Table;
        public DateTime Received;

        public override string ToString()
        {
            return string.Format("{0}/{1} {2}", Type, Table, NativeProvider.Hex(ItemId, 40));
        }
    }

    /// <summary>
    /// The part of the native MAPI store provider inside Outlook that talks to the managed store:
    /// it creates ProductLoader as COM does (by the class that carries the ProgId), opens the
    /// product with the store's identity from the MAPI profile, registers its notification sink and
    /// turns MAPI property arrays and tables into dictionaries and back. Named properties are
    /// resolved through the store's property manager, as Outlook does through IMAPIProp.
    /// </summary>
    public class NativeProvider : INotificationSink
    {
        public const string LoaderProgId = "MellaLor.ExtendedMapi.ProductLoader";
        public const string LoaderAssembly = "MellaLor.ExtendedMapi";

        /// <summary>The store's identity in the MAPI profile (mapisvc.inf / profile section).</summary>
        public static readonly byte[] ProviderUid = new Guid("4E3C2A10-5B6D-4F7E-8A9B-0C1D2E3F4A5B").ToByteArray();
        public static readonly byte[] MdbProviderId = new Guid("7A1B2C3D-4E5F-4061-8273-94A5B6C7D8E9").ToByteArray();

        /// <summary>STORE_ENTRYID_UNIQUE | STORE_MODIFY_OK | STORE_CREATE_OK | STORE_ATTACH_OK | STORE_NOTIFY_OK | STORE_UNICODE_OK.</summary>
        public const ulong SupportMask = 0x00000001 | 0x00000010 | 0x00000020 | 0x00000040 | 0x00000100 | 0x00040000;

        private readonly object _lock = new object();
        private readonly List<Notification> _notifications = new List<Notification>();
        private int _cookie;

        public IProductConnectionEx Store { get; private set; }
        public NamedTags Named { get; private set; }

        /// <summary>
        /// What COM does for CoCreateInstance of the ProgId: loads the assembly registered for the
        /// class and creates the class that carries the ProgId (and its CLSID) with its default
        /// constructor; the provider sees it through IProductLoader only.
        /// </summary>
        public static IProductLoader CreateLoader()
        {
            var assembly = Assembly.Load(LoaderAssembly);
            var type = assembly.GetTypes().Single(t =>
                t.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(a => a.Value == LoaderProgId) &&
                t.GetCustomAttributes(typeof(GuidAttribute), false).Any());
            return (IProductLoader) Activator.CreateInstance(type);
        }

        /// <summary>Opens the store of the product (a product family name, e.g. DAV or SLWB).</summary>
        public void Open(string productName)
        {
            var loader = CreateLoader();
            var storeEntryId = Encoding.UTF8.GetBytes("MapiHost store " + productName);
            var recordKey = new Guid("B5C4D3E2-F1A0-4B9C-8D7E-6F5A4B3C2D1E").ToByteArray();
            Store = loader.OpenProductEx(productName, ProviderUid, storeEntryId, recordKey, MdbProviderId, SupportMask);
            _cookie = Store.RegisterNotificationSink(this);
            Named = new NamedTags(Store.GetPropertyManager());
        }

        public void Close()
        {
            if (Store != null)
            {
                Store.UnregisterNotificationSink(_cookie);
            }
        }

        #region Notifications

        public void ItemChanged(byte[] itemId, NotificationType type, TableNotificationType tableType)
        {
            lock (_lock)
            {
                _notifications.Add(new Notification { ItemId = itemId, Type = type, Table = tableType, Received = DateTime.UtcNow });
                Monitor.PulseAll(_lock);
            }
        }

        public List<Notification> Notifications
        {
            get { lock (_lock) return _notifications.ToList(); }
        }

        /// <summary>Waits for a notification received at or after <paramref name="since"/> that matches.</summary>
        public Notification WaitForNotification(Func<Notification, bool> match, DateTime since, TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            lock (_lock)
            {
                while (true)
                {
                    var found = _notifications.FirstOrDefault(n => n.Received >= since && match(n));
                    if (found != null)
                        return found;
                    var left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero)
                        return null;
                    Monitor.Wait(_lock, left);
                }
            }
        }

        #endregion

        #region Folders

        public ISpecialFolder[] CalendarFolders()
        {
            return Store.GetAllSpecialFolderIDs().Where(f => f.GetFolderType() == SpecialFolderType.Calendar).ToArray();
        }

        /// <summary>The calendar folders appear once the agent reports the connection.</summary>
        public ISpecialFolder WaitForCalendarFolder(TimeSpan timeout)
        {
            var until = DateTime.UtcNow + timeout;
            while (true)
            {
                var folder = CalendarFolders().FirstOrDefault();
                if (folder != null || DateTime.UtcNow > until)
                    return folder;
                Thread.Sleep(200);
            }
        }

        #endregion

        #region Property arrays

        public Dictionary<uint, object> Properties(byte[] entryId)
        {
            return Row(Store.GetItemProperties(entryId));
        }

        public List<Dictionary<uint, object>> Contents(byte[] folderId)
        {
            return Rows(Store.GetItemContentsTable(folderId));
        }

        /// <summary>An object[n,3] property array: [i,0] the tag, [i,1] the value.</summary>
        public static Dictionary<uint, object> Row(object[,] properties)
        {
            var row = new Dictionary<uint, object>();
            if (properties == null)
                return row;
            for (int i = 0; i < properties.GetLength(0); i++)
            {
                if (properties[i, 0] != null)
                    row[Convert.ToUInt32(properties[i, 0])] = properties[i, 1];
            }
            return row;
        }

        /// <summary>An object[rows,columns,3] table; empty cells (shorter rows) are skipped.</summary>
        public static List<Dictionary<uint, object>> Rows(object[,,] table)
        {
            var rows = new List<Dictionary<uint, object>>();
            if (table == null)
                return rows;
            for (int r = 0; r < table.GetLength(0); r++)
            {
                var row = new Dictionary<uint, object>();
                for (int c = 0; c < table.GetLength(1); c++)
                {
                    if (table[r, c, 0] != null)
                        row[Convert.ToUInt32(table[r, c, 0])] = table[r, c, 1];
                }
                rows.Add(row);
            }
            return rows;
        }

        public static object[,] ToPropertyArray(IDictionary<uint, object> properties)
        {
            var array = new object[properties.Count, 3];
            int i = 0;
            foreach (var property in properties)
            {
                array[i, 0] = property.Key;
                array[i, 1] = property.Value;
                i++;
            }
            return array;
        }

        #endregion

        #region Values Outlook writes

        /// <summary>
        /// A TZDEFINITION blob (PidLidAppointmentTimeZoneDefinitionStartDisplay and friends): the
        /// zone's key name and one effective rule with its bias and the daylight transitions in force
        /// at <paramref name="when"/>. The key name is the zone's id on this system.
        /// </summary>
        public static byte[] TimeZoneDefinition(TimeZoneInfo zone, DateTime when)
        {
            var keyName = Encoding.Unicode.GetBytes(zone.Id);
            var rule = zone.GetAdjustmentRules().FirstOrDefault(r => r.DateStart <= when && r.DateEnd >= when);
            var blob = new List<byte> { 0x02, 0x01 };
            blob.AddRange(BitConverter.GetBytes((ushort) (6 + keyName.Length)));
            blob.AddRange(BitConverter.GetBytes((ushort) 0x0002));
            blob.AddRange(BitConverter.GetBytes((ushort) zone.Id.Length));
            blob.AddRange(keyName);
            blob.AddRange(BitConverter.GetBytes((ushort) 1));

            // TZRULE: version 0x0102, 62 bytes follow, TZRULE_FLAG_EFFECTIVE_TZREG.
            blob.AddRange(new byte[] { 0x02, 0x01 });
            blob.AddRange(BitConverter.GetBytes((ushort) 62));
            blob.AddRange(BitConverter.GetBytes((ushort) 0x0002));
            blob.AddRange(BitConverter.GetBytes((ushort) when.Year));
            blob.AddRange(new byte[14]);
            blob.AddRange(BitConverter.GetBytes(-(int) zone.BaseUtcOffset.TotalMinutes));
            blob.AddRange(BitConverter.GetBytes(0));
            blob.AddRange(BitConverter.GetBytes(rule == null ? 0 : -(int) rule.DaylightDelta.TotalMinutes));
            blob.AddRange(SystemTime(rule == null ? (TimeZoneInfo.TransitionTime?) null : rule.DaylightTransitionEnd));
            blob.AddRange(SystemTime(rule == null ? (TimeZoneInfo.TransitionTime?) null : rule.DaylightTransitionStart));
            return blob.ToArray();
        }

        private static byte[] SystemTime(TimeZoneInfo.TransitionTime? transition)
        {
            var time = new ushort[8];
            if (transition.HasValue)
            {
                var t = transition.Value;
                time[1] = (ushort) t.Month;
                time[2] = (ushort) (t.IsFixedDateRule ? 0 : (int) t.DayOfWeek);
                time[3] = (ushort) (t.IsFixedDateRule ? t.Day : t.Week);
                time[4] = (ushort) t.TimeOfDay.Hour;
                time[5] = (ushort) t.TimeOfDay.Minute;
            }
            return time.SelectMany(BitConverter.GetBytes).ToArray();
        }

        /// <summary>
        /// A new PidLidGlobalObjectId as Outlook makes one: the fixed 16-byte class id, no instance
        /// date, the creation time, eight reserved bytes, then 16 bytes of data.
        /// </summary>
        public static byte[] NewGlobalObjectId()
        {
            var id = new List<byte> { 0x04, 0x00, 0x00, 0x00, 0x82, 0x00, 0xE0, 0x00, 0x74, 0xC5, 0xB7, 0x10, 0x1A, 0x82, 0xE0, 0x08 };
            id.AddRange(new byte[4]);
            id.AddRange(BitConverter.GetBytes(DateTime.UtcNow.ToFileTimeUtc()));
            id.AddRange(new byte[8]);
            id.AddRange(BitConverter.GetBytes(16));
            id.AddRange(Guid.NewGuid().ToByteArray());
            return id.ToArray();
        }

        public static long FileTime(DateTime utc)
        {
            return utc.ToFileTimeUtc();
        }

        public static DateTime FromFileTime(object value)
        {
            return DateTime.FromFileTimeUtc(Convert.ToInt64(value));
        }

        public static string Hex(byte[] bytes, int max = int.MaxValue)
        {
            if (bytes == null)
                return "(null)";
            var text = BitConverter.ToString(bytes.Take(max).ToArray()).Replace("-", "");
            return bytes.Length > max ? text + "..." : text;
        }

        #endregion
    }

    /// <summary>Standard MAPI property tags (mapitags.h) the provider reads and writes.</summary>
    public static class Tags
    {
        public const uint PR_MESSAGE_CLASS_W = 0x001A001F;
        public const uint PR_SUBJECT_W = 0x0037001F;
        public const uint PR_PARENT_ENTRYID = 0x0E090102;
        public const uint PR_HAS_ATTACH = 0x0E1B000B;
        public const uint PR_ATTACH_NUM = 0x0E210003;
        public const uint PR_OBJECT_TYPE = 0x0FFE0003;
        public const uint PR_ENTRYID = 0x0FFF0102;
        public const uint PR_BODY_W = 0x1000001F;
        public const uint PR_INTERNET_MESSAGE_ID_W = 0x1035001F;
        public const uint PR_DISPLAY_NAME_W = 0x3001001F;
        public const uint PR_LAST_MODIFICATION_TIME = 0x30080040;
        public const uint PR_CONTENT_COUNT = 0x36020003;
        public const uint PR_CONTAINER_CLASS_W = 0x3613001F;
        public const uint PR_ATTACH_EXTENSION_W = 0x3703001F;
        public const uint PR_ATTACH_METHOD = 0x37050003;
        public const uint PR_ATTACH_LONG_FILENAME_W = 0x3707001F;
        public const uint PR_ATTACH_LONG_PATHNAME_W = 0x370D001F;
        public const uint PR_EXCEPTION_REPLACETIME = 0x7FF90040;
        public const uint PR_EXCEPTION_STARTTIME = 0x7FFA0040;
    }

    /// <summary>
    /// The named properties of an appointment (PSETID_Appointment, PSETID_Common, PSETID_Meeting
    /// and the product's own set), resolved to the store's tags through its property manager.
    /// </summary>
    public class NamedTags
    {
        public static readonly Guid PSETID_Appointment = new Guid("00062002-0000-0000-C000-000000000046");
        public static readonly Guid PSETID_Common = new Guid("00062008-0000-0000-C000-000000000046");
        public static readonly Guid PSETID_Meeting = new Guid("6ED8DA90-450B-101B-98DA-00AA003F1305");

        private readonly INamedPropertyManager _manager;

        public NamedTags(INamedPropertyManager manager)
        {
            _manager = manager;
            var ids = Resolve(
                new object[] { 0x8201, PSETID_Appointment },  // PidLidAppointmentSequence
                new object[] { 0x8208, PSETID_Appointment },  // PidLidLocation
                new object[] { 0x820D, PSETID_Appointment },  // PidLidAppointmentStartWhole
                new object[] { 0x820E, PSETID_Appointment },  // PidLidAppointmentEndWhole
                new object[] { 0x8215, PSETID_Appointment },  // PidLidAppointmentSubType (all day)
                new object[] { 0x8216, PSETID_Appointment },  // PidLidAppointmentRecur
                new object[] { 0x8223, PSETID_Appointment },  // PidLidRecurring
                new object[] { 0x825E, PSETID_Appointment },  // PidLidAppointmentTimeZoneDefinitionStartDisplay
                new object[] { 0x825F, PSETID_Appointment },  // PidLidAppointmentTimeZoneDefinitionEndDisplay
                new object[] { 0x8501, PSETID_Common },       // PidLidReminderDelta
                new object[] { 0x8502, PSETID_Common },       // PidLidReminderTime
                new object[] { 0x8503, PSETID_Common },       // PidLidReminderSet
                new object[] { 0x8560, PSETID_Common },       // PidLidReminderSignalTime
                new object[] { 3, PSETID_Meeting },           // PidLidGlobalObjectId
                new object[] { "MatterID", StringSetIDs.PSETID_PA_DESKTOP },
                new object[] { 0x8001, StringSetIDs.PSETID_PA_DESKTOP });  // the temporary entry ID
            AppointmentSequence = ids[0];
            Location = ids[1];
            StartWhole = ids[2];
            EndWhole = ids[3];
            SubType = ids[4];
            Recur = ids[5];
            Recurring = ids[6];
            TimeZoneStart = ids[7];
            TimeZoneEnd = ids[8];
            ReminderDelta = ids[9];
            ReminderTime = ids[10];
            ReminderSet = ids[11];
            ReminderSignalTime = ids[12];
            GlobalObjectId = ids[13];
            MatterId = ids[14];
            TemporaryEntryId = ids[15];
        }

        public uint AppointmentSequence { get; private set; }
        public uint Location { get; private set; }
        public uint StartWhole { get; private set; }
        public uint EndWhole { get; private set; }
        public uint SubType { get; private set; }
        public uint Recur { get; private set; }
        public uint Recurring { get; private set; }
        public uint TimeZoneStart { get; private set; }
        public uint TimeZoneEnd { get; private set; }
        public uint ReminderDelta { get; private set; }
        public uint ReminderTime { get; private set; }
        public uint ReminderSet { get; private set; }
        public uint ReminderSignalTime { get; private set; }
        public uint GlobalObjectId { get; private set; }
        public uint MatterId { get; private set; }
        public uint TemporaryEntryId { get; private set; }

        /// <summary>Rows of (name or number, property set); 0 for a name the store doesn't know.</summary>
        public uint[] Resolve(params object[][] names)
        {
            var array = new object[names.Length, 2];
            for (int i = 0; i < names.Length; i++)
            {
                array[i, 0] = names[i][0];
                array[i, 1] = ((Guid) names[i][1]).ToByteArray();
            }
            return _manager.GetIdsForNames(array, false);
        }
    }
}
