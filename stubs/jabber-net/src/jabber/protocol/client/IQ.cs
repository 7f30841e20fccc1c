// Stand-in replacing the jabber-net library, which is not served. Written from the calls this
// repository makes: only the members it uses.
using System;
using System.Xml;

namespace jabber.protocol.client
{
    public enum IQType
    {
        get,
        set,
        result,
        error
    }

    /// <summary>
    /// An info/query packet &lt;iq/&gt;. Query is its payload element (the first child element
    /// other than &lt;error/&gt;).
    /// </summary>
    public class IQ : Element
    {
        public IQ(XmlDocument doc) : base("iq", URI.Client, doc)
        {
            Type = IQType.get;
        }

        internal IQ(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        public IQType Type
        {
            get
            {
                IQType type;
                return Enum.TryParse(GetAttribute("type"), false, out type) ? type : IQType.get;
            }
            set { SetAttribute("type", value.ToString()); }
        }

        public string ID
        {
            get { return GetAttr("id"); }
            set { SetAttr("id", value); }
        }

        public JID To
        {
            get { return JID.Parse(GetAttr("to")); }
            set { SetAttr("to", value == null ? null : value.ToString()); }
        }

        internal JID From
        {
            get { return JID.Parse(GetAttr("from")); }
            set { SetAttr("from", value == null ? null : value.ToString()); }
        }

        /// <summary>
        /// The payload element; setting it replaces the current one (null removes it).
        /// </summary>
        public XmlElement Query
        {
            get
            {
                for (XmlNode n = FirstChild; n != null; n = n.NextSibling)
                {
                    var e = n as XmlElement;
                    if (e != null && !(e.LocalName == "error" && e.NamespaceURI == URI.Client))
                        return e;
                }
                return null;
            }
            set
            {
                XmlElement old = Query;
                if (old != null)
                    RemoveChild(old);
                if (value != null)
                    PrependChild(value);
            }
        }

        /// <summary>
        /// Set by an OnIQ handler that takes care of a get/set request. A request that no handler
        /// took and that was not answered while the handlers ran is refused with
        /// service-unavailable.
        /// </summary>
        public bool Handled { get; set; }

        /// <summary>
        /// A result IQ answering this one, created in doc: same id, to/from swapped, and an empty
        /// element of the query's name, namespace and attributes (of the query's class).
        /// </summary>
        public IQ GetResponse(XmlDocument doc)
        {
            var response = PacketDocument.CreateIn(doc, this, string.Empty, "iq", URI.Client) as IQ ?? new IQ(doc);
            response.Type = IQType.result;
            response.ID = ID;
            response.SetAttr("to", GetAttr("from"));
            response.SetAttr("from", GetAttr("to"));

            XmlElement query = Query;
            if (query != null)
            {
                XmlElement copy = PacketDocument.CreateIn(doc, query, query.Prefix, query.LocalName, query.NamespaceURI);
                foreach (XmlAttribute a in query.Attributes)
                {
                    if (a.NamespaceURI == "http://www.w3.org/2000/xmlns/")
                        continue;
                    copy.SetAttributeNode((XmlAttribute)doc.ImportNode(a, true));
                }
                response.AppendChild(copy);
            }

            return response;
        }
    }
}
