// Stand-in for the product's web service (ADC), which can't be had: time and billing. Timers are
// kept per account (POST creates, PUT updates several, DELETE removes one, GET lists them); pausing
// adds the run time to the elapsed duration. Activities, phase/task lists and rates are tables the
// account fills by POSTing items to the URL that lists them (rates: .../rates); /rate looks up the
// rate in force for a matter or client at a date.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace AdcServer
{
    public class TimeAndBillingHandler
    {
        private static readonly string[] TimerFields =
        {
            "TimerId", "Action", "Paused", "RecordedDate", "StartDateTime", "EndDateTime", "ElapsedDuration", "OverriddenDuration",
            "ActivityId", "ClientId", "MatterId", "IsNonBillable", "Narrative", "Note", "TaskId", "PhaseId", "OverriddenRate",
            "RateBillingType", "TimeZone"
        };

        private readonly AdcService _service;
        private readonly ListHandler _tables;

        public TimeAndBillingHandler(AdcService service)
        {
            _service = service;
            _tables = new ListHandler(service);
        }

        public void Serve(Call call, Account account, string rest)
        {
            var segments = rest.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            var timers = segments.FindIndex(s => s.Equals("timers", StringComparison.OrdinalIgnoreCase));
            var last = segments.LastOrDefault() ?? "";

            if (timers >= 0)
            {
                var id = timers + 1 < segments.Count ? segments[timers + 1] : null;
                switch (call.Method)
                {
                    case "GET": ListTimers(call, account); break;
                    case "POST": CreateTimer(call, account); break;
                    case "PUT": UpdateTimers(call, account); break;
                    case "DELETE": DeleteTimer(call, account, id); break;
                    default: call.Empty(405); break;
                }
                return;
            }

            switch (last.ToLowerInvariant())
            {
                case "activities":
                    _tables.Table(call, account.Activities, "Activities", "Activity", item =>
                    {
                        if (string.IsNullOrEmpty((string)item.Element("Label"))) return false;
                        if (item.Element("Id") == null) item.AddFirst(new XElement("Id", Guid.NewGuid().ToString()));
                        if (item.Element("IsActive") == null) item.Add(new XElement("IsActive", "true"));
                        return true;
                    });
                    break;
                case "phasetasklisthierarchy":
                    _tables.Table(call, account.PhaseTaskLists, "PhaseTaskLists", "PhaseTaskList", item =>
                    {
                        if (string.IsNullOrEmpty((string)item.Element("Name"))) return false;
                        if (item.Element("Id") == null) item.AddFirst(new XElement("Id", Guid.NewGuid().ToString()));
                        if (item.Element("IsActive") == null) item.Add(new XElement("IsActive", "true"));
                        return true;
                    });
                    break;
                case "rates":
                    _tables.Table(call, account.Rates, "Rates", "Rate", item =>
                        Date((string)item.Element("EffectiveDate")) != null && Amount((string)item.Element("Rate")) != null
                        && (!string.IsNullOrEmpty((string)item.Element("MatterId")) || !string.IsNullOrEmpty((string)item.Element("ClientId"))));
                    break;
                case "rate":
                    if (call.Method == "POST") Rate(call, account); else call.Empty(405);
                    break;
                default:
                    call.Empty(404);
                    break;
            }
        }

        #region Timers

        private XElement TimerElement(Dictionary<string, string> timer)
        {
            return new XElement("Timer", TimerFields.Where(timer.ContainsKey).Select(f => new XElement(f, timer[f])));
        }

        private void ListTimers(Call call, Account account)
        {
            call.Xml(200, new XElement("Timers", account.Timers.Select(TimerElement)));
        }

        private void CreateTimer(Call call, Account account)
        {
            var body = call.BodyXml();
            if (body == null || body.Root.Name.LocalName != "Timer")
            {
                call.Empty(400);
                return;
            }
            var timer = Fields(body.Root);
            var problem = Check(account, timer);
            if (problem == null && Date(Value(timer, "RecordedDate")) == null) problem = "RecordedDate is required.";
            if (problem != null)
            {
                call.Xml(400, new XElement("Timer", new XElement("Message", problem)));
                return;
            }

            timer["TimerId"] = (account.NextTimerId++).ToString(CultureInfo.InvariantCulture);
            if (!timer.ContainsKey("Paused")) timer["Paused"] = "false";
            if (!timer.ContainsKey("ElapsedDuration")) timer["ElapsedDuration"] = "0";
            if (timer["Paused"].ToLowerInvariant() != "true" && !timer.ContainsKey("StartDateTime")) timer["StartDateTime"] = DateTime.UtcNow.ToString("o");
            account.Timers.Add(timer);
            _service.Store.Save();
            call.Xml(201, TimerElement(timer));
        }

        private void UpdateTimers(Call call, Account account)
        {
            var body = call.BodyXml();
            if (body == null || body.Root.Name.LocalName != "Timers")
            {
                call.Empty(400);
                return;
            }

            var results = new List<XElement>();
            foreach (var element in body.Root.Elements("Timer"))
            {
                var changes = Fields(element);
                var id = Value(changes, "TimerId");
                var timer = account.Timers.FirstOrDefault(t => t["TimerId"] == id);
                int status = 200;
                string message = null;
                if (timer == null)
                {
                    status = 404;
                    message = "No timer " + id + ".";
                }
                else if ((message = Check(account, changes)) != null)
                {
                    status = 400;
                }
                else
                {
                    Apply(timer, changes);
                }
                results.Add(new XElement("Result",
                    new XElement("TimerId", id),
                    new XElement("StatusCode", status),
                    new XElement("HttpCode", status),
                    message == null ? null : new XElement("Message", message)));
            }
            _service.Store.Save();
            call.Xml(results.Any(r => (int)r.Element("HttpCode") != 200) ? 207 : 200, new XElement("Results", results));
        }

        /// <summary>Pause stops the clock and adds the run time to ElapsedDuration (seconds); Play restarts it; anything else edits the fields sent.</summary>
        private static void Apply(Dictionary<string, string> timer, Dictionary<string, string> changes)
        {
            var action = Value(changes, "Action");
            if (action == "Pause")
            {
                var start = Date(Value(timer, "StartDateTime"));
                var end = Date(Value(changes, "EndDateTime")) ?? DateTime.UtcNow;
                if (Value(timer, "Paused") != "true" && start != null && end > start)
                {
                    int elapsed;
                    int.TryParse(Value(timer, "ElapsedDuration"), out elapsed);
                    timer["ElapsedDuration"] = (elapsed + (int)(end - start.Value).TotalSeconds).ToString(CultureInfo.InvariantCulture);
                }
                timer["EndDateTime"] = end.ToString("o");
                timer["Paused"] = "true";
            }
            else if (action == "Play")
            {
                timer["StartDateTime"] = (Date(Value(changes, "StartDateTime")) ?? DateTime.UtcNow).ToString("o");
                timer["Paused"] = "false";
            }
            else
            {
                foreach (var change in changes.Where(c => c.Key != "TimerId" && c.Key != "Action")) timer[change.Key] = change.Value;
            }
            if (action != null) timer["Action"] = action;
        }

        private void DeleteTimer(Call call, Account account, string id)
        {
            if (id == null || account.Timers.RemoveAll(t => t["TimerId"] == id) == 0)
            {
                call.Empty(404);
                return;
            }
            _service.Store.Save();
            call.Empty(204);
        }

        /// <summary>A timer may only name matters, activities and tasks the account has.</summary>
        private static string Check(Account account, Dictionary<string, string> timer)
        {
            var matter = Value(timer, "MatterId");
            if (!string.IsNullOrEmpty(matter) && !account.Items.Any(i => i.Value.IsFolder && FolderHandler.Level(i.Key) == 2 && i.Value.Id == matter))
            {
                return "Unknown matter " + matter + ".";
            }
            var activity = Value(timer, "ActivityId");
            if (!string.IsNullOrEmpty(activity) && !account.Activities.Select(XElement.Parse).Any(a => (string)a.Element("Id") == activity))
            {
                return "Unknown activity " + activity + ".";
            }
            if (Value(timer, "OverriddenRate") != null && Amount(Value(timer, "OverriddenRate")) == null)
            {
                return "OverriddenRate is not a number.";
            }
            return null;
        }

        private static Dictionary<string, string> Fields(XElement element)
        {
            return element.Elements().Where(e => TimerFields.Contains(e.Name.LocalName)).ToDictionary(e => e.Name.LocalName, e => e.Value);
        }

        #endregion

        #region Rates

        private void Rate(Call call, Account account)
        {
            var body = call.BodyXml();
            var request = body == null ? null : body.Root;
            var at = request == null ? null : Date((string)request.Element("EffectiveDate"));
            if (at == null)
            {
                call.Empty(400);
                return;
            }
            var matter = (string)request.Element("MatterId") ?? "";
            var client = (string)request.Element("ClientId") ?? "";

            var candidates = account.Rates.Select(XElement.Parse)
                .Where(r => Date((string)r.Element("EffectiveDate")) <= at)
                .ToList();
            var found = candidates.Where(r => matter.Length > 0 && (string)r.Element("MatterId") == matter)
                .Concat(candidates.Where(r => client.Length > 0 && string.IsNullOrEmpty((string)r.Element("MatterId")) && (string)r.Element("ClientId") == client))
                .OrderByDescending(r => string.IsNullOrEmpty((string)r.Element("MatterId")) ? 0 : 1)
                .ThenByDescending(r => Date((string)r.Element("EffectiveDate")))
                .FirstOrDefault();
            if (found == null)
            {
                call.Empty(404);
                return;
            }

            call.Xml(200, new XElement("Rate",
                new XElement("StatusCode", 200),
                new XElement("Rate", Amount((string)found.Element("Rate")).Value.ToString(CultureInfo.InvariantCulture)),
                new XElement("RateBillingType", (string)found.Element("RateBillingType") ?? "Hourly"),
                new XElement("Type", (string)found.Element("Type") ?? (string.IsNullOrEmpty((string)found.Element("MatterId")) ? "Client" : "Matter")),
                new XElement("OverrideEnabled", ((string)found.Element("OverrideEnabled") ?? "false").ToLowerInvariant()),
                new XElement("AllowNonBillableSelection", ((string)found.Element("AllowNonBillableSelection") ?? "false").ToLowerInvariant())));
        }

        #endregion

        private static string Value(Dictionary<string, string> fields, string name)
        {
            string value;
            return fields.TryGetValue(name, out value) ? value : null;
        }

        private static DateTime? Date(string text)
        {
            DateTime value;
            return DateTime.TryParse(text ?? "", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out value) ? value : (DateTime?)null;
        }

        private static decimal? Amount(string text)
        {
            decimal value;
            return decimal.TryParse(text ?? "", NumberStyles.Number, CultureInfo.InvariantCulture, out value) ? value : (decimal?)null;
        }
    }
}
