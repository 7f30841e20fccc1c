using System.Xml;

namespace CyvaVio.Desktop.Agent.ADC.Contacts
{
    /// <summary>
    /// A web service request for Desktop Agent Web Services.
    /// </summary>
    public class DAVContactsWebServiceRequest : DAVWebServiceRequest
    {
        /// <summary>
        /// Base constructor.
        /// </summary>
        /// <param name="name">Name of the request.</param>
        /// <param name="children">Child parameters.</param>
        public DAVContactsWebServiceRequest(string name, params WebServiceRequestParameter[] children)
            : base(name, children)
        {

        }

        /// <summary>
        /// Writes the base element for this request.
        /// </summary>
        /// <param name="writer">XmlTextWriter being used to write output for this request.</param>
        protected override void WriteStartElement(XmlTextWriter writer)
        {
            writer.WriteStartElement(_name);
            // Binds the prefix D to the WebDAV namespace, giving for example <name xmlns:D="DAV:">
            // where name comes from _name.
            writer.WriteAttributeString("xmlns", "D", null, "DAV:");
        }
    }
}
