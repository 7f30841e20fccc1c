using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MellaLor.ExtendedMapi;

namespace MapiHost
{
    /// <summary>
    /// Runs the MAPI store's jobs as the native provider inside Outlook does, against the agent
    /// (which must be running and signed on, with the local web service behind it): opens the
    /// product's store, walks its folders, waits for the calendar folder, reads its contents table
    /// and an event's properties, creates an appointment with a reminder, changes it, deletes it,
    /// and prints what every call gives back, the notifications and a line per job.
    ///
    ///   MapiHost.exe [--product DAV|SLWB|...] [--wait seconds] [--sign-on token]
    ///
    /// With --sign-on the host first answers the agent's sign-on request as the tray does
    /// (Examples.AgentSignOn), handing it the token for each product it asks for.
    /// </summary>
    public static class Program
    {
        private static readonly List<string> Results = new List<string>();
        private static TextWriter Output = Console.Out;
        /// <summary>The uidisplay authority answering the agent's sign-on (--sign-on); kept for the whole run.</summary>
        private static MellaLor.Utilities.Services.ContentManagerService SignOn;

        [STAThread]
        public static int Main(string[] args)
        {
            int code;
            try
            {
                code = Run(Options(args));
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("MapiHost stopped: {0}: {1}", ex.GetType().Name, ex.Message);
                Console.Error.WriteLine(ex.StackTrace);
                code = 2;
            }

            // The store's connection to the bus keeps threads of its own.
            Environment.Exit(code);
            return code;
        }

