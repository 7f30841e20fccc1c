// Stand-in replacing the jabber-net library, which is not served. Written from the calls this
// repository makes: only the members it uses.
using System.Xml;

namespace jabber.protocol.client
{
    public enum MessageType
    {
        chat,
        groupchat
    }

    /// <summary>A &lt;message/&gt; packet.</summary>
    public class Message : Element
    {
        public Message(XmlDocument doc) : base("message", URI.Client, doc)
        {
        }

        internal Message(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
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
        }

        /// <summary>groupchat for room messages; every other type reads as chat.</summary>
        public MessageType Type
        {
            get { return GetAttribute("type") == "groupchat" ? MessageType.groupchat : MessageType.chat; }
            set { SetAttribute("type", value.ToString()); }
        }

        /// <summary>The type attribute as sent (empty when absent).</summary>
        internal string TypeText
        {
            get { return GetAttribute("type"); }
        }
    }
}
