/*
 * Builds a web service request whose XML start element is written using only the request's name,
 * with no namespace argument.
 */
using System.Xml;

namespace CyvaVio.Desktop.Agent.ADC
{
    public class DAVWebServiceRequest : WebServiceRequest
    {
        public DAVWebServiceRequest(string name, params WebServiceRequestParameter[] children)
            : base(name, children)
        {
        }

        protected override void WriteStartElement(XmlTextWriter writer)
        {
            // The single-argument overload makes the element inherit whatever default namespace is
            // in scope.
            writer.WriteStartElement(_name);
        }
    }
}
