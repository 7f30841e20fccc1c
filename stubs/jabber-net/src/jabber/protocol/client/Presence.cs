// Stand-in replacing the jabber-net library, which is not served. Written from the calls this
// repository makes: only the members it uses.
using System.Xml;

namespace jabber.protocol.client
{
    /// <summary>
    /// A &lt;presence/&gt; packet. Its children are reached with the XmlNode indexer
    /// (pres["error"] is the Error element of an error presence).
    /// </summary>
    public class Presence : Element
    {
        internal Presence(XmlDocument doc) : base("presence", URI.Client, doc)
        {
        }

        internal Presence(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        internal JID From
        {
            get { return JID.Parse(GetAttr("from")); }
        }

        internal JID To
        {
            get { return JID.Parse(GetAttr("to")); }
            set { SetAttr("to", value == null ? null : value.ToString()); }
        }

        /// <summary>The type attribute ("" for available, "unavailable", "error", ...).</summary>
        internal string TypeText
        {
            get { return GetAttribute("type"); }
            set { SetAttr("type", value); }
        }
    }
}
