// Stand-in replacing the jabber-net library, which is not served. Written from the calls this
// repository makes: only the members it uses.
using System.Xml;

namespace jabber.protocol
{
    /// <summary>
    /// Maps element names to element classes. Registered with ElementStream.AddFactory; consulted
    /// for every element read from the stream (and every element a packet document creates).
    /// </summary>
    public interface IPacketFactory
    {
        /// <summary>
        /// A new element of the class this factory has for the qualified name (local name and
        /// namespace), created in doc; null when the factory has no class for it.
        /// </summary>
        Element GetElement(string prefix, XmlQualifiedName qname, XmlDocument doc);
    }
}