        private static int Run(Dictionary<string, string> options)
        {
            var product = options.ContainsKey("product") ? options["product"] : "DAV";
            var wait = TimeSpan.FromSeconds(options.ContainsKey("wait") ? int.Parse(options["wait"]) : 120);
            var provider = new NativeProvider();
            if (options.ContainsKey("sign-on"))
            {
                SignOn = Examples.AgentSignOn.Answer(options["sign-on"]);
                Output.WriteLine("answering the agent's sign-on request");
            }

            // Outlook loads the provider, which creates the loader through COM and opens the product.
            provider.Open(product);
            Output.WriteLine("opened the store of {0}", product);
            var store = provider.Store;
            var named = provider.Named;
            Result("open", store != null);

            // The named properties of an appointment, resolved as Outlook resolves them.
            Output.WriteLine("named properties: start 0x{0:X8}, end 0x{1:X8}, recur 0x{2:X8}, reminder set 0x{3:X8}, matter 0x{4:X8}",
                             named.StartWhole, named.EndWhole, named.Recur, named.ReminderSet, named.MatterId);
            Result("named properties", named.StartWhole != 0 && named.ReminderSet != 0 && named.MatterId != 0);

            // The folders of the store.
            foreach (var folder in store.GetAllSpecialFolderIDs())
            {
                var properties = provider.Properties(folder.GetID());
                Output.WriteLine("folder {0,-10} {1}", folder.GetFolderType(), Text(properties, Tags.PR_DISPLAY_NAME_W));
            }
            var root = store.GetSpecialFolderID(SpecialFolderType.Root);
            var rootRows = NativeProvider.Rows(store.GetItemHeirarchyTable(root.GetID()));
            Output.WriteLine("the root holds: {0}", string.Join(", ", rootRows.Select(r => Text(r, Tags.PR_DISPLAY_NAME_W))));
            Result("walk", rootRows.Count > 0);

            // The calendar folders come with the agent's connection.
            Output.WriteLine("waiting for the calendar folder (the agent must be signed on)");
            var calendar = provider.WaitForCalendarFolder(wait);
            Result("calendar folder", calendar != null);
            if (calendar == null)
            {
                return Finish(provider);
            }

            var folderId = calendar.GetID();
            var folderProperties = provider.Properties(folderId);
            Output.WriteLine("calendar \"{0}\" ({1}), {2} items", Text(folderProperties, Tags.PR_DISPLAY_NAME_W),
                             Text(folderProperties, Tags.PR_CONTAINER_CLASS_W), Text(folderProperties, Tags.PR_CONTENT_COUNT));
            var ipmRoot = store.GetSpecialFolderID(SpecialFolderType.IpmRoot);
            var ipmRows = NativeProvider.Rows(store.GetItemHeirarchyTable(ipmRoot.GetID()));
            Output.WriteLine("the IPM root holds: {0}", string.Join(", ", ipmRows.Select(r => Text(r, Tags.PR_DISPLAY_NAME_W))));

            // The contents table and an event's properties.
            var rows = provider.Contents(folderId);
            foreach (var row in rows)
            {
                PrintEvent(row, named);
            }
            Result("contents", Equals(folderProperties[Tags.PR_CONTENT_COUNT], rows.Count));

            var first = rows.FirstOrDefault();
            if (first != null)
            {
                var id = (byte[]) first[Tags.PR_ENTRYID];
                var properties = provider.Properties(id);
                Output.WriteLine("the first event has {0} properties; X-UID {1}", properties.Count, Text(properties, Tags.PR_INTERNET_MESSAGE_ID_W));
                if (Equals(properties.ContainsKey(named.Recurring) ? properties[named.Recurring] : null, true))
                {
                    var exceptions = NativeProvider.Rows(store.GetItemRecurrenceTable(id, uint.MaxValue));
                    Output.WriteLine("  recurring, {0} exceptions, recurrence blob of {1} bytes", exceptions.Count,
                                     ((byte[]) properties[named.Recur]).Length);
                }
                Result("event properties", properties.Count > 0 && Equals(properties[Tags.PR_ENTRYID] as byte[], id));
            }

            // A new appointment with a reminder, saved as Outlook saves it.
            var stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
            var subject = "MapiHost appointment " + stamp;
            var start = DateTime.Today.AddDays(1).AddHours(10);
            var startUtc = start.ToUniversalTime();
            var since = DateTime.UtcNow;
            var created = NewAppointment(provider, folderId, subject, startUtc, startUtc.AddHours(1), 15);
            Output.WriteLine("CreateNewItem gave {0}", NativeProvider.Hex(created, 48));
            Dictionary<uint, object> createdProperties = created == null ? null : provider.Properties(created);
            if (createdProperties != null)
            {
                PrintEvent(createdProperties, named);
            }
            Result("create", created != null && Text(createdProperties, Tags.PR_SUBJECT_W) == subject &&
                             provider.Contents(folderId).Any(r => Equals(r[Tags.PR_ENTRYID] as byte[], created)));

            if (created == null)
            {
                return Finish(provider);
            }

            // The reminder folder lists events with a reminder.
            var reminders = store.GetSpecialFolderID(SpecialFolderType.Reminder);
            var reminderRows = provider.Contents(reminders.GetID());
            Output.WriteLine("the reminder folder lists {0} events", reminderRows.Count);
            Result("reminder", reminderRows.Any(r => Equals(r[Tags.PR_ENTRYID] as byte[], created)) &&
                               Equals(createdProperties[named.ReminderSet], true));

            // Change the subject and the place.
            var changedSubject = subject + " (changed)";
            var changes = new Dictionary<uint, object>
            {
                { Tags.PR_SUBJECT_W, changedSubject },
                { named.Location, "Room 2" },
                { Tags.PR_LAST_MODIFICATION_TIME, NativeProvider.FileTime(DateTime.UtcNow) }
            };
            var changed = store.UpdateItem(created, NativeProvider.ToPropertyArray(changes));
            Output.WriteLine("UpdateItem gave {0}", NativeProvider.Hex(changed, 48));
            var changedProperties = changed == null ? null : provider.Properties(changed);
            if (changedProperties != null)
            {
                PrintEvent(changedProperties, named);
            }
            Result("change", changedProperties != null && Text(changedProperties, Tags.PR_SUBJECT_W) == changedSubject &&
                             Text(changedProperties, named.Location) == "Room 2");

            // Delete it.
            var deleted = store.DeleteItem(changed ?? created);
            Output.WriteLine("DeleteItem gave {0}", deleted);
            Result("delete", deleted && !provider.Contents(folderId).Any(r => Equals(r[Tags.PR_ENTRYID] as byte[], changed ?? created)));

            // What the store told the provider meanwhile (sent in batches a second apart).
            provider.WaitForNotification(n => n.Type == NotificationType.ItemDeleted, since, TimeSpan.FromSeconds(5));
            var notifications = provider.Notifications.Where(n => n.Received >= since).ToList();
            foreach (var notification in notifications)
            {
                Output.WriteLine("notification {0}", notification);
            }
            Result("notifications", notifications.Any(n => n.Type == NotificationType.ItemCreated) &&
                                    notifications.Any(n => n.Type == NotificationType.ItemDeleted));

            return Finish(provider);
        }

