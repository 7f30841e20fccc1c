/*
 * Writes the content of a OnePass request element. A set value is written as text. With no value
 * and no child elements, the element is instead marked xsi:nil="true".
 */
using System.Xml;

namespace CyvaVio.Desktop.Agent.OnePass
{
    public class OnePassRequestParameter : WebServiceRequestParameter
    {
        public OnePassRequestParameter(string name, string value, params WebServiceRequestParameter[] children)
            : base(name, value, children) { }

        protected override void WriteElementValue(XmlTextWriter writer)
        {
            if (_value != null)
            {
                writer.WriteString(_value);
                return;
            }

            // A parameter that has child elements gets no nil attribute, so this method leaves it
            // without text.
            if (_value == null && _elements != null && (_elements.Count == 0))
            {
                // The prefix comes from whatever declaration of the XML Schema instance namespace
                // is in scope on the writer.
                string nsPrefix = writer.LookupPrefix("http://www.w3.org/2001/XMLSchema-instance");
                writer.WriteAttributeString(nsPrefix, "nil", "http://www.w3.org/2001/XMLSchema-instance", "true");
            }
        }
    }
}
