// Stand-in for the product's web service (ADC), which can't be had: calendar events. The caldav,
// calendars and calendarEvents collections share one store per account. POST creates an event (its
// X-UID and lasting event id assigned here; its ETag is its UID), PUT replaces the event its X-UID
// names, DELETE removes the event its body names and records the deletion; GET answers the whole calendar (legacy), a date range
// (/range) or what changed since a time (/changes, deletions included). Every VEVENT of a body is kept:
// the first is the event, the others its changed occurrences (RECURRENCE-ID), answered as <X-UID>_<n>.
// Inline attachments are kept apart and linked (/attachments/{id}) with their other parameters.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace AdcServer
{
    public class CalendarHandler
    {
        private static readonly string[] ServerProperties = { "X-UID", "X-TRCALID", "X-TREVENTID", "X-TRMATTERID", "X-ISDELETED", "X-PARENTISDELETED", "LAST-MODIFIED" };

        private readonly AdcService _service;

        public CalendarHandler(AdcService service)
        {
            _service = service;
        }

        public void Serve(Call call, Account account, string collection, string rest)
        {
            var segments = rest.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            switch (call.Method)
            {
                case "POST": Create(call, account, segments.LastOrDefault()); break;
                case "PUT": Update(call, account); break;
                case "DELETE": Delete(call, account, segments.LastOrDefault()); break;
                case "GET":
                    if (segments.Length >= 2 && segments[segments.Length - 2] == "attachments") Attachment(call, account, segments.Last());
                    else if (segments.LastOrDefault() == "range") Range(call, account);
                    else if (segments.LastOrDefault() == "changes") Changes(call, account);
                    else Answer(call, account, account.Events.Select(e => Text(call, account, e)));
                    break;
                default: call.Empty(405); break;
            }
        }

        #region Writing

        private void Create(Call call, Account account, string matterId)
        {
            var record = new EventRecord { XUid = Guid.NewGuid().ToString(), MatterId = matterId ?? "" };
            if (!Fill(call, account, record)) return;
            account.Events.Add(record);
            _service.Store.Save();
            Written(call, record, 201);
        }

        private void Update(Call call, Account account)
        {
            var xuid = Property(Unfold(call.BodyText()), "X-UID");
            var record = account.Events.FirstOrDefault(e => e.XUid == xuid);
            if (record == null)
            {
                call.Empty(412);
                return;
            }
            if (!Fill(call, account, record)) return;
            _service.Store.Save();
            Written(call, record, 200);
        }

        private void Written(Call call, EventRecord record, int status)
        {
            // The store keeps a new event under this id as its UID (until the service sends it back).
            call.SetHeader("ETag", Property(Unfold(record.Body), "UID"));
            call.SetHeader("X-UID", record.XUid);
            call.SetHeader("Last-Modified", AdcService.Rfc1123(record.ModifiedUtc));
            call.SetHeader("X-LastModifiedDate", AdcService.Rfc1123(record.ModifiedUtc));
            call.Empty(status);
        }

        /// <summary>Takes every VEVENT of the body into the record; answers 400 and returns false when there is none.</summary>
        private bool Fill(Call call, Account account, EventRecord record)
        {
            var lines = Unfold(call.BodyText());
            var events = new List<List<string>>();
            for (var begin = lines.FindIndex(IsBegin); begin >= 0; begin = lines.FindIndex(begin + 1, IsBegin))
            {
                var end = lines.FindIndex(begin, l => l.Equals("END:VEVENT", StringComparison.OrdinalIgnoreCase));
                if (end > begin) events.Add(lines.Skip(begin + 1).Take(end - begin - 1).ToList());
            }
            if (events.Count == 0)
            {
                call.Empty(400);
                return false;
            }

            DateTime start, finish;
            bool recurs;
            if (!Times(string.Join("\r\n", lines), out start, out finish, out recurs))
            {
                call.Empty(400);
                return false;
            }

            var bodies = events.Select(e => Kept(call, account, record, e)).ToList();
            if (!bodies[0].Any(l => Name(l) == "UID")) bodies[0].Insert(0, "UID:" + record.XUid);

            record.Body = string.Join("\r\n", bodies[0]);
            record.Occurrences = bodies.Skip(1).Select(b => string.Join("\r\n", b)).ToList();
            record.StartUtc = start;
            record.EndUtc = finish;
            record.Recurs = recurs;
            record.ModifiedUtc = DateTime.UtcNow;
            // The event's id stays for its life: the agent finds an event's deletion by it (X-TREVENTID).
            record.EventId = record.EventId ?? Guid.NewGuid().ToString("N");
            return true;
        }

        private static bool IsBegin(string line)
        {
            return line.Equals("BEGIN:VEVENT", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The lines of one VEVENT the record keeps: no server properties, inline attachments stored and linked.</summary>
        private List<string> Kept(Call call, Account account, EventRecord record, List<string> lines)
        {
            var kept = new List<string>();
            foreach (var line in lines)
            {
                var name = Name(line);
                if (ServerProperties.Contains(name)) continue;
                if (name == "ATTACH" && line.Substring(0, line.IndexOf(':')).ToUpperInvariant().Contains("ENCODING=BASE64"))
                {
                    var id = Guid.NewGuid().ToString("N");
                    Directory.CreateDirectory(_service.Store.AttachmentsRoot(account));
                    File.WriteAllBytes(Path.Combine(_service.Store.AttachmentsRoot(account), id), Convert.FromBase64String(line.Substring(line.IndexOf(':') + 1)));
                    record.AttachmentIds.Add(id);
                    var parameters = line.Substring(0, line.IndexOf(':')).Split(';').Where(p => !p.StartsWith("ENCODING=", StringComparison.OrdinalIgnoreCase) && !p.StartsWith("VALUE=", StringComparison.OrdinalIgnoreCase));
                    kept.Add(string.Join(";", parameters) + ":" + _service.CollectionUrl(call, "calendarEvents") + "/attachments/" + id);
                    continue;
                }
                kept.Add(line);
            }
            return kept;
        }

        private static bool Times(string text, out DateTime start, out DateTime end, out bool recurs)
        {
            start = end = DateTime.MinValue;
            recurs = false;
            try
            {
                using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
                {
                    var calendars = Ical.Net.Calendar.LoadFromStream(stream);
                    var evt = calendars.SelectMany(c => c.Events).OfType<Ical.Net.Event>().FirstOrDefault();
                    if (evt == null || evt.DtStart == null) return false;
                    start = evt.DtStart.AsUtc;
                    end = evt.DtEnd != null ? evt.DtEnd.AsUtc : start.AddHours(evt.DtStart.HasTime ? 1 : 24);
                    recurs = evt.RecurrenceRules.Count > 0;
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void Delete(Call call, Account account, string lastSegment)
        {
            var xuid = Property(Unfold(call.BodyText()), "X-UID") ?? lastSegment;
            var record = account.Events.FirstOrDefault(e => e.XUid == xuid);
            if (record == null)
            {
                call.Empty(404);
                return;
            }
            account.Events.Remove(record);
            account.Deletions.Add(new EventDeletion { XUid = record.XUid, EventId = record.EventId, MatterId = record.MatterId, DeletedUtc = DateTime.UtcNow });
            foreach (var id in record.AttachmentIds)
            {
                var file = Path.Combine(_service.Store.AttachmentsRoot(account), id);
                if (File.Exists(file)) File.Delete(file);
            }
            _service.Store.Save();
            call.Empty(204);
        }

        #endregion

        #region Reading

        private void Range(Call call, Account account)
        {
            DateTime from, to;
            if (!Day(call.Query("startDate"), out from) || !Day(call.Query("endDate"), out to))
            {
                call.Empty(400);
                return;
            }
            to = to.AddDays(1);
            Answer(call, account, account.Events.Where(e => Overlaps(e, from, to)).Select(e => Text(call, account, e)));
        }

        private void Changes(Call call, Account account)
        {
            DateTime from, to, since;
            if (!Day(call.Query("startDate"), out from) || !Day(call.Query("endDate"), out to)
                || !DateTime.TryParse(call.Query("lastModifiedDateTime"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out since))
            {
                call.Empty(400);
                return;
            }

            // Deletion records are kept for a while only: a delta from before the oldest kept one
            // could miss deletions, so the caller has to load everything again.
            var horizon = DateTime.UtcNow - _service.DeletionRetention;
            if (account.Deletions.RemoveAll(d => d.DeletedUtc < horizon) > 0)
            {
                account.DeletionsKeptSince = horizon;
                _service.Store.Save();
            }
            if (since < account.DeletionsKeptSince)
            {
                call.Empty(403);
                return;
            }

            to = to.AddDays(1);
            var texts = account.Events.Where(e => e.ModifiedUtc > since && Overlaps(e, from, to)).Select(e => Text(call, account, e)).ToList();
            foreach (var deletion in account.Deletions.Where(d => d.DeletedUtc > since))
            {
                var lines = new List<string> { "BEGIN:VEVENT" };
                if (deletion.WholeMatter)
                {
                    lines.Add("X-UID:" + Guid.NewGuid());
                    lines.Add("X-PARENTISDELETED:true");
                }
                else
                {
                    lines.Add("X-UID:" + deletion.XUid);
                    lines.Add("UID:" + deletion.XUid);
                    lines.Add("X-ISDELETED:true");
                    lines.Add("X-TREVENTID:" + deletion.EventId);
                }
                lines.Add("X-TRCALID:" + account.CalendarId);
                lines.Add("X-TRMATTERID:" + deletion.MatterId);
                lines.Add("DTSTAMP:" + deletion.DeletedUtc.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture));
                lines.Add("END:VEVENT");
                texts.Add(string.Join("\r\n", lines));
            }
            Answer(call, account, texts);
        }

        private void Attachment(Call call, Account account, string id)
        {
            var file = Path.Combine(_service.Store.AttachmentsRoot(account), id);
            if (!account.Events.Any(e => e.AttachmentIds.Contains(id)) || !File.Exists(file))
            {
                call.Empty(404);
                return;
            }
            call.Bytes(200, File.ReadAllBytes(file), "application/octet-stream");
        }

        private static bool Overlaps(EventRecord e, DateTime from, DateTime to)
        {
            return e.StartUtc < to && (e.EndUtc > from || e.StartUtc >= from || e.Recurs);
        }

        private static bool Day(string text, out DateTime day)
        {
            return DateTime.TryParseExact(text ?? "", "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out day);
        }

        private string Text(Call call, Account account, EventRecord e)
        {
            return string.Join("\r\n", new[] { e.Body }.Concat(e.Occurrences).Select((body, n) => string.Join("\r\n",
                "BEGIN:VEVENT",
                "X-UID:" + e.XUid + (n == 0 ? "" : "_" + n),
                "X-TRCALID:" + account.CalendarId,
                "X-TREVENTID:" + e.EventId + (n == 0 ? "" : "_" + n),
                "X-TRMATTERID:" + e.MatterId,
                "LAST-MODIFIED:" + e.ModifiedUtc.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture),
                body,
                "END:VEVENT")));
        }

        private void Answer(Call call, Account account, IEnumerable<string> events)
        {
            var text = new StringBuilder();
            text.Append("BEGIN:VCALENDAR\r\nVERSION:2.0\r\nPRODID:-//AdcServer stand-in//EN\r\nMETHOD:PUBLISH\r\n");
            foreach (var e in events) text.Append(e).Append("\r\n");
            text.Append("END:VCALENDAR\r\n");
            call.SetHeader("X-LastModifiedDate", AdcService.Rfc1123(DateTime.UtcNow));
            call.Text(200, text.ToString(), "text/calendar; charset=utf-8");
        }

        #endregion

        #region Content lines

        /// <summary>The content lines of an iCalendar text, continuation lines joined (RFC 5545 3.1).</summary>
        public static List<string> Unfold(string text)
        {
            var lines = new List<string>();
            foreach (var raw in Regex.Split(text ?? "", "\r\n|\n"))
            {
                if (raw.Length > 0 && (raw[0] == ' ' || raw[0] == '\t') && lines.Count > 0) lines[lines.Count - 1] += raw.Substring(1);
                else if (raw.Length > 0) lines.Add(raw);
            }
            return lines;
        }

        private static string Name(string line)
        {
            var end = line.IndexOfAny(new[] { ':', ';' });
            return (end < 0 ? line : line.Substring(0, end)).ToUpperInvariant();
        }

        private static string Property(List<string> lines, string name)
        {
            var line = lines.FirstOrDefault(l => Name(l) == name);
            return line == null ? null : line.Substring(line.IndexOf(':') + 1).Trim();
        }

        #endregion
    }
}
