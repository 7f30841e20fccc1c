/*
 * Runs XSLT stylesheets loaded by resource name, compiling each one once and caching it for the
 * life of the process. Compilation and cache access happen under a lock. The transform itself runs
 * outside the lock, which XslCompiledTransform allows once loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using MellaLor.QuickBooks.ADC;

namespace MellaLor.QuickBooks
{
	public static class XMLTransformer
	{
		private static readonly Dictionary<String, XslCompiledTransform> _transformers = new Dictionary<String, XslCompiledTransform>();

		internal static void Transform(Stream s, Stream outstream, String resource, Object helper)
		{
			var resolver = new XMLResourceResolver();
			XslCompiledTransform transformer;
			lock (_transformers)
			{
				if(!_transformers.ContainsKey(resource))
				{
					var compiled = new XslCompiledTransform();
					// Stylesheets are fetched through XMLResourceResolver with a res:/ URI. The
					// same resolver is also passed to Load and Transform to resolve further
					// references.
					var source = resolver.GetEntity(new Uri("res:/" + resource), null, typeof (Stream)) as Stream;
					if (source == null)
						throw new FileLoadException(string.Format("Unable to load resource {0}", resource));
					// If Load throws, nothing is cached, so the next call tries the compile again.
					compiled.Load(XmlReader.Create(source), null, resolver);
					_transformers.Add(resource, compiled);
				}
				// Read inside the lock too, since a Dictionary read is not safe during an Add.
				transformer = _transformers[resource];
			}
			var args = new XsltArgumentList();
			if (helper != null)
			{
				// Lets stylesheets call the helper's methods under this namespace. Without a
				// helper, no extension object is registered.
				args.AddExtensionObject("urn:PAJabber:Extensions", helper);
			}
			transformer.Transform(new XPathDocument(s), args, XmlWriter.Create(outstream), resolver);
		}
	}
}
