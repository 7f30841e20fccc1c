using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace CyvaVio.Desktop.Agent.ADC
{
    /// <summary>
    /// Writes request parameters as one XML text, in order, without an XML declaration.
    /// </summary>
    public static class XMLWebServiceRequest
    {
        public static string GetRequestBody(List<WebServiceRequestParameter> parameters)
        {
            using (var text = new StringWriter())
            {
                var writer = new XmlTextWriter(text);
                foreach (var parameter in parameters)
                {
                    parameter.ToXML(writer);
                }
                writer.Flush();
                return text.ToString();
            }
        }
    }
}
