using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using jabber.protocol.client;

namespace MellaLor.Utilities.Jabber.Messages
{
    /// <summary>
    /// Carries one .NET object inside an IQ. The object travels as a &lt;payload/&gt; element inside the
    /// IQ's query: its "type" attribute names the .NET type, its content is the XmlSerializer form of the
    /// object. Setting a payload replaces any payload the IQ already carries (a response built from its
    /// request still holds the request's payload).
    /// </summary>
    public static class Payload
    {
        public const string Namespace = "http://cyvavio.com/wsf/payload";
        public const string ElementName = "payload";
        private const string TypeAttribute = "type";

        private static readonly ConcurrentDictionary<Type, XmlSerializer> Serializers = new ConcurrentDictionary<Type, XmlSerializer>();

        /// <summary>
        /// Reads the payload as T. Returns default(T) when the IQ carries no payload or an empty one.
        /// </summary>
        public static T Get<T>(IQ iq)
        {
            XmlElement element = FindPayload(iq);
            if (element == null)
            {
                return default(T);
            }

            Type type = ResolveType(element.GetAttribute(TypeAttribute)) ?? typeof(T);
            XmlElement content = element.ChildNodes.OfType<XmlElement>().FirstOrDefault();
            if (content == null)
            {
                return default(T);
            }

            object value;
            using (var reader = new XmlNodeReader(content))
            {
                value = GetSerializer(type).Deserialize(reader);
            }

            if (value != null && !(value is T))
            {
                throw new InvalidCastException(string.Format("Payload of type {0} cannot be read as {1}.", type.FullName, typeof(T).FullName));
            }

            return (T)value;
        }

        /// <summary>
        /// Writes the payload into the IQ's query, replacing the payload it had.
        /// </summary>
        public static void Set<T>(T payload, IQ iq)
        {
            Type type = payload != null ? payload.GetType() : typeof(T);
            XmlDocument doc = iq.OwnerDocument;
            XmlElement container = iq.Query ?? (XmlElement)iq;

            foreach (XmlElement old in container.ChildNodes.OfType<XmlElement>()
                .Where(e => e.LocalName == ElementName && e.NamespaceURI == Namespace).ToList())
            {
                container.RemoveChild(old);
            }

            XmlElement element = doc.CreateElement(ElementName, Namespace);
            element.SetAttribute(TypeAttribute, TypeName(type));

            if (payload != null)
            {
                var text = new StringBuilder();
                var settings = new XmlWriterSettings { OmitXmlDeclaration = true, Encoding = Encoding.UTF8 };
                try
                {
                    using (XmlWriter writer = XmlWriter.Create(text, settings))
                    {
                        GetSerializer(type).Serialize(writer, payload);
                    }
                }
                catch (InvalidOperationException ex)
                {
                    // e.g. an enum member holding a value its enum does not define (HttpStatusCode 0).
                    throw new InvalidOperationException(string.Format("Payload {0} cannot be written: {1}",
                        type.FullName, ex.GetBaseException().Message), ex);
                }

                using (XmlReader reader = XmlReader.Create(new StringReader(text.ToString())))
                {
                    reader.MoveToContent();
                    element.AppendChild(doc.ReadNode(reader));
                }
            }

            container.AppendChild(element);
        }

        /// <summary>
        /// The .NET type of the payload the IQ carries, or null when it carries none or the type is
        /// unknown here.
        /// </summary>
        public static Type GetPayloadType(IQ iq)
        {
            XmlElement element = FindPayload(iq);
            return element == null ? null : ResolveType(element.GetAttribute(TypeAttribute));
        }

        private static XmlElement FindPayload(IQ iq)
        {
            if (iq == null)
            {
                return null;
            }

            XmlElement query = iq.Query;
            if (query != null)
            {
                XmlElement inQuery = query.ChildNodes.OfType<XmlElement>()
                    .FirstOrDefault(e => e.LocalName == ElementName && e.NamespaceURI == Namespace);
                if (inQuery != null)
                {
                    return inQuery;
                }
            }

            return iq.GetElementsByTagName(ElementName, Namespace).OfType<XmlElement>().FirstOrDefault();
        }

        private static XmlSerializer GetSerializer(Type type)
        {
            return Serializers.GetOrAdd(type, t => new XmlSerializer(t));
        }

        private static string TypeName(Type type)
        {
            return string.Format("{0}, {1}", type.FullName, type.Assembly.GetName().Name);
        }

        private static Type ResolveType(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            Type type = Type.GetType(name, false);
            if (type != null)
            {
                return type;
            }

            // The sending process may have loaded the assembly under another identity; look the type
            // up by its full name among the assemblies loaded here.
            string fullName = name.Split(',')[0].Trim();
            return AppDomain.CurrentDomain.GetAssemblies()
                .Select(a => a.GetType(fullName, false))
                .FirstOrDefault(t => t != null);
        }
    }

    /// <summary>
    /// Payload access written on the IQ: iq.Get&lt;T&gt;() and iq.Set(payload); and the error reply
    /// the agent builds for a failed query.
    /// </summary>
    public static class PayloadExtensions
    {
        private const string StanzaErrorNamespace = "urn:ietf:params:xml:ns:xmpp-stanzas";

        public static T Get<T>(this IQ iq)
        {
            return Payload.Get<T>(iq);
        }

        public static void Set<T>(this IQ iq, T payload)
        {
            Payload.Set(payload, iq);
        }

        /// <summary>
        /// An IQ of type error answering this one: it keeps the query (so a payload can be set on it)
        /// and adds an &lt;error type="cancel"&gt; with the given stanza error condition
        /// (e.g. "internal-server-error", "item-not-found").
        /// </summary>
        public static IQ GetErrorResponse(this IQ iq, XmlDocument doc, string condition)
        {
            IQ response = iq.GetResponse(doc);
            response.Type = IQType.error;

            XmlElement error = doc.CreateElement("error", response.NamespaceURI);
            error.SetAttribute("type", "cancel");
            error.AppendChild(doc.CreateElement(condition, StanzaErrorNamespace));
            response.AppendChild(error);

            return response;
        }

        /// <summary>
        /// The stanza error condition of an error IQ (e.g. "item-not-found"), or null.
        /// </summary>
        public static string GetErrorCondition(this IQ iq)
        {
            XmlElement error = iq.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.LocalName == "error");
            if (error == null)
            {
                return null;
            }

            XmlElement condition = error.ChildNodes.OfType<XmlElement>().FirstOrDefault(e => e.NamespaceURI == StanzaErrorNamespace);
            return condition != null ? condition.LocalName : null;
        }
    }
}
