// Stand-in for the files Outlook (Microsoft.Office.Interop.Outlook; not rebuilt) saves items to and
// opens them from. A mail is written as Internet message text (header lines, a blank line, the body)
// rather than Outlook's compound-file .msg format; its dates, flags and user properties are kept in
// X- headers so that opening the file gives the same mail back. A contact is written as a vCard 3.0;
// reading one takes the properties Outlook maps and leaves the others (X-TR... lines) in the file.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Microsoft.Office.Interop.Outlook
{
    internal static class ItemFiles
    {
        private const string DateFormat = "o";

        public static void WriteMessage(MailItem mail, string path)
        {
            var text = new StringBuilder();
            Header(text, "Subject", mail.Subject);
            Header(text, "From", mail.SenderName);
            Header(text, "X-Sender-Address", mail.SenderEmailAddress);
            Header(text, "To", mail.To);
            Header(text, "X-Creation-Time", mail.CreationTime.ToString(DateFormat, CultureInfo.InvariantCulture));
            Header(text, "X-Received-Time", mail.ReceivedTime.ToString(DateFormat, CultureInfo.InvariantCulture));
            Header(text, "X-Sent-On", mail.SentOn.ToString(DateFormat, CultureInfo.InvariantCulture));
            Header(text, "X-Sent", mail.Sent ? "true" : "false");
            Header(text, "X-Unread", mail.UnRead ? "true" : "false");
            Header(text, "X-Task-Subject", mail.TaskSubject);
            foreach (UserProperty property in mail.UserProperties)
            {
                var value = property.Value is DateTime ? ((DateTime)property.Value).ToString(DateFormat, CultureInfo.InvariantCulture)
                                                       : Convert.ToString(property.Value, CultureInfo.InvariantCulture);
                Header(text, "X-User-Property", string.Format(CultureInfo.InvariantCulture, "{0};{1};{2}", Escape(property.Name), (int)property.Type, Escape(value)));
            }
            text.Append("\r\n").Append(mail.Body ?? string.Empty);
            File.WriteAllText(path, text.ToString(), new UTF8Encoding(false));
        }

        public static MailItem ReadMessage(NameSpace session, string path)
        {
            var mail = new MailItem(session, null);
            LoadMessage(mail, path);
            return mail;
        }

        /// <summary>Replaces the mail's contents with the file's (Redemption's Import does this too).</summary>
        public static void LoadMessage(MailItem mail, string path)
        {
            var text = File.ReadAllText(path);
            int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            var head = end < 0 ? text : text.Substring(0, end);
            mail.Body = end < 0 ? string.Empty : text.Substring(end + 4);
            foreach (var line in head.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                    continue;
                var name = line.Substring(0, colon);
                var value = Unescape(line.Substring(colon + 1).TrimStart());
                switch (name)
                {
                    case "Subject": mail.Subject = value; break;
                    case "From": mail.SenderName = value; break;
                    case "X-Sender-Address": mail.SenderEmailAddress = value; break;
                    case "To": mail.To = value; break;
                    case "X-Creation-Time": mail.CreationTime = Date(value); break;
                    case "X-Received-Time": mail.ReceivedTime = Date(value); break;
                    case "X-Sent-On": mail.SentOn = Date(value); break;
                    case "X-Sent": mail.Sent = value == "true"; break;
                    case "X-Unread": mail.UnRead = value == "true"; break;
                    case "X-Task-Subject": mail.TaskSubject = value; break;
                    case "X-User-Property":
                        var parts = line.Substring(colon + 1).TrimStart().Split(';');
                        if (parts.Length == 3)
                            mail.UserProperties.Add(Unescape(parts[0]), (OlUserPropertyType)int.Parse(parts[1], CultureInfo.InvariantCulture)).Value = Unescape(parts[2]);
                        break;
                }
            }
        }

        public static void WriteVCard(ContactItem contact, string path)
        {
            var card = new StringBuilder("BEGIN:VCARD\r\nVERSION:3.0\r\n");
            Property(card, "N", ";" + VEscape(contact.FullName) + ";;;");
            Property(card, "FN", VEscape(contact.FullName));
            if (!string.IsNullOrEmpty(contact.CompanyName) || !string.IsNullOrEmpty(contact.Department))
                Property(card, "ORG", VEscape(contact.CompanyName) + ";" + VEscape(contact.Department));
            Property(card, "TITLE", VEscape(contact.JobTitle));
            Property(card, "ROLE", VEscape(contact.Profession));
            Property(card, "NICKNAME", VEscape(contact.NickName));
            Property(card, "EMAIL;TYPE=INTERNET", VEscape(contact.Email1Address));
            Property(card, "ADR;TYPE=WORK", Address(contact.BusinessAddress));
            Property(card, "ADR;TYPE=HOME", Address(contact.HomeAddress));
            Property(card, "ADR;TYPE=POSTAL", Address(contact.MailingAddress));
            Property(card, "TEL;TYPE=HOME", VEscape(contact.HomeTelephoneNumber));
            Property(card, "TEL;TYPE=CELL", VEscape(contact.MobileTelephoneNumber));
            Property(card, "TEL;TYPE=WORK", VEscape(contact.BusinessTelephoneNumber));
            Property(card, "TEL;TYPE=PREF", VEscape(contact.PrimaryTelephoneNumber));
            Property(card, "TEL;TYPE=WORK,FAX", VEscape(contact.BusinessFaxNumber));
            Property(card, "X-MS-REFERREDBY", VEscape(contact.ReferredBy));
            Property(card, "URL", VEscape(contact.WebPage));
            Property(card, "NOTE", VEscape(contact.Body));
            card.Append("END:VCARD\r\n");
            File.WriteAllText(path, card.ToString(), new UTF8Encoding(false));
        }

        public static ContactItem ReadVCard(NameSpace session, string path)
        {
            var contact = new ContactItem(session, null);
            var unfolded = File.ReadAllText(path).Replace("\r\n ", string.Empty).Replace("\r\n\t", string.Empty).Replace("\n ", string.Empty);
            foreach (var line in unfolded.Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = line.IndexOf(':');
                if (colon < 0)
                    continue;
                var nameAndParameters = line.Substring(0, colon).ToUpperInvariant().Split(';');
                var name = nameAndParameters[0];
                var types = string.Join(",", nameAndParameters.Skip(1).Select(p => p.StartsWith("TYPE=") ? p.Substring(5) : p)).Split(',');
                var value = line.Substring(colon + 1);
                switch (name)
                {
                    case "FN": contact.FullName = VUnescape(value); break;
                    case "N":
                        // Family;Given;Middle;Prefix;Suffix, shown as "Prefix Given Middle Family Suffix".
                        var n = Components(value).Concat(Enumerable.Repeat(string.Empty, 5)).ToArray();
                        if (string.IsNullOrEmpty(contact.FullName))
                            contact.FullName = string.Join(" ", new[] { n[3], n[1], n[2], n[0], n[4] }.Where(c => c.Length > 0));
                        break;
                    case "ORG":
                        var org = Components(value);
                        contact.CompanyName = org[0];
                        contact.Department = org.Length > 1 ? org[1] : null;
                        break;
                    case "TITLE": contact.JobTitle = VUnescape(value); break;
                    case "ROLE": contact.Profession = VUnescape(value); break;
                    case "NICKNAME": contact.NickName = VUnescape(value); break;
                    case "EMAIL": if (string.IsNullOrEmpty(contact.Email1Address)) contact.Email1Address = VUnescape(value); break;
                    case "ADR":
                        var address = string.Join("\r\n", Components(value).Where(c => c.Length > 0));
                        if (types.Contains("HOME")) contact.HomeAddress = address;
                        else if (types.Contains("POSTAL")) contact.MailingAddress = address;
                        else contact.BusinessAddress = address;
                        break;
                    case "TEL":
                        var number = VUnescape(value);
                        if (types.Contains("FAX")) contact.BusinessFaxNumber = number;
                        else if (types.Contains("CELL")) contact.MobileTelephoneNumber = number;
                        else if (types.Contains("HOME")) contact.HomeTelephoneNumber = number;
                        else if (types.Contains("PREF")) contact.PrimaryTelephoneNumber = number;
                        else contact.BusinessTelephoneNumber = number;
                        break;
                    case "X-MS-REFERREDBY": contact.ReferredBy = VUnescape(value); break;
                    case "URL": contact.WebPage = VUnescape(value); break;
                    case "NOTE": contact.Body = VUnescape(value); break;
                }
            }
            return contact;
        }

        private static void Header(StringBuilder text, string name, string value)
        {
            if (value != null)
                text.Append(name).Append(": ").Append(Escape(value)).Append("\r\n");
        }

        private static void Property(StringBuilder card, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                card.Append(name).Append(':').Append(value).Append("\r\n");
        }

        private static string Address(string address)
        {
            return string.IsNullOrEmpty(address) ? null : ";;" + VEscape(address) + ";;;;";
        }

        private static DateTime Date(string value)
        {
            return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }

        private static string Escape(string value)
        {
            return value.Replace("\\", "\\\\").Replace("\r", "\\r").Replace("\n", "\\n").Replace(";", "\\s");
        }

        private static string Unescape(string value)
        {
            var text = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] != '\\' || i + 1 == value.Length)
                {
                    text.Append(value[i]);
                    continue;
                }
                char next = value[++i];
                text.Append(next == 'r' ? '\r' : next == 'n' ? '\n' : next == 's' ? ';' : next);
            }
            return text.ToString();
        }

        private static string VEscape(string value)
        {
            return string.IsNullOrEmpty(value) ? value : value.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }

        private static string VUnescape(string value)
        {
            var text = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    char next = value[++i];
                    text.Append(next == 'n' || next == 'N' ? "\r\n" : next.ToString());
                }
                else
                {
                    text.Append(value[i]);
                }
            }
            return text.ToString();
        }

        /// <summary>The ';'-separated parts of a structured value, unescaped.</summary>
        private static string[] Components(string value)
        {
            var parts = new List<string>();
            var part = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    part.Append(value[i]).Append(value[++i]);
                }
                else if (value[i] == ';')
                {
                    parts.Add(VUnescape(part.ToString()));
                    part.Clear();
                }
                else
                {
                    part.Append(value[i]);
                }
            }
            parts.Add(VUnescape(part.ToString()));
            return parts.ToArray();
        }
    }
}
