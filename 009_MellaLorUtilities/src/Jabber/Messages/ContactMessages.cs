using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using jabber.protocol;
using jabber.protocol.client;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.Services;

namespace MellaLor.Utilities.Jabber.Messages
{
    /// <summary>
    /// &lt;contacts path="" type="" lastSynced=""&gt;&lt;vcard&gt;...&lt;/vcard&gt;...&lt;/contacts&gt; in the
    /// contacts namespace. In a query it asks for the contacts below path changed after lastSynced;
    /// in the answer it carries their vCards and, as lastSynced, the service's last-modified date.
    /// </summary>
    public class Contacts : Element
    {
        public const string ElementName = "contacts";
        public const string ContactsNamespace = "http://cyvavio.com/wsf/contacts";
        private const string VCardName = "vcard";

        public Contacts(XmlDocument doc) : base(ElementName, ContactsNamespace, doc)
        {
        }

        public Contacts(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        public string Path
        {
            get { return ElementValues.Get(this, "path"); }
            set { ElementValues.Set(this, "path", value); }
        }

        /// <summary>
        /// Which contacts are asked for: private, public or both.
        /// </summary>
        public ContactTypes IsPrivate
        {
            get { return ElementValues.GetEnum(this, "type", ContactTypes.Both); }
            set { ElementValues.Set(this, "type", value); }
        }

        /// <summary>
        /// Null when no date was sent.
        /// </summary>
        public DateTime? LastSyncedDate
        {
            get
            {
                DateTime value;
                string text = ElementValues.Get(this, "lastSynced");
                return text != null && DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out value)
                           ? value
                           : (DateTime?)null;
            }
            set
            {
                ElementValues.Set(this, "lastSynced", value.HasValue ? value.Value.ToString("o", CultureInfo.InvariantCulture) : null);
            }
        }

        public List<string> VCards
        {
            get { return ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == VCardName).Select(e => e.InnerText).ToList(); }
        }

        public static Contacts Attach(IQ iq, ContactsGetRequest request, IEnumerable<string> vCards)
        {
            var element = new Contacts(iq.OwnerDocument)
            {
                Path = request.Path,
                IsPrivate = request.ContactType,
                LastSyncedDate = request.LastSyncedDateTime == default(DateTime) ? (DateTime?)null : request.LastSyncedDateTime
            };

            if (vCards != null)
            {
                foreach (string vCard in vCards)
                {
                    XmlElement item = iq.OwnerDocument.CreateElement(VCardName, ContactsNamespace);
                    item.InnerText = vCard;
                    element.AppendChild(item);
                }
            }

            ElementValues.Replace(iq.Query, element);
            return element;
        }
    }

    /// <summary>
    /// &lt;contactUpload&gt; in the contacts namespace: the contacts to upload; the agent answers with
    /// the processed requests (ResponseData filled).
    /// </summary>
    public class ContactUpload : Element
    {
        public const string ElementName = "contactUpload";

        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(List<ContactSendRequest>));

        public ContactUpload(XmlDocument doc) : base(ElementName, Contacts.ContactsNamespace, doc)
        {
        }

        public ContactUpload(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        public List<ContactSendRequest> SendRequests
        {
            get
            {
                XmlElement content = ChildNodes.OfType<XmlElement>().FirstOrDefault();
                if (content == null)
                {
                    return new List<ContactSendRequest>();
                }

                using (var reader = new XmlNodeReader(content))
                {
                    return (List<ContactSendRequest>)Serializer.Deserialize(reader) ?? new List<ContactSendRequest>();
                }
            }
            set
            {
                foreach (XmlNode old in ChildNodes.OfType<XmlElement>().ToList())
                {
                    RemoveChild(old);
                }

                if (value == null) return;

                var text = new StringWriter();
                using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                {
                    Serializer.Serialize(writer, value);
                }

                using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
                {
                    reader.MoveToContent();
                    AppendChild(OwnerDocument.ReadNode(reader));
                }
            }
        }

        public static ContactUpload Attach(IQ iq, List<ContactSendRequest> sendRequests)
        {
            var element = new ContactUpload(iq.OwnerDocument);
            element.SendRequests = sendRequests;
            ElementValues.Replace(iq.Query, element);
            return element;
        }
    }
}
