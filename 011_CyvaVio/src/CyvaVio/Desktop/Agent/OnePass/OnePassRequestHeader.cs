/*
 * Emits a request header as two child blocks, OnePassHeader then OnePassTrace, with no element or
 * value of its own. The constructor passes the first five optional arguments to the header, the
 * rest to the trace, and an empty name and null value to the base.
 */
using System.Xml;

namespace CyvaVio.Desktop.Agent.OnePass
{ 
    public class OnePassRequestHeader : OnePassRequestParameter
    {
        readonly OnePassHeader _header;
        readonly OnePassTrace _trace;

        public OnePassRequestHeader(string productIdentifier = null, string version = null, string authenticationToken = null, string contextualInformation = null, string userHostIpAddress = null,
            string executionType = null, string parentGuid = null, string product = null, string rootGuid = null, string serverInformation = null, string sessionGuid = null, string transactionGuid = null, string userGuid = null)
            : base("", null)
        {
            _header = new OnePassHeader(productIdentifier, version, authenticationToken, contextualInformation, userHostIpAddress);
            _trace = new OnePassTrace(executionType, parentGuid, product, rootGuid, serverInformation, sessionGuid, transactionGuid, userGuid);
        }

        protected override void WriteElementValue(XmlTextWriter writer)
        {
        }

        /// <summary>
        /// The header's XML is always written before the trace's.
        /// </summary>
        protected override void WriteChildren(XmlTextWriter writer)
        {
            _header.ToXML(writer);
            _trace.ToXML(writer);
        }

        protected override void WriteStartElement(XmlTextWriter writer)
        {
        }

        protected override void WriteEndElement(XmlTextWriter writer)
        {
        }
    }
}
