// Stand-in replacing the jabber-net library, which is not served. Written from the calls this
// repository makes: only the members it uses.
using System.Xml;

namespace jabber.protocol
{
    /// <summary>
    /// Base of every XMPP element class: a System.Xml element, so packets are plain DOM nodes.
    /// Elements read from the stream are created through the registered factories (ElementStream),
    /// so a received child can be tested with "is"/"as" against its class.
    /// </summary>
    public class Element : XmlElement
    {
        public Element(string localName, string ns, XmlDocument doc)
            : base(string.Empty, localName, ns ?? string.Empty, doc)
        {
        }

        public Element(string prefix, XmlQualifiedName qname, XmlDocument doc)
            : base(prefix ?? string.Empty, qname.Name, qname.Namespace ?? string.Empty, doc)
        {
        }

        /// <summary>The attribute's value, or null when the attribute is absent.</summary>
        internal string GetAttr(string name)
        {
            return HasAttribute(name) ? GetAttribute(name) : null;
        }

        /// <summary>Sets the attribute; null removes it.</summary>
        internal void SetAttr(string name, string value)
        {
            if (value == null)
                RemoveAttribute(name);
            else
                SetAttribute(name, value);
        }

        /// <summary>The first child element with that local name and namespace, or null.</summary>
        internal XmlElement GetChild(string localName, string ns)
        {
            for (XmlNode n = FirstChild; n != null; n = n.NextSibling)
            {
                var e = n as XmlElement;
                if (e != null && e.LocalName == localName && e.NamespaceURI == ns)
                    return e;
            }
            return null;
        }
    }
}
