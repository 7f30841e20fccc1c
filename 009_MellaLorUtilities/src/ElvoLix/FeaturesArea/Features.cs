using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;
using MellaLor.Utilities.Services;

namespace MellaLor.Utilities.ElvoLix.FeaturesArea
{
    /// <summary>
    /// The features the service reported for the signed-on user, one per FeatureType.
    /// The service's session answer lists them as JSON:
    /// "Features": [ { "Type": "TimeAndBilling", "UserPrefs": [ {"Name": "..", "Value": ".."} ],
    /// "FirmPrefs": [..], "FeatureAccess": [..] } ]. Over the bus they travel as
    /// &lt;Feature Type=".."&gt; elements holding &lt;UserPref/&gt;, &lt;FirmPref/&gt; and
    /// &lt;FeatureAccess/&gt; items with Name and Value attributes.
    /// </summary>
    [Serializable]
    public class Features : IXmlSerializable
    {
        private const string FeatureElement = "Feature";
        private const string TypeAttribute = "Type";
        private const string NameAttribute = "Name";
        private const string ValueAttribute = "Value";
        private const string UserPrefs = "UserPrefs";
        private const string FirmPrefs = "FirmPrefs";
        private const string FeatureAccess = "FeatureAccess";
        private const string UserPrefElement = "UserPref";
        private const string FirmPrefElement = "FirmPref";
        private const string FeatureAccessElement = "FeatureAccess";

        private readonly List<BaseFeature> _features = new List<BaseFeature>();

        public Features()
        {
        }

        /// <summary>
        /// Reads the "Features" array of the service's session answer; the argument is that JSON
        /// object (its ToString() is the JSON text). Entries of an unknown type are left out.
        /// </summary>
        public Features(object sessionResponse)
        {
            if (sessionResponse == null)
            {
                return;
            }

            XElement root;
            byte[] json = Encoding.UTF8.GetBytes(sessionResponse.ToString());
            using (XmlDictionaryReader reader = JsonReaderWriterFactory.CreateJsonReader(json, XmlDictionaryReaderQuotas.Max))
            {
                root = XElement.Load(reader);
            }

            XElement list = root.Element("Features");
            if (list == null)
            {
                return;
            }

            foreach (XElement entry in list.Elements())
            {
                XElement type = entry.Element(TypeAttribute);
                FeatureType featureType;
                if (type == null || !Enum.TryParse(type.Value, true, out featureType))
                {
                    continue;
                }

                Add(featureType, ReadJsonItems(entry, UserPrefs), ReadJsonItems(entry, FirmPrefs), ReadJsonItems(entry, FeatureAccess));
            }
        }

        /// <summary>
        /// The feature of this type, or null when the user does not have it.
        /// </summary>
        public BaseFeature GetFeature(FeatureType type)
        {
            return _features.FirstOrDefault(feature => feature.Type() == type);
        }

        public bool FeatureExists(FeatureType type)
        {
            return GetFeature(type) != null;
        }

        private void Add(FeatureType type, List<FeatureItem> userPrefs, List<FeatureItem> firmPrefs, List<FeatureItem> featureAccess)
        {
            _features.RemoveAll(feature => feature.Type() == type);
            _features.Add(type == FeatureType.TimeAndBilling
                              ? new TimeAndBillingFeature(userPrefs, firmPrefs, featureAccess)
                              : (BaseFeature)new Feature(type, userPrefs, firmPrefs, featureAccess));
        }

        private static List<FeatureItem> ReadJsonItems(XElement entry, string name)
        {
            XElement items = entry.Element(name);
            if (items == null)
            {
                return new List<FeatureItem>();
            }

            return items.Elements()
                        .Select(item => new FeatureItem
                                            {
                                                Name = (string)item.Element(NameAttribute),
                                                Value = (string)item.Element(ValueAttribute)
                                            })
                        .ToList();
        }

        #region IXmlSerializable

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XElement element = (XElement)XNode.ReadFrom(reader);
            foreach (XElement feature in element.Elements(FeatureElement))
            {
                FeatureType type;
                if (!Enum.TryParse((string)feature.Attribute(TypeAttribute), out type))
                {
                    continue;
                }

                Add(type, ReadXmlItems(feature, UserPrefElement), ReadXmlItems(feature, FirmPrefElement), ReadXmlItems(feature, FeatureAccessElement));
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            foreach (BaseFeature feature in _features)
            {
                writer.WriteStartElement(FeatureElement);
                writer.WriteAttributeString(TypeAttribute, ((int)feature.Type()).ToString());
                WriteXmlItems(writer, UserPrefElement, feature.UserPrefs);
                WriteXmlItems(writer, FirmPrefElement, feature.FirmPrefs);
                WriteXmlItems(writer, FeatureAccessElement, feature.FeatureAccess);
                writer.WriteEndElement();
            }
        }

        private static List<FeatureItem> ReadXmlItems(XElement feature, string name)
        {
            return feature.Elements(name)
                          .Select(item => new FeatureItem
                                              {
                                                  Name = (string)item.Attribute(NameAttribute),
                                                  Value = (string)item.Attribute(ValueAttribute)
                                              })
                          .ToList();
        }

        private static void WriteXmlItems(XmlWriter writer, string name, IEnumerable<FeatureItem> items)
        {
            if (items == null)
            {
                return;
            }

            foreach (FeatureItem item in items)
            {
                writer.WriteStartElement(name);
                if (item.Name != null) writer.WriteAttributeString(NameAttribute, item.Name);
                if (item.Value != null) writer.WriteAttributeString(ValueAttribute, item.Value);
                writer.WriteEndElement();
            }
        }

        #endregion

        /// <summary>
        /// A feature without behaviour of its own (desktop settings, WebDAV configuration, ...).
        /// </summary>
        [Serializable]
        private class Feature : BaseFeature
        {
            private readonly FeatureType _type;

            public Feature(FeatureType type, List<FeatureItem> userPrefs, List<FeatureItem> firmPrefs, List<FeatureItem> featureAccess)
                : base(userPrefs, firmPrefs, featureAccess)
            {
                _type = type;
            }

            public override FeatureType Type()
            {
                return _type;
            }
        }
    }
}
