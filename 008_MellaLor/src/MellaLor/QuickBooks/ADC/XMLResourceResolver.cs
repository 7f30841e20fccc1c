/*
 * Maps a URI to a stream embedded in the executing assembly, for use where XML processing resolves
 * external resources. Only the last path segment of the URI is kept. It is looked up as a manifest
 * resource under the assembly name plus a Transforms folder, so any directory part of the URI has
 * no effect.
 */
namespace MellaLor.QuickBooks.ADC
{
    using System;
    using System.IO;
    using System.Net;
    using System.Linq;
    using System.Reflection;
    using System.Xml;

    internal class XMLResourceResolver : XmlResolver
    {
        public override ICredentials Credentials
        {
            set
            {
            }
        }

        public override object GetEntity(Uri absoluteUri,
                                         string role,
                                         Type ofObjectToReturn)
        {
            // Only a Stream, or no stated type, can be returned; asking for any other type yields
            // null.
            if (ofObjectToReturn != null && ofObjectToReturn != typeof(Stream)) return null;

            var filePath = absoluteUri.AbsolutePath.Split('/').ToList().Last();

            var execAssembly = Assembly.GetExecutingAssembly();
            var assemName = new AssemblyName(execAssembly.FullName).Name;
            // For example, a URI ending in /x/InvoiceGet.xslt in assembly A is looked up as
            // A.Transforms.InvoiceGet.xslt.
            var stream = execAssembly.GetManifestResourceStream(string.Format("{0}.Transforms.{1}", assemName, filePath));
            if (stream == null)
            {
                return null;
            }

            return stream;
        }
    }
}
