// Stand-in replacing the jabber-net library, which is not served. Written from the calls this
// repository makes: only the members it uses.
using System.Collections.Generic;
using System.Xml;
using jabber.protocol.client;
using jabber.protocol.iq;
using jabber.protocol.x;

namespace jabber.protocol
{
    /// <summary>
    /// The element factories of one XMPP connection. JabberClient raises OnStreamInit with a new
    /// ElementStream for every connection; the handler adds its factories, which then type every
    /// element read from that connection.
    /// </summary>
    public class ElementStream
    {
        private readonly List<IPacketFactory> _factories = new List<IPacketFactory>();

        public void AddFactory(IPacketFactory factory)
        {
            if (factory == null)
                return;
            lock (_factories)
            {
                _factories.Add(factory);
            }
        }

        /// <summary>
        /// Creates the element in doc: the added factories first, then the XMPP classes of this
        /// library, else a plain Element.
        /// </summary>
        internal Element Create(string prefix, string localName, string ns, XmlDocument doc)
        {
            var qname = new XmlQualifiedName(localName, ns ?? string.Empty);
            IPacketFactory[] factories;
            lock (_factories)
            {
                factories = _factories.ToArray();
            }

            foreach (IPacketFactory factory in factories)
            {
                Element e = factory.GetElement(prefix, qname, doc);
                if (e != null)
                    return e;
            }

            return CreateBuiltIn(prefix, qname, doc) ?? new Element(prefix, qname, doc);
        }

        private static Element CreateBuiltIn(string prefix, XmlQualifiedName qname, XmlDocument doc)
        {
            switch (qname.Namespace)
            {
                case URI.Client:
                    switch (qname.Name)
                    {
                        case "iq": return new IQ(prefix, qname, doc);
                        case "message": return new Message(prefix, qname, doc);
                        case "presence": return new Presence(prefix, qname, doc);
                        case "error": return new Error(prefix, qname, doc);
                    }
                    break;
                case URI.DiscoInfo:
                    if (qname.Name == "query")
                        return new DiscoInfo(prefix, qname, doc);
                    break;
                case URI.XData:
                    if (qname.Name == "x")
                        return new Data(prefix, qname, doc);
                    if (qname.Name == "field")
                        return new Field(prefix, qname, doc);
                    break;
            }
            return null;
        }
    }

    /// <summary>
    /// The document of a packet: every element it creates (parsing, CreateElement, ImportNode,
    /// CloneNode) goes through the factories of its ElementStream.
    /// </summary>
    internal sealed class PacketDocument : XmlDocument
    {
        private readonly ElementStream _elements;

        internal PacketDocument(ElementStream elements)
        {
            _elements = elements ?? new ElementStream();
        }

        internal ElementStream Elements { get { return _elements; } }

        public override XmlElement CreateElement(string prefix, string localName, string namespaceURI)
        {
            return _elements.Create(prefix, localName, namespaceURI, this);
        }

        /// <summary>
        /// Creates an element in doc; when doc is not a packet document, the factories of the
        /// source element's document are used so the class is kept.
        /// </summary>
        internal static XmlElement CreateIn(XmlDocument doc, XmlElement source, string prefix, string localName, string ns)
        {
            if (doc is PacketDocument)
                return doc.CreateElement(prefix, localName, ns);

            var sourceDoc = source == null ? null : source.OwnerDocument as PacketDocument;
            return sourceDoc != null
                ? sourceDoc.Elements.Create(prefix, localName, ns, doc)
                : doc.CreateElement(prefix, localName, ns);
        }
    }

    /// <summary>XML namespaces used by this library.</summary>
    internal static class URI
    {
        internal const string Client = "jabber:client";
        internal const string Stream = "http://etherx.jabber.org/streams";
        internal const string Sasl = "urn:ietf:params:xml:ns:xmpp-sasl";
        internal const string Bind = "urn:ietf:params:xml:ns:xmpp-bind";
        internal const string Session = "urn:ietf:params:xml:ns:xmpp-session";
        internal const string StartTls = "urn:ietf:params:xml:ns:xmpp-tls";
        internal const string Stanzas = "urn:ietf:params:xml:ns:xmpp-stanzas";
        internal const string DiscoInfo = "http://jabber.org/protocol/disco#info";
        internal const string DiscoItems = "http://jabber.org/protocol/disco#items";
        internal const string Muc = "http://jabber.org/protocol/muc";
        internal const string MucUser = "http://jabber.org/protocol/muc#user";
        internal const string MucOwner = "http://jabber.org/protocol/muc#owner";
        internal const string XData = "jabber:x:data";
        internal const string Xml = "http://www.w3.org/XML/1998/namespace";
    }
}
