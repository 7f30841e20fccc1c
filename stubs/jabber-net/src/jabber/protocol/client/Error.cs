// Stand-in replacing the jabber-net library, which is not served. Written from the calls this
// repository makes: only the members it uses.
using System.Xml;

namespace jabber.protocol.client
{
    /// <summary>A stanza &lt;error/&gt; element.</summary>
    public class Error : Element
    {
        internal Error(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        /// <summary>
        /// The numeric error code: the legacy code attribute when present, else the code that
        /// XEP-0086 gives the defined condition (e.g. conflict = 409); 0 when unknown.
        /// </summary>
        public int Code
        {
            get
            {
                int code;
                if (int.TryParse(GetAttribute("code"), out code))
                    return code;

                for (XmlNode n = FirstChild; n != null; n = n.NextSibling)
                {
                    var e = n as XmlElement;
                    if (e != null && e.NamespaceURI == URI.Stanzas)
                        return LegacyCode(e.LocalName);
                }
                return 0;
            }
        }

        private static int LegacyCode(string condition)
        {
            switch (condition)
            {
                case "bad-request": return 400;
                case "jid-malformed": return 400;
                case "unexpected-request": return 400;
                case "not-authorized": return 401;
                case "payment-required": return 402;
                case "forbidden": return 403;
                case "item-not-found": return 404;
                case "recipient-unavailable": return 404;
                case "remote-server-not-found": return 404;
                case "not-allowed": return 405;
                case "not-acceptable": return 406;
                case "registration-required": return 407;
                case "subscription-required": return 407;
                case "conflict": return 409;
                case "internal-server-error": return 500;
                case "resource-constraint": return 500;
                case "undefined-condition": return 500;
                case "feature-not-implemented": return 501;
                case "service-unavailable": return 503;
                case "remote-server-timeout": return 504;
                case "gone": return 302;
                case "redirect": return 302;
                default: return 0;
            }
        }
    }
}
