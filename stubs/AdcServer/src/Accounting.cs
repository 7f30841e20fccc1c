// Stand-in for the product's web service (ADC), which can't be had: the accounting sync the QuickBooks
// part (008) calls, under /Remote/Accounting/v1/. A session is started with the sign-on token and is
// granted when the account's TimeAndBilling feature allows QuickBooksAccess and AdminAccessAllowed.
// Clients, matters, invoices and payments are served page by page (50 a page) in the shape the part
// reads (XmlSerializer's: its containers are collections, so the items stand right under Data and
// Sync); each stays pending until a "complete" audit reports it synced, and the QuickBooks ids those
// audits carry are kept and filled into what refers to them (a matter's customer, an invoice's job, a
// payment's invoice). Every audit batch, link-status question and sync time posted is kept, in
// <data>/accounting.json. What no client request creates (the firm's records) comes in by
// POST /Stub/Accounting/<clients|matters|invoices|payments|lineitems>.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AdcServer
{
    public class AccountingRecord
    {
        public string Id;
        /// <summary>The record as the part reads it (QBCustomer, QBJob, QBInvoice, QBPayment element).</summary>
        public string Xml;
        /// <summary>The QuickBooks id the last complete audit reported (ListID or TxnID).</summary>
        public string QuickBooksId;
        /// <summary>Pending, Complete, Errors, Conflicts or Ignored.</summary>
        public string SyncStatus = "Pending";
        /// <summary>An invoice to void, or a payment that reverses another.</summary>
        public bool Reversal;
    }

    public class AccountingAudit
    {
        public DateTime ReceivedUtc;
        public string Collection;
        public string Stage;
        public string SyncId;
        public string EntityId;
        public string SyncStatus;
        public string ConflictErrorCode;
        public string ConflictErrorMessage;
        public string ResolutionType;
        public string Xml;
    }

    public class AccountingBook
    {
        public List<AccountingRecord> Clients = new List<AccountingRecord>();
        public List<AccountingRecord> Matters = new List<AccountingRecord>();
        public List<AccountingRecord> Invoices = new List<AccountingRecord>();
        public List<AccountingRecord> Payments = new List<AccountingRecord>();
        /// <summary>Line-item types: key to QuickBooks item name.</summary>
        public Dictionary<string, string> LineItemTypes = new Dictionary<string, string>
        {
            { "Fees", "Fees" }, { "Expenses", "Expenses" }, { "Credit", "Credit" }, { "WriteOff", "WriteOff" }
        };
        public List<AccountingAudit> Audits = new List<AccountingAudit>();
        public List<string> LinkQueries = new List<string>();
        /// <summary>Sync type (client, matter, overall) to the last sync time posted.</summary>
        public Dictionary<string, string> SyncTimes = new Dictionary<string, string>();
    }

    public class AccountingStore
    {
        private readonly string _file;

        public AccountingStore(string dataDirectory)
        {
            _file = Path.Combine(dataDirectory, "accounting.json");
            Books = File.Exists(_file)
                ? JsonConvert.DeserializeObject<Dictionary<string, AccountingBook>>(File.ReadAllText(_file))
                : new Dictionary<string, AccountingBook>();
        }

        public Dictionary<string, AccountingBook> Books { get; private set; }

        public AccountingBook For(string firm)
        {
            AccountingBook book;
            if (!Books.TryGetValue(firm, out book)) Books[firm] = book = new AccountingBook();
            return book;
        }

        public void Save()
        {
            var temp = _file + ".tmp";
            File.WriteAllText(temp, JsonConvert.SerializeObject(Books, Formatting.Indented));
            if (File.Exists(_file)) File.Delete(_file);
            File.Move(temp, _file);
        }
    }

    public sealed partial class AdcService
    {
        private const string AccountingPrefix = "/Remote/Accounting/v1/";
        private const int AccountingPageSize = 50;

        private AccountingStore _accounting;

        private AccountingStore Accounting
        {
            get { return _accounting ?? (_accounting = new AccountingStore(Store.DataDirectory)); }
        }

        /// <summary>The collections of the part's [ADCRequestPath]s: record list, element name, audit path.</summary>
        private static readonly Dictionary<string, string[]> AccountingCollections = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "clients", new[] { "QBCustomers", "QBCustomer", "syncclients", "Id" } },
            { "matters", new[] { "QBJobs", "QBJob", "syncmatters", "Id" } },
            { "invoices", new[] { "QBInvoices", "QBInvoice", "syncinvoices", "Id" } },
            { "payments", new[] { "QBPayments", "QBPayment", "syncpayments", "PaymentId" } },
        };

        private static List<AccountingRecord> Records(AccountingBook book, string collection)
        {
            switch (collection.ToLowerInvariant())
            {
                case "clients": return book.Clients;
                case "matters": return book.Matters;
                case "invoices": return book.Invoices;
                default: return book.Payments;
            }
        }

        /// <summary>Answers /Remote/Accounting/v1/... and /Stub/Accounting/...; false for any other path.</summary>
        private bool ServeAccounting(Call call)
        {
            if (call.Path.StartsWith("/Stub/Accounting/", StringComparison.OrdinalIgnoreCase))
            {
                SeedAccounting(call, call.Path.Substring("/Stub/Accounting/".Length).Trim('/'));
                return true;
            }
            if (!call.Path.StartsWith(AccountingPrefix, StringComparison.OrdinalIgnoreCase)) return false;

            var rest = call.Path.Substring(AccountingPrefix.Length).Trim('/');
            if (rest.Equals("session", StringComparison.OrdinalIgnoreCase) && call.Method == "POST")
            {
                StartAccountingSession(call);
                return true;
            }

            var account = SessionAccount(call);
            if (account == null)
            {
                call.Empty(401);
                return true;
            }
            var book = Accounting.For(account.FirmName);
            var segments = rest.Split('/');
            var head = segments[0].ToLowerInvariant();

            if (AccountingCollections.ContainsKey(head) && call.Method == "GET") ServePage(call, book, head);
            else if (AccountingCollections.Values.Any(c => c[2] == head) && call.Method == "POST") ReceiveAudits(call, book, AccountingCollections.First(c => c.Value[2] == head).Key);
            else if (head == "linkstatus" && call.Method == "POST") LinkStatus(call, book);
            else if (head == "lineitems" && call.Method == "GET") LineItems(call, book);
            else if (head == "synctime" && call.Method == "POST") ReceiveSyncTime(call, book);
            else if (head == "synctime" && call.Method == "GET" && segments.Length > 1) SendSyncTime(call, book, segments[1]);
            else if (head == "syncreport" && call.Method == "GET" && segments.Length > 1) SyncReport(call, book, segments[1]);
            else call.Empty(404);
            return true;
        }

        private void StartAccountingSession(Call call)
        {
            JObject body;
            try
            {
                body = JObject.Parse(call.BodyText());
            }
            catch (Exception)
            {
                call.Empty(400);
                return;
            }
            var token = (string)body["SignonToken"];
            if (string.IsNullOrEmpty(token))
            {
                call.Empty(401);
                return;
            }

            var account = Store.AccountForToken(token);
            Dictionary<string, string> flags;
            account.Features.TryGetValue("TimeAndBilling", out flags);
            Func<string, bool> allowed = name => flags != null && flags.ContainsKey(name) && flags[name] == "true";
            if (!allowed("QuickBooksAccess") || !allowed("AdminAccessAllowed"))
            {
                call.Empty(403);
                return;
            }

            var id = Guid.NewGuid().ToString("N");
            _sessions[id] = new Session { Firm = account.FirmName, Expires = DateTime.UtcNow + SessionLifetime };
            call.Response.AppendHeader("Set-Cookie", SessionCookie + "=" + id + "; Path=/");
            call.Json(200, new JObject
            {
                ["FirmName"] = account.FirmName,
                ["IsAdminSession"] = true,
                ["FeatureAccessPermissions"] = new JObject { ["AdminAccessAllowed"] = true, ["QuickBooksAccess"] = true }
            });
        }

        private static XElement Child(XElement parent, string name)
        {
            return parent.Element(name);
        }

        private static void SetChild(XElement parent, string name, string value)
        {
            var element = parent.Element(name);
            if (element == null) parent.Add(element = new XElement(name));
            element.Value = value ?? string.Empty;
        }

        private static string Value(XElement parent, string name)
        {
            var element = parent.Element(name);
            return element == null || element.Value.Length == 0 ? null : element.Value;
        }

        private static AccountingRecord Find(List<AccountingRecord> records, string id)
        {
            return id == null ? null : records.FirstOrDefault(r => r.Id == id);
        }

        /// <summary>A pending record as the part reads it, with the QuickBooks ids of what it refers to.</summary>
        private static XElement Outgoing(AccountingBook book, string collection, AccountingRecord record)
        {
            var x = XElement.Parse(record.Xml);
            switch (collection)
            {
                case "clients":
                    SetChild(x, "QuickBookId", record.QuickBooksId);
                    break;
                case "matters":
                    SetChild(x, "QuickBooksId", record.QuickBooksId);
                    var client = Find(book.Clients, Value(x, "ClientContactId"));
                    if (client != null)
                    {
                        SetChild(x, "QuickBooksClientId", client.QuickBooksId);
                        if (Value(x, "ClientName") == null) SetChild(x, "ClientName", Value(XElement.Parse(client.Xml), "Name") ?? Value(XElement.Parse(client.Xml), "CompanyName"));
                    }
                    break;
                case "invoices":
                    SetChild(x, "QuickBooksInvoiceId", record.QuickBooksId);
                    var matter = Find(book.Matters, Value(x, "MatterId"));
                    if (matter != null) SetChild(x, "JobId", matter.QuickBooksId);
                    var customer = Find(book.Clients, Value(x, "ClientId"));
                    if (customer != null) SetChild(x, "CustomerId", customer.QuickBooksId);
                    break;
                case "payments":
                    var invoice = Find(book.Invoices, Value(x, "InvoiceId"));
                    if (invoice != null) SetChild(x, "QuickBooksInvoiceId", invoice.QuickBooksId);
                    var job = Find(book.Matters, Value(x, "MatterId"));
                    if (job != null) SetChild(x, "JobId", job.QuickBooksId);
                    var payer = Find(book.Clients, Value(x, "ClientId"));
                    if (payer != null) SetChild(x, "CustomerId", payer.QuickBooksId);
                    // A reversal is undone in QuickBooks through the payment it reverses.
                    var reversed = record.Reversal ? Find(book.Payments, Value(x, "ReversalPaymentId")) : null;
                    SetChild(x, "Id", reversed != null ? reversed.QuickBooksId : record.QuickBooksId);
                    break;
            }
            return x;
        }

        private static bool ReferenceSynced(AccountingBook book, string collection, AccountingRecord record)
        {
            var x = XElement.Parse(record.Xml);
            AccountingRecord target;
            switch (collection)
            {
                case "matters": target = Find(book.Clients, Value(x, "ClientContactId")); break;
                case "invoices": target = Find(book.Matters, Value(x, "MatterId")); break;
                case "payments": target = Find(book.Invoices, Value(x, "InvoiceId")); break;
                default: return true;
            }
            return target != null && target.QuickBooksId != null;
        }

        private void ServePage(Call call, AccountingBook book, string collection)
        {
            int start;
            if (!int.TryParse(call.Query("startIndex") ?? "0", NumberStyles.Integer, CultureInfo.InvariantCulture, out start) || start < 0) start = 0;
            var reversals = string.Equals(call.Query("reversals"), "true", StringComparison.OrdinalIgnoreCase);
            var names = AccountingCollections[collection];
            // Only what QuickBooks can take: matters of synced clients, invoices of synced matters,
            // payments of synced invoices.
            var pending = Records(book, collection).Where(r => r.Reversal == reversals && r.SyncStatus != "Complete" && r.SyncStatus != "Ignored" && ReferenceSynced(book, collection, r)).ToList();
            var page = pending.Skip(start).Take(AccountingPageSize).ToList();
            var next = start + page.Count;
            call.Xml(200, new XElement(names[0],
                new XElement("NextPage",
                    new XElement("HasNext", next < pending.Count ? "true" : "false"),
                    new XElement("StartingIndex", next.ToString(CultureInfo.InvariantCulture))),
                new XElement("Data", page.Select(r => Outgoing(book, collection, r)))));
        }

        /// <summary>
        /// Keeps each audit posted; a complete audit marks its record synced (or ignored) and keeps
        /// the QuickBooks id it carries.
        /// </summary>
        private void ReceiveAudits(Call call, AccountingBook book, string collection)
        {
            var body = call.BodyXml();
            if (body == null || body.Root == null)
            {
                call.Empty(400);
                return;
            }
            var stage = (string)body.Root.Attribute("Stage") ?? "initial";
            var names = AccountingCollections[collection];
            foreach (var audit in body.Root.Elements())
            {
                var context = audit.Element("Context");
                var entityId = context == null ? null : Value(context, names[3]);
                book.Audits.Add(new AccountingAudit
                {
                    ReceivedUtc = DateTime.UtcNow,
                    Collection = collection,
                    Stage = stage,
                    SyncId = Value(audit, "SyncId"),
                    EntityId = entityId,
                    SyncStatus = Value(audit, "SyncStatus"),
                    ConflictErrorCode = Value(audit, "ConflictErrorCode"),
                    ConflictErrorMessage = Value(audit, "ConflictErrorMessage"),
                    ResolutionType = Value(audit, "ResolutionType"),
                    Xml = audit.ToString(SaveOptions.DisableFormatting)
                });

                var record = Find(Records(book, collection), entityId);
                if (record == null || stage != "complete") continue;
                var status = Value(audit, "SyncStatus");
                if (Value(audit, "IgnoreStatus") == "Ignore")
                {
                    record.SyncStatus = "Ignored";
                }
                else if (status == "Complete" && Value(audit, "LinkStatus") == "Linked")
                {
                    record.SyncStatus = "Complete";
                    var qbId = collection == "clients" ? Value(context, "QuickBookId")
                        : collection == "matters" ? Value(context, "QuickBooksId")
                        : collection == "invoices" ? Value(context, "QuickBooksInvoiceId")
                        : Value(context, "Id");
                    if (qbId != null && !record.Reversal) record.QuickBooksId = qbId;
                }
                else if (status != null)
                {
                    record.SyncStatus = status;
                }
            }
            Accounting.Save();
            call.Empty(204);
        }

        /// <summary>200 with the record linked to a QuickBooks id, 404 when none is.</summary>
        private void LinkStatus(Call call, AccountingBook book)
        {
            var body = call.BodyXml();
            var entityId = body == null ? null : Value(body.Root, "EntityId");
            var entityType = body == null ? null : Value(body.Root, "EntityType");
            book.LinkQueries.Add(entityType + ":" + entityId);
            Accounting.Save();
            var records = string.Equals(entityType, "Matter", StringComparison.OrdinalIgnoreCase) ? book.Matters : book.Clients;
            var linked = entityId == null ? null : records.FirstOrDefault(r => r.QuickBooksId == entityId);
            if (linked == null)
            {
                call.Empty(404);
                return;
            }
            call.Xml(200, new XElement("SyncStatus",
                new XElement("EntityId", entityId),
                new XElement("EntityType", entityType),
                new XElement("Id", linked.Id),
                new XElement("LinkStatus", "Linked"),
                new XElement("IgnoreStatus", linked.SyncStatus == "Ignored" ? "Ignore" : string.Empty)));
        }

        private static void LineItems(Call call, AccountingBook book)
        {
            call.Xml(200, new XElement("ADCItemTypes",
                book.LineItemTypes.Select(t => new XElement("ADCItemType", new XElement("Key", t.Key), new XElement("Name", t.Value)))));
        }

        private void ReceiveSyncTime(Call call, AccountingBook book)
        {
            var body = call.BodyXml();
            var type = body == null ? null : Value(body.Root, "SyncType");
            if (type == null)
            {
                call.Empty(400);
                return;
            }
            book.SyncTimes[type] = Value(body.Root, "SyncDate");
            Accounting.Save();
            call.Empty(204);
        }

        private static void SendSyncTime(Call call, AccountingBook book, string path)
        {
            var type = path.Equals("matters", StringComparison.OrdinalIgnoreCase) ? "matter" : path.Equals("clients", StringComparison.OrdinalIgnoreCase) ? "client" : "overall";
            string time;
            if (!book.SyncTimes.TryGetValue(type, out time))
            {
                call.Empty(404);
                return;
            }
            call.Xml(200, new XElement("LastSyncDate", new XElement("SyncDate", time), new XElement("SyncType", type)));
        }

        /// <summary>The audits of one sync run that did not end Complete, as CSV (empty when there are none).</summary>
        private static void SyncReport(Call call, AccountingBook book, string syncId)
        {
            var rows = book.Audits.Where(a => a.SyncId == syncId && a.Stage == "complete" && a.SyncStatus != "Complete").ToList();
            if (rows.Count == 0)
            {
                call.Empty(200);
                return;
            }
            var csv = new StringBuilder("Type,Id,Status,ErrorCode,Message\r\n");
            Func<string, string> quote = v => "\"" + (v ?? string.Empty).Replace("\"", "\"\"") + "\"";
            foreach (var a in rows)
            {
                csv.Append(string.Join(",", quote(a.Collection), quote(a.EntityId), quote(a.SyncStatus), quote(a.ConflictErrorCode), quote(a.ConflictErrorMessage))).Append("\r\n");
            }
            call.Text(200, csv.ToString(), "text/csv; charset=utf-8");
        }

        /// <summary>
        /// The firm's records, as the web application would create them: POST a record element (or
        /// several under any root) to /Stub/Accounting/&lt;collection&gt;[?firm=...]. A record with a
        /// known id replaces it and is pending again; reversal="true" on the element marks an invoice
        /// to void or a payment that reverses another. lineitems takes ADCItemType elements.
        /// </summary>
        private void SeedAccounting(Call call, string collection)
        {
            var body = call.BodyXml();
            if (call.Method != "POST" || body == null)
            {
                call.Empty(400);
                return;
            }
            var book = Accounting.For(call.Query("firm") ?? Store.DefaultFirm);
            if (collection.Equals("lineitems", StringComparison.OrdinalIgnoreCase))
            {
                foreach (var t in body.Descendants("ADCItemType")) book.LineItemTypes[Value(t, "Key")] = Value(t, "Name");
                Accounting.Save();
                call.Empty(204);
                return;
            }
            string[] names;
            if (!AccountingCollections.TryGetValue(collection, out names))
            {
                call.Empty(404);
                return;
            }
            var records = Records(book, collection);
            var elements = body.Root.Name == names[1] ? new[] { body.Root } : body.Root.Descendants(names[1]).ToArray();
            var stored = new XElement("Items");
            foreach (var element in elements)
            {
                var reversal = string.Equals((string)element.Attribute("reversal"), "true", StringComparison.OrdinalIgnoreCase);
                element.RemoveAttributes();
                var id = Value(element, names[3]) ?? Guid.NewGuid().ToString();
                SetChild(element, names[3], id);
                var record = Find(records, id);
                if (record == null) records.Add(record = new AccountingRecord { Id = id });
                record.Xml = element.ToString(SaveOptions.DisableFormatting);
                record.Reversal = reversal;
                record.SyncStatus = "Pending";
                stored.Add(element);
            }
            Accounting.Save();
            call.Xml(200, stored);
        }
    }
}
