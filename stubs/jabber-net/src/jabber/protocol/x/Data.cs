// Stand-in replacing the jabber-net library, which is not served. Written from the calls this
// repository makes: only the members it uses.
using System.Collections.Generic;
using System.Xml;

namespace jabber.protocol.x
{
    /// <summary>A data form &lt;x xmlns="jabber:x:data"/&gt; (XEP-0004).</summary>
    public class Data : Element
    {
        internal Data(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        /// <summary>The value of the FORM_TYPE field, or null.</summary>
        public string FormType
        {
            get
            {
                foreach (Field f in GetFields())
                {
                    if (f.Var == "FORM_TYPE")
                    {
                        string[] vals = f.Vals;
                        return vals.Length > 0 ? vals[0] : null;
                    }
                }
                return null;
            }
        }

        public Field[] GetFields()
        {
            var fields = new List<Field>();
            foreach (XmlNode n in ChildNodes)
            {
                var f = n as Field;
                if (f != null)
                    fields.Add(f);
            }
            return fields.ToArray();
        }
    }

    /// <summary>A &lt;field/&gt; of a data form.</summary>
    public class Field : Element
    {
        internal Field(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        public string Var
        {
            get { return GetAttribute("var"); }
        }

        /// <summary>The texts of the &lt;value/&gt; children.</summary>
        public string[] Vals
        {
            get
            {
                var vals = new List<string>();
                foreach (XmlNode n in ChildNodes)
                {
                    var e = n as XmlElement;
                    if (e != null && e.LocalName == "value" && e.NamespaceURI == URI.XData)
                        vals.Add(e.InnerText);
                }
                return vals.ToArray();
            }
        }
    }
}