        /// <summary>
        /// What Outlook does to save a new appointment: the store's defaults for the folder, a
        /// temporary entry ID, the appointment's properties, then CreateNewItem.
        /// </summary>
        public static byte[] NewAppointment(NativeProvider provider, byte[] folderId, string subject, DateTime startUtc,
                                            DateTime endUtc, int reminderMinutes)
        {
            var store = provider.Store;
            var named = provider.Named;
            var zone = TimeZoneInfo.Local;
            var properties = NativeProvider.Row(store.GetDefaultMessageProperties(folderId));
            properties[named.TemporaryEntryId] = store.CreateTemporaryEntryID();
            properties[Tags.PR_SUBJECT_W] = subject;
            properties[Tags.PR_BODY_W] = "Made by MapiHost.";
            properties[named.Location] = "Room 1";
            properties[named.StartWhole] = NativeProvider.FileTime(startUtc);
            properties[named.EndWhole] = NativeProvider.FileTime(endUtc);
            properties[named.TimeZoneStart] = NativeProvider.TimeZoneDefinition(zone, startUtc);
            properties[named.TimeZoneEnd] = NativeProvider.TimeZoneDefinition(zone, endUtc);
            properties[named.SubType] = false;
            properties[named.AppointmentSequence] = 0;
            properties[named.GlobalObjectId] = NativeProvider.NewGlobalObjectId();
            properties[named.ReminderSet] = reminderMinutes >= 0;
            properties[named.ReminderDelta] = Math.Max(reminderMinutes, 0);
            properties[named.ReminderTime] = NativeProvider.FileTime(startUtc);
            properties[named.ReminderSignalTime] = NativeProvider.FileTime(startUtc.AddMinutes(-Math.Max(reminderMinutes, 0)));
            return store.CreateNewItem(folderId, NativeProvider.ToPropertyArray(properties));
        }

        private static void PrintEvent(Dictionary<uint, object> row, NamedTags named)
        {
            Output.WriteLine("  event \"{0}\" {1:u} - {2:u}{3}{4}", Text(row, Tags.PR_SUBJECT_W),
                             row.ContainsKey(named.StartWhole) ? NativeProvider.FromFileTime(row[named.StartWhole]) : (DateTime?) null,
                             row.ContainsKey(named.EndWhole) ? NativeProvider.FromFileTime(row[named.EndWhole]) : (DateTime?) null,
                             Equals(row.ContainsKey(named.Recurring) ? row[named.Recurring] : null, true) ? ", recurring" : "",
                             Equals(row.ContainsKey(named.ReminderSet) ? row[named.ReminderSet] : null, true)
                                 ? string.Format(", reminder {0} min before", row[named.ReminderDelta])
                                 : "");
        }

        private static string Text(Dictionary<uint, object> row, uint tag)
        {
            object value;
            return row != null && row.TryGetValue(tag, out value) && value != null ? Convert.ToString(value) : null;
        }

        private static bool Equals(byte[] first, byte[] second)
        {
            return first != null && second != null && first.SequenceEqual(second);
        }

        private static void Result(string job, bool ok)
        {
            var line = string.Format("{0,-18} {1}", job, ok ? "ok" : "FAILED");
            Results.Add(line);
            Output.WriteLine("== " + line);
        }

        private static int Finish(NativeProvider provider)
        {
            provider.Close();
            Output.WriteLine();
            foreach (var line in Results)
            {
                Output.WriteLine(line);
            }
            return Results.Any(r => r.EndsWith("FAILED")) ? 1 : 0;
        }

        private static Dictionary<string, string> Options(string[] args)
        {
            var options = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }
            return options;
        }
    }
}
