/*
 * Holds string-to-string properties and reads and writes them as XML, with one child element per
 * key whose text is the value.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace MellaLor.Utilities.Services
{
    /// <summary>
    /// Encapsulates a Dictionary of String, String.
    /// </summary>
    [Serializable]
    public class PropertyBag : IXmlSerializable, ICloneable
    {
        #region Constructor

        public PropertyBag()
        {
            this.Properties = new Dictionary<String, String>();
        }

        #endregion Constructor

        #region Methods

        public Dictionary<String, String> Properties { get; private set; }

        public string PropOrNull(string key)
        {
            if (!this.Properties.ContainsKey(key)) return null;
            return this.Properties[key];
        }

        /// <summary>
        /// Dictionary.Add throws on a duplicate key; assign through Properties to overwrite.
        /// </summary>
        public void Add(String key, String prop)
        {
            this.Properties.Add(key, prop);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // A self-closing wrapper element is consumed and adds nothing.
            if (reader.IsEmptyElement)
            {
                reader.ReadStartElement();
                return;
            }
            // A wrapper with content must be named Properties, or ReadStartElement throws.
            reader.ReadStartElement("Properties");
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                var isEmpty = reader.IsEmptyElement;
                var name = reader.Name;
                reader.ReadStartElement(name);
                String val = "";
                // An empty element, or one with no text child, is stored with an empty value.
                if (!isEmpty && reader.NodeType == XmlNodeType.Text)
                {
                    val = reader.ReadContentAsString();
                }
                // A repeated element name throws, as Add does.
                Properties.Add(name, val);
                if (!isEmpty) reader.ReadEndElement();
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Writes only the child elements; the wrapper is written by the caller, and ReadXml
        /// expects it to be named Properties to read them back.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            foreach (var kvp in this.Properties)
            {
                writer.WriteElementString(kvp.Key, kvp.Value);
            }
        }

        //Implement ICloneable.

        public object Clone()
        {
            // The copy shares the same Properties dictionary, so adding to one shows in the other.
            return this.MemberwiseClone();
        }

        #endregion Methods
    }
}
