// Stand-in for the product's web service (ADC), which can't be had: the lists. Matters are the
// second-level folders of the account's folder tree (the first level holds their clients); recent
// matters are those ordered by their last activity (file changes below them, timers on them);
// categories and file types are tables the account fills by POSTing items to the collection that
// lists them; logging keeps what the desktop posts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace AdcServer
{
    public class ListHandler
    {
        private readonly AdcService _service;

        public ListHandler(AdcService service)
        {
            _service = service;
        }

        private class MatterView
        {
            public string Path;
            public ItemMeta Meta;
            public ItemMeta Client;
        }

        private static IEnumerable<MatterView> AllMatters(Account account)
        {
            return account.Items
                .Where(i => i.Value.IsFolder && FolderHandler.Level(i.Key) == 2)
                .Select(i => new MatterView { Path = i.Key, Meta = i.Value, Client = account.Items[FolderHandler.Parent(i.Key)] })
                .OrderBy(m => m.Path, StringComparer.OrdinalIgnoreCase);
        }

        private XElement MatterElement(Call call, MatterView m)
        {
            var parts = m.Path.Split('/');
            return new XElement("Matter",
                new XElement("MatterName", parts[1]),
                new XElement("MatterId", m.Meta.Id),
                new XElement("ClientName", parts[0]),
                new XElement("ClientId", m.Client.Id),
                new XElement("ClientType", m.Client.ClientType),
                new XElement("MatterUrl", new FolderHandler(_service).Href(call, m.Path)),
                new XElement("MatterStatus", m.Meta.MatterStatus));
        }

        public void Matters(Call call, Account account, string rest)
        {
            if (call.Method != "GET")
            {
                call.Empty(405);
                return;
            }
            var flags = rest.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            var includeClosed = flags.Contains("includeClosed", StringComparer.OrdinalIgnoreCase);
            var writableOnly = flags.Contains("writableOnly", StringComparer.OrdinalIgnoreCase);
            var matters = AllMatters(account)
                .Where(m => includeClosed || m.Meta.MatterStatus != "Closed")
                .Where(m => !writableOnly || !m.Meta.ReadOnly);
            call.Xml(200, new XElement("Matters", matters.Select(m => MatterElement(call, m))));
        }

        public void Recents(Call call, Account account)
        {
            if (call.Method != "GET")
            {
                call.Empty(405);
                return;
            }
            int count;
            if (!int.TryParse(call.Query("count"), out count) || count <= 0) count = 10;

            var ordered = AllMatters(account)
                .Where(m => m.Meta.MatterStatus != "Closed")
                .Select(m => new { Matter = m, Last = LastActivity(account, m) })
                .OrderByDescending(x => x.Last)
                .Take(count)
                .Select(x => MatterElement(call, x.Matter));
            call.Xml(200, new XElement("Matters", ordered));
        }

        private static DateTime LastActivity(Account account, MatterView m)
        {
            var last = FolderHandler.Descendants(account, m.Path).Select(p => account.Items[p].ChangedUtc)
                .Concat(new[] { m.Meta.ChangedUtc })
                .Max();
            foreach (var timer in account.Timers.Where(t => t.ContainsKey("MatterId") && t["MatterId"] == m.Meta.Id))
            {
                DateTime recorded;
                if (timer.ContainsKey("RecordedDate") && DateTime.TryParse(timer["RecordedDate"], null, System.Globalization.DateTimeStyles.AdjustToUniversal, out recorded) && recorded > last)
                {
                    last = recorded;
                }
            }
            return last;
        }

        public void Categories(Call call, Account account)
        {
            Table(call, account.Categories, "Categories", "Category", item =>
            {
                if (string.IsNullOrEmpty((string)item.Element("Name"))) return false;
                if (item.Element("Id") == null) item.AddFirst(new XElement("Id", Guid.NewGuid().ToString()));
                return true;
            });
        }

        public void FileTypes(Call call, Account account)
        {
            Table(call, account.FileTypes, "FileTypes", "FileType", item =>
            {
                var extension = ((string)item.Element("Extension") ?? "").Trim();
                if (extension.Length == 0) return false;
                item.SetElementValue("Extension", extension.StartsWith(".") ? extension : "." + extension);
                return true;
            });
        }

        /// <summary>GET lists the table; POST or PUT of one item (root element named itemName) adds to it.</summary>
        public void Table(Call call, List<string> table, string listName, string itemName, Func<XElement, bool> accept)
        {
            if (call.Method == "GET")
            {
                call.Xml(200, new XElement(listName, table.Select(XElement.Parse)));
                return;
            }
            if (call.Method != "POST" && call.Method != "PUT")
            {
                call.Empty(405);
                return;
            }
            XElement item;
            try
            {
                item = call.BodyXml().Root;
            }
            catch (Exception)
            {
                call.Empty(400);
                return;
            }
            if (item == null || item.Name.LocalName != itemName || !accept(item))
            {
                call.Empty(400);
                return;
            }
            table.Add(item.ToString(SaveOptions.DisableFormatting));
            _service.Store.Save();
            call.Xml(201, item);
        }

        public void Logging(Call call, Account account)
        {
            if (call.Method != "POST" && call.Method != "PUT")
            {
                call.Empty(405);
                return;
            }
            account.Log.Add(DateTime.UtcNow.ToString("o") + " " + call.BodyText());
            _service.Store.Save();
            call.Empty(200);
        }
    }
}
