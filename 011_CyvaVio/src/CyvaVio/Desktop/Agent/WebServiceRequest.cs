/*
 * Models a request as a tree of named nodes, each with an optional text value and child nodes, and
 * writes the tree either as nested XML elements or as JSON-like text. ToXML and ToJSON each run
 * four protected virtual steps in a fixed order (start, value, children, end) and recurse into
 * children, so a subclass can change one step. WebServiceRequest is the root node and has no value
 * of its own.
 */
namespace CyvaVio.Desktop.Agent
{
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using Newtonsoft.Json;

    public class WebServiceRequestParameter
    {
        protected List<WebServiceRequestParameter> _elements;
        protected string _name;
        protected string _value;

        /// <summary>
        /// A leaf with a null value gets an empty string, so it still writes a value; a node with
        /// children keeps null. For example, ("a", null) with no children holds "", while the same
        /// call with one child holds null.
        /// </summary>
        public WebServiceRequestParameter(string name, string value, params WebServiceRequestParameter[] children)
        {
            _name = name;
            _elements = new List<WebServiceRequestParameter>();
            if (children != null && children.Length > 0)
            {
                _elements.AddRange(children);
            }
            _value = _elements.Count > 0 ? value : value ?? string.Empty;
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        /// <summary>
        /// For a root a with one leaf child b = x, this writes {, then "b":"x", then } on separate
        /// lines.
        /// </summary>
        public virtual StreamWriter ToJSON(StreamWriter writer)
        {
            WriteJSONStart(writer);
            WriteJSONValue(writer);
            WriteJSONChildren(writer);
            WriteJSONEnd(writer);

            writer.Flush();
            return (writer);
        }

        protected virtual void WriteJSONStart(StreamWriter writer)
        {
            if (_elements.Count > 0)
            {
                writer.WriteLine("{");
            }
        }

        /// <summary>
        /// JsonConvert.ToString quotes and escapes the value, so a leaf becomes a JSON string
        /// literal.
        /// </summary>
        protected virtual void WriteJSONValue(StreamWriter writer)
        {
            if (_value != null)
            {
                writer.WriteLine(JsonConvert.ToString(_value));
            }
        }

        protected virtual void WriteJSONChildren(StreamWriter writer)
        {
            if (_elements.Count > 0)
            {
                int count = 1;
                foreach (WebServiceRequestParameter child in _elements)
                {
                    writer.Write("\"");
                    writer.Write(child.Name);
                    writer.Write("\":");
                    child.ToJSON(writer);
                    // A comma goes after every child but the last, e.g. with three children, after
                    // the first and second only.
                    if (count++ < _elements.Count)
                    {
                        writer.Write(",");
                    }
                }
            }
        }

        protected virtual void WriteJSONEnd(StreamWriter writer)
        {
            if (_elements.Count > 0)
            {
                writer.WriteLine("}");
            }
        }

        /// <summary>
        /// Writes each node as an element named after it, with the text value first and children
        /// after, e.g. &lt;a&gt;&lt;b&gt;x&lt;/b&gt;&lt;/a&gt; for root a with leaf b = x. The
        /// writer is flushed at every level.
        /// </summary>
        public virtual XmlTextWriter ToXML(XmlTextWriter writer)
        {
            WriteStartElement(writer);
            WriteElementValue(writer);
            WriteChildren(writer);
            WriteEndElement(writer);

            writer.Flush();
            return writer;
        }

        protected virtual void WriteStartElement(XmlTextWriter writer)
        {
            writer.WriteStartElement(_name);
        }

        protected virtual void WriteElementValue(XmlTextWriter writer)
        {
            if (_value != null)
            {
                writer.WriteValue(_value);
            }
        }

        protected virtual void WriteChildren(XmlTextWriter writer)
        {
            if (_elements.Count > 0)
            {
                foreach (WebServiceRequestParameter child in _elements)
                {
                    child.ToXML(writer);
                }
            }
        }

        protected virtual void WriteEndElement(XmlTextWriter writer)
        {
            writer.WriteEndElement();
        }
    }

    public class WebServiceRequest : WebServiceRequestParameter
    {
        /// <summary>
        /// Passing null keeps the root free of a text value, so ToJSON writes only its braces and
        /// children.
        /// </summary>
        public WebServiceRequest(string name, params WebServiceRequestParameter[] children)
            : base(name, null, children)
        {
        }
    }
}
