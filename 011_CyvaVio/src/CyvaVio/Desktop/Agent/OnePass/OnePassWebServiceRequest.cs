using System.Xml;

namespace CyvaVio.Desktop.Agent.OnePass
{
    /// <summary>
    /// Web service request specific to OnePass.
    /// This has some namespace overrides.
    /// </summary>
    public class OnePassWebServiceRequest : WebServiceRequest
    {
        /// <summary>
        /// Constructor for the OnePass web service request.
        /// </summary>
        /// <param name="name">Name.</param>
        /// <param name="children">Set of parameters.</param>
        public OnePassWebServiceRequest(string name, params WebServiceRequestParameter[] children) : base(name, children) { }

        /// <summary>
        /// Write the start element to the writer, adding the OnePass namespaces.
        /// </summary>
        /// <param name="writer">Text writer.</param>
        protected override void WriteStartElement(XmlTextWriter writer)
        {
            // The base call must come first, because attributes can only be written while the
            // start element is still open.
            base.WriteStartElement(writer);
            writer.WriteAttributeString("xmlns", null, "West.Westlaw.ServiceModel.OnePass.V2");
            // The "i" prefix is bound to the XML Schema instance namespace so that child elements
            // can carry i:type or i:nil attributes that the service can resolve.
            writer.WriteAttributeString("xmlns", "i", null, "http://www.w3.org/2001/XMLSchema-instance");
        }
    }
}
