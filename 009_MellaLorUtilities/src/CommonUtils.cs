/*
 * Runs XPath queries against an XmlDocument using a namespace manager built from the prefixes the
 * document itself declares, and adds small helpers that log process and version details, open a
 * URL and parse an event type name. The overloads without a manager call GetNamespaceManager and
 * then delegate to the overload that takes one, so a caller querying one document many times can
 * build the manager once and pass it in. The string lookups turn any exception into an empty
 * string, while the count and element queries let exceptions through.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using log4net;
using MellaLor.Win32;

namespace MellaLor.Utilities
{
    public static class CommonUtils
    {
        private static string _logMessagePrefix;

        public static string LogMessagePrefix { set { _logMessagePrefix = value; } } 

        public static string GetXPathValue(XmlDocument xmlDoc, string xPathExpr)
        {
            var xPathValue = String.Empty;
            try
            {
                var nsm = GetNamespaceManager(xmlDoc);
                xPathValue = GetXPathValue(xmlDoc, xPathExpr, nsm);
            }
            catch (Exception)
            {
                xPathValue = String.Empty;
            }
            return xPathValue;
        }

        public static string GetXPathValue(XmlDocument xmlDoc, string xPathExpr, XmlNamespaceManager nsm)
        {
            var xPathValue = string.Empty;
            try
            {
                // Only the first match in document order is read; an invalid expression or a
                // prefix missing from nsm throws, and the catch below turns that into an empty
                // string.
                var node = xmlDoc.SelectSingleNode(xPathExpr, nsm);

                if (node != null)
                {
                    // InnerXml keeps child markup and entity escapes, so "<a>x &amp; y</a>" yields
                    // "x &amp; y" and not the plain text.
                    xPathValue = node.InnerXml;
                }
                else
                {
                    xPathValue = string.Empty;
                }
            }
            catch
            {
                return string.Empty;
            }
            return xPathValue;
        }

        public static XmlNamespaceManager GetNamespaceManager(XmlDocument xmlDoc)
        {
            var xmlnsManager = new XmlNamespaceManager(xmlDoc.NameTable);
            try
            {
                // This is a plain substring test, so a document whose only declaration is a
                // default xmlns="..." skips the walk, and prefixed XPath cannot reach its
                // default-namespace elements through this manager.
                if(xmlDoc.OuterXml.IndexOf("xmlns:") == -1)
                {
                    return xmlnsManager; // no namespaces, return the namespace manager as it is
                }

                // Visits the root and every descendant element and registers each namespace
                // declared on that element itself, so prefixes declared on nested elements also
                // work in XPath.
                var nav = xmlDoc.DocumentElement.CreateNavigator();
                var iter = nav.SelectDescendants(XPathNodeType.Element, true);
                while (iter.MoveNext())
                {
                    if (iter.Current.MoveToFirstNamespace(XPathNamespaceScope.Local))
                    {
                        xmlnsManager.AddNamespace(iter.Current.Name, iter.Current.Value);
                        while (iter.Current.MoveToNextNamespace(XPathNamespaceScope.Local))
                        {
                            xmlnsManager.AddNamespace(iter.Current.Name, iter.Current.Value);
                        }
                        // Returns the navigator from the namespace node to its element before the
                        // walk moves on.
                        iter.Current.MoveToParent();
                    }
                }
                return xmlnsManager;
            }
            catch (Exception)
            {
                return xmlnsManager;
            }
        }

        /// <summary>
        /// Counts nodes in xml document.
        /// </summary>
        /// <param name="xmlDoc">xmlDocument</param>
        /// <param name="xPathExpr">xpath expression to search for</param>
        /// <returns>int value representing total nodes found</returns>
        public static int GetNodeCount(XmlDocument xmlDoc, string xPathExpr)
        {
            var xmlnsManager = GetNamespaceManager(xmlDoc);
            return GetNodeCount(xmlDoc, xPathExpr, xmlnsManager);
        }

        /// <summary>
        /// Counts nodes in xml document.
        /// </summary>
        /// <param name="xmlDoc">xmlDocument</param>
        /// <param name="xPathExpr">xpath expression to search for</param>
        /// <param name="nsManager">nameSpace Manager</param>
        /// <returns>int value representing total nodes found</returns>
        public static int GetNodeCount(XmlDocument xmlDoc, string xPathExpr, XmlNamespaceManager nsManager)
        {
            // Unlike GetXPathValue, nothing is caught here, so an invalid expression or an unknown
            // prefix throws to the caller.
            return xmlDoc.SelectNodes(xPathExpr, nsManager).Count;
        }

        public static List<XElement> GetNodes(XmlDocument xmlDoc, string xPathExpr, XmlNamespaceManager nsManager = null)
        {
            if (nsManager == null)
            {
                nsManager = GetNamespaceManager(xmlDoc);
            }
            // The elements come from a fresh parse of the document's markup, so editing them does
            // not change xmlDoc.
            var doc = XDocument.Parse(xmlDoc.InnerXml);   
            return doc.XPathSelectElements(xPathExpr, nsManager).ToList();
        }

        public static Dictionary<string, string> GetAttributeValues(XmlDocument xmlDoc, string xPathExpr, XmlNamespaceManager nsManager = null )
        {
            List<XElement> nodes = GetNodes(xmlDoc, xPathExpr, nsManager);
            Dictionary<String, String> itemdata = new Dictionary<String, String>();
            // Each matched element must carry type and url attributes: a missing one throws
            // NullReferenceException, and a repeated type value makes Add throw ArgumentException.
            nodes.ForEach(node => itemdata.Add(node.Attribute("type").Value, node.Attribute("url").Value));
            return itemdata;
        }

        public static void LogCurrentProcess(ILog logger)
        {
            var thisProcess = Process.GetCurrentProcess();
            logger.InfoFormat("Executing Process in session {0}: Id: {1}, Name: {2}", thisProcess.SessionId, thisProcess.Id, thisProcess.ProcessName);
        }

        public static void LogCoreVersionInfo(ILog logger)
        {
            logger.InfoFormat("Core Version: {0}", CoreVersionInfo());
        }

        public static string CoreVersionInfo()
        {
            var coreVersionInfo  = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
            var match = Regex.Match(coreVersionInfo, @"^\d+.\d+\.\d+\.\d+$");
            return !match.Success ? "1.0.0.0" : coreVersionInfo;
        }

        public static void LaunchBrowser(string url)
        {
            // A relative or malformed string makes the Uri constructor throw UriFormatException,
            // while a string that parses but is not well formed as written, such as one with an
            // unescaped space in its path, just returns.
            Uri validUrl = new Uri(url);
            if (!validUrl.IsWellFormedOriginalString())
            {
                return;
            }

            // File paths and UNC shares are not opened; any other absolute URL goes to
            // Process.Start, which hands it to the shell's handler for its scheme.
            if (!validUrl.IsUnc && !validUrl.IsFile)
            {
                Process.Start(validUrl.ToString());
            }
        }

        public static EventType GetEventTypeFromString(string eventType)
        {
            EventType value;
            // Case is ignored when matching member names; null, empty or unknown text gives
            // EventType.None, while a numeric string such as "7" parses to that value even when no
            // member has it.
            if (!Enum.TryParse(eventType, true, out value))
            {
                value = EventType.None;
            }
            return value;
        }
    }




}
