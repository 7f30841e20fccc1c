// Stand-in for the product's web service (ADC), which can't be had: the contacts collection. vCards
// are kept per account and answered with their id as X-UID; REPORT (sync-collection) lists them,
// filtered by modification date and by CLASS:PRIVATE (or the product's X-TRISPUBLIC:False); PUT
// validates e-mail addresses and refuses duplicates unless told to override; "customizations" is a
// document PUT and read back as it was stored.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Newtonsoft.Json.Linq;

namespace AdcServer
{
    public class ContactHandler
    {
        private static readonly XNamespace Dav = "DAV:";
        private static readonly XNamespace CardDav = "urn:ietf:params:xml:ns:carddav";
        private static readonly Regex EmailLine = new Regex(@"^EMAIL[^:]*:(?<v>.*)$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        private static readonly Regex ValidEmail = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        private readonly AdcService _service;

        public ContactHandler(AdcService service)
        {
            _service = service;
        }

        public void Serve(Call call, Account account, string rest)
        {
            var name = rest.Trim('/');
            if (name.Equals("customizations", StringComparison.OrdinalIgnoreCase))
            {
                Customizations(call, account);
                return;
            }

            switch (call.Method)
            {
                case "REPORT": Report(call, account); break;
                case "PUT": Put(call, account, name); break;
                case "GET": Get(call, account, name); break;
                case "DELETE": Delete(call, account, name); break;
                default: call.Empty(405); break;
            }
        }

        private void Report(Call call, Account account)
        {
            DateTime? since = null;
            string isPrivate = null;
            var body = call.BodyXml();
            if (body != null)
            {
                foreach (var filter in body.Descendants().Where(e => e.Name.LocalName == "prop-filter"))
                {
                    var match = filter.Descendants().FirstOrDefault(e => e.Name.LocalName == "text-match");
                    var value = match == null ? "" : match.Value.Trim();
                    switch (((string)filter.Attribute("name") ?? "").ToUpperInvariant())
                    {
                        case "DATE": since = AdcService.ParseDate(value); break;
                        case "PRIVATE": isPrivate = value.ToUpperInvariant(); break;
                    }
                }
            }

            var now = DateTime.UtcNow;
            var listed = account.Contacts
                .Where(c => since == null || c.ModifiedUtc > since.Value)
                .Where(c => isPrivate == null || (IsPrivate(c.VCard) ? "TRUE" : "FALSE") == isPrivate);
            var multistatus = new XElement(Dav + "multistatus",
                new XAttribute(XNamespace.Xmlns + "D", Dav),
                new XAttribute(XNamespace.Xmlns + "C", CardDav),
                listed.Select(c => new XElement(Dav + "response",
                    new XElement(Dav + "href", _service.CollectionUrl(call, "contacts") + "/" + Uri.EscapeDataString(c.Name)),
                    new XElement(Dav + "propstat",
                        new XElement(Dav + "prop",
                            new XElement(Dav + "getetag", "\"" + c.Id + "\""),
                            new XElement(Dav + "getcontenttype", "text/vcard"),
                            new XElement(CardDav + "address-data", WithId(c))),
                        new XElement(Dav + "status", "HTTP/1.1 200 OK")))),
                new XElement(Dav + "sync-token", now.Ticks));
            call.SetHeader("X-LastModifiedDate", AdcService.Rfc1123(now));
            call.Xml(207, multistatus);
        }

        /// <summary>The card as the service answers it: its id as X-UID, as the service's events carry theirs.</summary>
        private static string WithId(ContactRecord c)
        {
            return Regex.IsMatch(c.VCard, "^X-UID:", RegexOptions.Multiline | RegexOptions.IgnoreCase) ? c.VCard
                : Regex.Replace(c.VCard, "^END:VCARD", "X-UID:" + c.Id + "\r\nEND:VCARD", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        }

        private static bool IsPrivate(string vcard)
        {
            return Regex.IsMatch(vcard, @"^(CLASS:\s*PRIVATE|X-TRISPUBLIC:\s*FALSE)\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase);
        }

        private void Put(Call call, Account account, string name)
        {
            var vcard = call.BodyText().Replace("\r\n", "\n").Replace("\n", "\r\n");
            if (name.Length == 0 || !vcard.TrimStart().StartsWith("BEGIN:VCARD", StringComparison.OrdinalIgnoreCase)
                || vcard.IndexOf("END:VCARD", StringComparison.OrdinalIgnoreCase) < 0)
            {
                call.Empty(400);
                return;
            }

            var emails = EmailLine.Matches(vcard).Cast<System.Text.RegularExpressions.Match>().Select(m => m.Groups["v"].Value.Trim()).ToList();
            var bad = emails.FirstOrDefault(e => !ValidEmail.IsMatch(e));
            if (bad != null)
            {
                call.Json(403, new JObject { ["Message"] = "name=Email;message=The value " + bad + " failed validation as an e-mail address" });
                return;
            }

            var existing = account.Contacts.FirstOrDefault(c => c.Name == name);
            var overrideCheck = string.Equals(call.Query("overrideOptionalDuplicateCheck"), "true", StringComparison.OrdinalIgnoreCase);
            if (!overrideCheck)
            {
                var duplicate = account.Contacts.FirstOrDefault(c => c != existing && EmailLine.Matches(c.VCard).Cast<System.Text.RegularExpressions.Match>()
                    .Any(m => emails.Contains(m.Groups["v"].Value.Trim(), StringComparer.OrdinalIgnoreCase)));
                if (duplicate != null)
                {
                    call.Json(409, new JObject
                    {
                        ["Message"] = "Another contact has this e-mail address.",
                        ["IsOverridableConflict"] = true,
                        ["duplicate contact id"] = duplicate.Id
                    });
                    return;
                }
            }

            var record = existing ?? new ContactRecord { Name = name };
            record.VCard = vcard;
            record.ModifiedUtc = DateTime.UtcNow;
            if (existing == null) account.Contacts.Add(record);
            _service.Store.Save();
            call.SetHeader("ETag", "\"" + record.Id + "\"");
            call.Json(existing == null ? 201 : 200, new JObject { ["Id"] = record.Id, ["Href"] = _service.CollectionUrl(call, "contacts") + "/" + Uri.EscapeDataString(name) });
        }

        private void Get(Call call, Account account, string name)
        {
            var record = account.Contacts.FirstOrDefault(c => c.Name == name);
            if (record == null)
            {
                call.Empty(404);
                return;
            }
            call.Text(200, WithId(record), "text/vcard; charset=utf-8");
        }

        private void Delete(Call call, Account account, string name)
        {
            if (account.Contacts.RemoveAll(c => c.Name == name) == 0)
            {
                call.Empty(404);
                return;
            }
            _service.Store.Save();
            call.Empty(204);
        }

        private void Customizations(Call call, Account account)
        {
            if (call.Method == "GET")
            {
                if (account.Customizations == null) call.Empty(404);
                else call.Text(200, account.Customizations, "text/xml; charset=utf-8");
                return;
            }
            if (call.Method != "PUT")
            {
                call.Empty(405);
                return;
            }

            XDocument document;
            try
            {
                document = XDocument.Parse(call.BodyText());
            }
            catch (Exception)
            {
                call.Empty(400);
                return;
            }
            var fields = document.Root.Element("customFields");
            if (fields != null && fields.Elements().Any(f => f.Element("fieldName") == null || f.Element("discriminators") == null))
            {
                call.Text(400, "Every custom field needs a fieldName and discriminators.");
                return;
            }
            account.Customizations = document.ToString(SaveOptions.DisableFormatting);
            _service.Store.Save();
            call.Empty(204);
        }
    }
}
