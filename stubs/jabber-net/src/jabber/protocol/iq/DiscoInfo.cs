// Stand-in replacing the jabber-net library, which is not served. Written from the calls this
// repository makes: only the members it uses.
using System.Collections.Generic;
using System.Xml;
using jabber.connection;
using jabber.protocol.x;

namespace jabber.protocol.iq
{
    /// <summary>
    /// The &lt;query xmlns="http://jabber.org/protocol/disco#info"/&gt; of a service discovery
    /// info request or answer: identities, features and extension forms.
    /// </summary>
    public class DiscoInfo : Element
    {
        internal DiscoInfo(XmlDocument doc) : base("query", URI.DiscoInfo, doc)
        {
        }

        internal DiscoInfo(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        /// <summary>The node attribute; null when absent.</summary>
        public string Node
        {
            get { return GetAttr("node"); }
            set { SetAttr("node", value); }
        }

        public void AddIdentity(string category, string type, string name, string lang)
        {
            XmlElement identity = OwnerDocument.CreateElement(string.Empty, "identity", URI.DiscoInfo);
            identity.SetAttribute("category", category ?? string.Empty);
            identity.SetAttribute("type", type ?? string.Empty);
            if (!string.IsNullOrEmpty(name))
                identity.SetAttribute("name", name);
            if (!string.IsNullOrEmpty(lang))
            {
                XmlAttribute xmlLang = OwnerDocument.CreateAttribute("xml", "lang", URI.Xml);
                xmlLang.Value = lang;
                identity.SetAttributeNode(xmlLang);
            }
            AppendChild(identity);
        }

        public void AddFeature(string feature)
        {
            XmlElement e = OwnerDocument.CreateElement(string.Empty, "feature", URI.DiscoInfo);
            e.SetAttribute("var", feature);
            AppendChild(e);
        }

        internal IEnumerable<Ident> ReadIdentities()
        {
            foreach (XmlNode n in ChildNodes)
            {
                var e = n as XmlElement;
                if (e != null && e.LocalName == "identity" && e.NamespaceURI == URI.DiscoInfo)
                    yield return new Ident(e.GetAttribute("category"), e.GetAttribute("type"),
                        e.GetAttribute("lang", URI.Xml), e.GetAttribute("name"));
            }
        }

        internal IEnumerable<string> ReadFeatures()
        {
            foreach (XmlNode n in ChildNodes)
            {
                var e = n as XmlElement;
                if (e != null && e.LocalName == "feature" && e.NamespaceURI == URI.DiscoInfo && e.HasAttribute("var"))
                    yield return e.GetAttribute("var");
            }
        }

        internal IEnumerable<Data> ReadExtensions()
        {
            foreach (XmlNode n in ChildNodes)
            {
                var d = n as Data;
                if (d != null)
                    yield return d;
            }
        }
    }
}
