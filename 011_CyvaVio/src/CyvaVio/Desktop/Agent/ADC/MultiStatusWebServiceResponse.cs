using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using MellaLor.JabberAgentService.ADC;
using MellaLor.Utilities;
using MellaLor.Utilities.Services;

namespace CyvaVio.Desktop.Agent.ADC
{
    /// <summary>
    /// Kinds of property a multistatus reports for a resource: set ones, and ones refused with an
    /// error text.
    /// </summary>
    public enum PropertyType
    {
        Property,
        XPATHERROR
    }

    public class MultiStatusProperty
    {
        public string PropName { get; set; }
        public string PropValue { get; set; }
    }

    /// <summary>
    /// One resource (href) of a multistatus with its properties by kind.
    /// </summary>
    public class MultiStatusResource
    {
        private readonly Dictionary<PropertyType, Dictionary<string, string>> _properties = new Dictionary<PropertyType, Dictionary<string, string>>
        {
            { PropertyType.Property, new Dictionary<string, string>() },
            { PropertyType.XPATHERROR, new Dictionary<string, string>() }
        };

        internal void Set(PropertyType type, string name, string value)
        {
            _properties[type][name] = value;
        }

        public IEnumerable<string> GetPropertyNames(PropertyType type)
        {
            return _properties[type].Keys.ToList();
        }

        public MultiStatusProperty GetProperty(PropertyType type, string name)
        {
            return new MultiStatusProperty { PropName = name, PropValue = _properties[type][name] };
        }
    }

    /// <summary>
    /// The result a multistatus hands on, with the id of the item it belongs to.
    /// </summary>
    public class MultiStatusDeferredResult : DeferredResult<ResourceSet>
    {
        public MultiStatusDeferredResult(ResourceSet data)
            : base(data)
        {
        }

        public string DeferredData { get; set; }
    }

    /// <summary>
    /// Reads a WebDAV multistatus (RFC 4918 13): the resources it names, the properties each has
    /// set, and the properties refused (non-2xx propstat), whose error texts stand in XHTML elements
    /// of the response description as "property&lt;separator&gt;message".
    /// </summary>
    public class MultiStatusWebServiceResponse
    {
        private static readonly XNamespace Dav = "DAV:";
        private XDocument _document;
        private readonly Dictionary<string, MultiStatusResource> _resources = new Dictionary<string, MultiStatusResource>(StringComparer.OrdinalIgnoreCase);

        public bool IsSuccessful { get; private set; }

        public MultiStatusDeferredResult DeferredResult { get; private set; }

        /// <summary>
        /// Parses the body and returns the response element of the href (the whole multistatus when
        /// the href is not named).
        /// </summary>
        public XElement GetMultiStatus(string body, string href)
        {
            _document = XDocument.Parse(body);
            var response = _document.Root.Elements(Dav + "response")
                .FirstOrDefault(r => SameHref((string)r.Element(Dav + "href"), href));
            return response ?? _document.Root;
        }

        public MultiStatusResource GetMultiStatus(string href)
        {
            var found = _resources.FirstOrDefault(r => SameHref(r.Key, href));
            return found.Value ?? new MultiStatusResource();
        }

        /// <summary>
        /// Builds the resources of the parsed multistatus. The element path names XHTML elements
        /// (namespace xhtmlNamespace) inside each refused propstat's responsedescription; a regex
        /// qualifies its element steps with that namespace.
        /// </summary>
        public MultiStatusWebServiceResponse ResultUsingRegex(WebServiceCallResponse response, string xhtmlNamespace, string elementPath, char separator)
        {
            var result = new MultiStatusWebServiceResponse();
            try
            {
                if (_document == null)
                {
                    GetMultiStatus(response.GetResponseBodyString(), null);
                }

                var names = new XmlNamespaceManager(new NameTable());
                names.AddNamespace("h", xhtmlNamespace);
                var qualified = Regex.Replace(elementPath, @"(?<=/)([A-Za-z_][\w\-]*)", "h:$1");

                foreach (var element in _document.Root.Elements(Dav + "response"))
                {
                    var resource = new MultiStatusResource();
                    foreach (var propstat in element.Elements(Dav + "propstat"))
                    {
                        var ok = Regex.IsMatch((string)propstat.Element(Dav + "status") ?? "", @"^HTTP/\d\.\d 2\d\d");
                        var props = propstat.Elements(Dav + "prop").Elements().ToList();
                        if (ok)
                        {
                            props.ForEach(p => resource.Set(PropertyType.Property, p.Name.LocalName, p.Value));
                            continue;
                        }

                        var description = propstat.Element(Dav + "responsedescription");
                        var errors = description == null ? new List<XElement>() : description.XPathSelectElements("." + qualified, names).ToList();
                        foreach (var prop in props)
                        {
                            var text = errors.Select(e => e.Value.Trim())
                                .FirstOrDefault(e => e.Split(separator)[0].Equals(prop.Name.LocalName, StringComparison.OrdinalIgnoreCase));
                            var message = text == null ? (description == null ? "" : description.Value.Trim()) : text.Substring(text.IndexOf(separator) + 1);
                            resource.Set(PropertyType.XPATHERROR, prop.Name.LocalName, message);
                        }
                    }
                    result._resources[(string)element.Element(Dav + "href") ?? ""] = resource;
                }

                result._document = _document;
                result.DeferredResult = new MultiStatusDeferredResult(new ResourceSet { Resources = new Resource[0] });
                result.IsSuccessful = true;
            }
            catch (Exception e)
            {
                Agent.Logger.Error("Unreadable multistatus.", e);
                result.IsSuccessful = false;
            }
            return result;
        }

        private static bool SameHref(string a, string b)
        {
            if (a == null || b == null) return false;
            Func<string, string> path = h =>
            {
                Uri uri;
                var p = Uri.TryCreate(h, UriKind.Absolute, out uri) ? uri.AbsolutePath : h;
                return Uri.UnescapeDataString(p).TrimEnd('/');
            };
            return string.Equals(path(a), path(b), StringComparison.OrdinalIgnoreCase);
        }
    }
}
