/*
 * Builds the Header element of a OnePass request, holding five named child parameters and
 * declaring a default XML namespace on its start tag.
 */
using System;
using System.Xml;

namespace CyvaVio.Desktop.Agent.OnePass
{
    public class OnePassHeader : OnePassRequestParameter
    {
        public OnePassHeader(string productIdentifier = null, string version = null, string authenticationToken = null, string contextualInformation = null, string userHostIpAddress = null)
            : base("Header", null)
        {
            // Any value may be null; the children are added to _elements in alphabetical order of
            // their names.
            var children = new OnePassRequestParameter[]
            {
                new OnePassRequestParameter("AuthenticationToken", authenticationToken),
                new OnePassRequestParameter("ContextualInformation", contextualInformation),
                new OnePassRequestParameter("ProductIdentifier", productIdentifier),
                new OnePassRequestParameter("UserHostIpAddress", userHostIpAddress),
                new OnePassRequestParameter("Version", version)
            };
            _elements.AddRange(children);
        }

        protected override void WriteStartElement(XmlTextWriter writer)
        {
            base.WriteStartElement(writer);

            // A null prefix with local name xmlns writes an xmlns attribute, which is a default
            // namespace declaration on the Header start tag.
            writer.WriteAttributeString("xmlns", null, "BELLEVIO.ServiceModel.Core");
        }
    }
}
