/*
 * Applies an XSLT stylesheet embedded in this assembly to an XML input stream and writes the
 * result to an output stream. Stylesheets are compiled on first use and kept in a static cache
 * keyed by resource name, so later calls reuse them. An optional helper object is passed to the
 * stylesheet as an extension object.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Xsl;

using System.Xml.XPath;

namespace CyvaVio.Desktop.Agent
{
    public static class XMLTransformer
    {
        /// <summary>
        /// Compiled stylesheets keyed by resource name, shared by all threads for the life of the
        /// process.
        /// </summary>
        private static readonly Dictionary<String, XslCompiledTransform> _transformers = new Dictionary<String, XslCompiledTransform>();

        internal static void Transform(System.IO.Stream s, System.IO.Stream outstream, string resource, object helper)
        {

            XslCompiledTransform xslTransform;
            var assembly = Assembly.GetExecutingAssembly();

            // Loading, adding and reading happen under one lock so two threads cannot both add the
            // same name, and no read meets a write.
            lock (_transformers)
            {
                if (!_transformers.ContainsKey(resource))
                {
                    var assemblyName = new AssemblyName(assembly.FullName).Name;
                    var t = new XslCompiledTransform();
                    // With assembly name CyvaVio.Desktop.Agent and resource Msg.xslt, this looks
                    // up CyvaVio.Desktop.Agent.Transforms.Msg.xslt.
                    var stream = assembly.GetManifestResourceStream(string.Format("{0}.Transforms.{1}", assemblyName, resource));
                    if (stream == null)
                    {
                        // A missing resource adds nothing to the cache, so a later call tries the
                        // lookup again.
                        throw new FileLoadException(string.Format("Unable to load resource {0}", resource));
                    }
                    t.Load(XmlReader.Create(stream));
                    _transformers.Add(resource, t);
                }
                xslTransform = _transformers[resource];
            }
            
            var args = new XsltArgumentList();

            if (helper != null)
            {
                args.AddExtensionObject("urn:PAJabber:Extensions", helper);
            }
            
            // DOCTYPE declarations are skipped and no external resources are resolved while the
            // input is read.
            var readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            xslTransform.Transform(new XPathDocument(XmlReader.Create(s, readerSettings)), args, outstream);
        }
    }
}
