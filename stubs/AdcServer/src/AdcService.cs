// Stand-in for the product's web service (ADC), which can't be had: the HTTP side. Listens on
// 127.0.0.1 only, keeps sessions (cookie ADCSession), answers the session start/end, the OPTIONS
// list of collections and hands each collection's requests to its handler.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace AdcServer
{
    public sealed partial class AdcService : IDisposable
    {
        public const string SessionCookie = "ADCSession";

        /// <summary>Collection type names (as the agent reads them) and the URL segment of each.</summary>
        public static readonly string[][] Collections =
        {
            new[] { "folders", "folders" },
            new[] { "changes", "changes" },
            new[] { "contacts", "contacts" },
            new[] { "calendars", "calendars" },
            new[] { "syncCalendars", "caldav" },
            new[] { "calendarEvents", "calendarEvents" },
            new[] { "recents", "recents" },
            new[] { "calDavMatterNames", "matters" },
            new[] { "supportedFileTypes", "fileTypes" },
            new[] { "timeandbilling", "timeandbilling" },
            new[] { "categories", "categories" },
            new[] { "logging", "logging" },
        };

        private static readonly Regex DavPath = new Regex(@"^/remote/dav/(?<ver>[^/]+)(/(?<coll>[^/]+)(?<rest>/.*)?)?/?$", RegexOptions.IgnoreCase);

        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
        private readonly FolderHandler _folders;
        private readonly ContactHandler _contacts;
        private readonly CalendarHandler _calendar;
        private readonly ListHandler _lists;
        private readonly TimeAndBillingHandler _timeAndBilling;
        private Thread _thread;
        private volatile bool _running;

        public AdcService(int port, string dataDirectory, string defaultFirm = "Local Firm")
        {
            Store = new Store(dataDirectory, defaultFirm);
            Port = port;
            SessionLifetime = TimeSpan.FromMinutes(60);
            DeletionRetention = TimeSpan.FromDays(30);
            ListingLifetime = TimeSpan.FromMinutes(5);
            _folders = new FolderHandler(this);
            _contacts = new ContactHandler(this);
            _calendar = new CalendarHandler(this);
            _lists = new ListHandler(this);
            _timeAndBilling = new TimeAndBillingHandler(this);
        }

        public Store Store { get; private set; }
        public int Port { get; private set; }
        public string BaseUrl { get { return "http://127.0.0.1:" + Port; } }
        public TimeSpan SessionLifetime { get; set; }
        /// <summary>How long a client may keep a folder listing (the Expires header of PROPFIND answers).</summary>
        public TimeSpan ListingLifetime { get; set; }
        /// <summary>How long calendar deletion records are kept for /changes.</summary>
        public TimeSpan DeletionRetention { get; set; }

        public void Start()
        {
            _listener.Prefixes.Add(BaseUrl + "/");
            _listener.Start();
            _running = true;
            _thread = new Thread(Listen) { IsBackground = true, Name = "AdcServer" };
            _thread.Start();
        }

        public void Dispose()
        {
            _running = false;
            try { _listener.Stop(); _listener.Close(); } catch (Exception) { }
        }

        private void Listen()
        {
            while (_running)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    if (!_running) return;
                    continue;
                }
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
        }

        private void Serve(HttpListenerContext context)
        {
            var call = new Call(context);
            try
            {
                lock (Store.Lock)
                {
                    Route(call);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("AdcServer: {0} {1}: {2}", call.Method, call.Path, e);
                if (!call.Answered) call.Text(500, e.Message);
            }
            finally
            {
                if (!call.Answered) call.Empty(500);
                try { context.Response.Close(); } catch (Exception) { }
            }
        }

        private void Route(Call call)
        {
            var path = call.Path;
            if (ServeAccounting(call)) return; // Accounting.cs: the QuickBooks sync (008)
            if (path.StartsWith("/Remote/Session/", StringComparison.OrdinalIgnoreCase))
            {
                if (call.Method == "POST" && path.EndsWith("/Start", StringComparison.OrdinalIgnoreCase)) { StartSession(call); return; }
                if (call.Method == "DELETE" && path.EndsWith("/End", StringComparison.OrdinalIgnoreCase)) { EndSession(call); return; }
                call.Empty(404);
                return;
            }

            if (path.StartsWith("/Stub/", StringComparison.OrdinalIgnoreCase))
            {
                Admin(call);
                return;
            }

            var match = DavPath.Match(path);
            if (!match.Success)
            {
                call.Empty(404);
                return;
            }

            var account = SessionAccount(call);
            if (account == null)
            {
                call.Empty(401);
                return;
            }

            call.Version = match.Groups["ver"].Value;
            var collection = match.Groups["coll"].Value;
            var rest = match.Groups["rest"].Value.TrimEnd('/');
            if (collection.Length == 0)
            {
                if (call.Method == "OPTIONS") ListCollections(call);
                else call.Empty(405);
                return;
            }

            switch (collection.ToLowerInvariant())
            {
                case "folders": _folders.Serve(call, account, rest, false); break;
                case "changes": _folders.Serve(call, account, rest, true); break;
                case "contacts": _contacts.Serve(call, account, rest); break;
                case "calendars":
                case "caldav":
                case "calendarevents": _calendar.Serve(call, account, collection, rest); break;
                case "recents": _lists.Recents(call, account); break;
                case "matters": _lists.Matters(call, account, rest); break;
                case "filetypes": _lists.FileTypes(call, account); break;
                case "categories": _lists.Categories(call, account); break;
                case "logging": _lists.Logging(call, account); break;
                case "timeandbilling": _timeAndBilling.Serve(call, account, rest); break;
                default: call.Empty(404); break;
            }
        }

        /// <summary>The collection URL the agent maps resource paths onto.</summary>
        public string CollectionUrl(Call call, string segment)
        {
            return BaseUrl + "/remote/dav/" + call.Version + "/" + segment;
        }

        #region Sessions

        private class Session
        {
            public string Firm;
            public DateTime Expires;
        }

        private Account SessionAccount(Call call)
        {
            var cookie = call.Cookie(SessionCookie);
            Session session;
            if (cookie == null || !_sessions.TryGetValue(cookie, out session)) return null;
            if (session.Expires < DateTime.UtcNow)
            {
                _sessions.Remove(cookie);
                return null;
            }
            session.Expires = DateTime.UtcNow + SessionLifetime;
            return Store.GetOrCreateAccount(session.Firm);
        }

        private void StartSession(Call call)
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
            if (!string.IsNullOrEmpty(account.RedirectTo) && !account.RedirectTo.StartsWith(BaseUrl, StringComparison.OrdinalIgnoreCase))
            {
                call.Response.RedirectLocation = account.RedirectTo.TrimEnd('/') + call.Path;
                call.Empty(302);
                return;
            }

            if (!string.IsNullOrEmpty(account.MinimumVersion) && IsBelow((string)body["SoftwareVersion"], account.MinimumVersion))
            {
                var update = new JObject
                {
                    ["ServiceStatus"] = new JObject { ["StatusCode"] = "1001" },
                    ["UpdateUrl"] = BaseUrl + "/Stub/Update",
                    ["MessageTitle"] = "Update required",
                    ["Message"] = "This version (" + (string)body["SoftwareVersion"] + ") is older than " + account.MinimumVersion + "."
                };
                call.Json(412, update);
                return;
            }

            var id = Guid.NewGuid().ToString("N");
            _sessions[id] = new Session { Firm = account.FirmName, Expires = DateTime.UtcNow + SessionLifetime };
            call.Response.AppendHeader("Set-Cookie", SessionCookie + "=" + id + "; Path=/");

            var answer = new JObject
            {
                ["FirmName"] = account.FirmName,
                ["UserType"] = account.UserType,
                ["Features"] = new JArray(account.Features.Select(f => new JObject
                {
                    ["Type"] = f.Key,
                    ["UserPrefs"] = new JArray(),
                    ["FirmPrefs"] = new JArray(),
                    ["FeatureAccess"] = new JArray(f.Value.Select(v => new JObject { ["Name"] = v.Key, ["Value"] = v.Value }))
                })),
                ["ServiceStatus"] = new JObject { ["StatusCode"] = account.PendingNotice != null ? "1008" : "0" }
            };
            if (account.Messages.Count > 0)
            {
                answer["Messages"] = new JArray(account.Messages.Select(m => new JObject { ["Key"] = m.Key, ["Message"] = m.Value }));
            }
            if (account.PendingNotice != null)
            {
                answer["MessageTitle"] = account.PendingNotice.Title;
                answer["Message"] = account.PendingNotice.Message;
                answer["UpdateUrl"] = account.PendingNotice.Url;
                account.PendingNotice = null;
                Store.Save();
            }
            call.Json(200, answer);
        }

        private static bool IsBelow(string version, string minimum)
        {
            Version have, need;
            if (!Version.TryParse(minimum, out need)) return false;
            if (!Version.TryParse(version ?? "", out have)) return true;
            return have < need;
        }

        private void EndSession(Call call)
        {
            var cookie = call.Cookie(SessionCookie);
            if (cookie == null || !_sessions.Remove(cookie))
            {
                call.Empty(401);
                return;
            }
            call.Empty(204);
        }

        private void ListCollections(Call call)
        {
            var root = new XElement("collections",
                Collections.Select(c => new XElement("enpoints",
                    new XAttribute("url", "/remote/dav/" + call.Version + "/" + c[1]),
                    new XAttribute("type", c[0]))));
            call.Xml(200, root);
        }

        #endregion

        #region Administration

        /// <summary>
        /// What no client request creates: accounts (sign-on token, firm, user type, feature flags,
        /// redirect, minimum version, notice, translations, storage limit) and ending every session.
        /// </summary>
        private void Admin(Call call)
        {
            if (call.Method == "POST" && call.Path.Equals("/Stub/Accounts", StringComparison.OrdinalIgnoreCase))
            {
                var body = JObject.Parse(call.BodyText());
                var firm = (string)body["FirmName"] ?? Store.DefaultFirm;
                var account = Store.GetOrCreateAccount(firm);
                foreach (var token in (body["Tokens"] as JArray ?? new JArray())) Store.State.Tokens[(string)token] = firm;
                if (body["UserType"] != null) account.UserType = (int)body["UserType"];
                if (body["RedirectTo"] != null) account.RedirectTo = (string)body["RedirectTo"];
                if (body["MinimumVersion"] != null) account.MinimumVersion = (string)body["MinimumVersion"];
                if (body["StorageLimit"] != null) account.StorageLimit = (long)body["StorageLimit"];
                if (body["Notice"] is JObject notice)
                {
                    account.PendingNotice = new Notice { Title = (string)notice["Title"], Message = (string)notice["Message"], Url = (string)notice["Url"] };
                }
                if (body["Messages"] is JObject messages)
                {
                    foreach (var p in messages.Properties()) account.Messages[p.Name] = (string)p.Value;
                }
                if (body["Features"] is JObject features)
                {
                    foreach (var feature in features.Properties())
                    {
                        var flags = new Dictionary<string, string>();
                        foreach (var flag in ((JObject)feature.Value).Properties()) flags[flag.Name] = ((string)flag.Value).ToLowerInvariant();
                        account.Features[feature.Name] = flags;
                    }
                }
                Store.Save();
                call.Empty(204);
                return;
            }

            if (call.Method == "POST" && call.Path.Equals("/Stub/Sessions/End", StringComparison.OrdinalIgnoreCase))
            {
                _sessions.Clear();
                call.Empty(204);
                return;
            }

            call.Empty(404);
        }

        #endregion

        public static string Rfc1123(DateTime utc)
        {
            return utc.ToString("r", CultureInfo.InvariantCulture);
        }

        public static DateTime? ParseDate(string text)
        {
            DateTime value;
            if (string.IsNullOrEmpty(text)) return null;
            if (DateTime.TryParseExact(text, "r", CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out value)) return value;
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out value)) return value;
            return null;
        }
    }

    /// <summary>One request and its answer.</summary>
    public class Call
    {
        private byte[] _body;

        public Call(HttpListenerContext context)
        {
            Request = context.Request;
            Response = context.Response;
            Method = Request.HttpMethod.ToUpperInvariant();
            Path = Uri.UnescapeDataString(Request.Url.AbsolutePath);
        }

        public HttpListenerRequest Request { get; private set; }
        public HttpListenerResponse Response { get; private set; }
        public string Method { get; private set; }
        /// <summary>The unescaped path.</summary>
        public string Path { get; private set; }
        public string Version { get; set; }
        public bool Answered { get; private set; }

        public string Header(string name)
        {
            return Request.Headers[name];
        }

        public string Query(string name)
        {
            return Request.QueryString[name];
        }

        public string Cookie(string name)
        {
            var cookie = Request.Cookies[name];
            if (cookie != null) return cookie.Value;
            var header = Request.Headers["Cookie"] ?? "";
            foreach (var part in header.Split(';'))
            {
                var pair = part.Trim().Split(new[] { '=' }, 2);
                if (pair.Length == 2 && pair[0] == name) return pair[1];
            }
            return null;
        }

        public byte[] Body()
        {
            if (_body == null)
            {
                using (var memory = new MemoryStream())
                {
                    if (Request.HasEntityBody) Request.InputStream.CopyTo(memory);
                    _body = memory.ToArray();
                }
            }
            return _body;
        }

        /// <summary>The body as text (UTF-8, a byte-order mark dropped).</summary>
        public string BodyText()
        {
            var bytes = Body();
            var offset = bytes.Length >= 3 && bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF ? 3 : 0;
            return Encoding.UTF8.GetString(bytes, offset, bytes.Length - offset);
        }

        public XDocument BodyXml()
        {
            var text = BodyText();
            return text.Trim().Length == 0 ? null : XDocument.Parse(text);
        }

        public void Bytes(int status, byte[] data, string contentType)
        {
            Answered = true;
            Response.StatusCode = status;
            if (contentType != null) Response.ContentType = contentType;
            Response.ContentLength64 = data.Length;
            if (data.Length > 0 && Method != "HEAD") Response.OutputStream.Write(data, 0, data.Length);
        }

        public void Empty(int status)
        {
            Bytes(status, new byte[0], null);
        }

        public void Text(int status, string text, string contentType = "text/plain; charset=utf-8")
        {
            Bytes(status, new UTF8Encoding(false).GetBytes(text), contentType);
        }

        public void Xml(int status, XElement root)
        {
            Text(status, "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + root.ToString(SaveOptions.DisableFormatting), "text/xml; charset=utf-8");
        }

        public void Json(int status, JObject body)
        {
            Text(status, body.ToString(Newtonsoft.Json.Formatting.None), "application/json; charset=utf-8");
        }

        public void SetHeader(string name, string value)
        {
            Response.AppendHeader(name, value);
        }
    }
}
