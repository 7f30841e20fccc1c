using System;
using System.Xml.Serialization;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Runtime.Serialization;


namespace MellaLor.Utilities.ElvoLix.Calendar
{
    /// <summary>
    /// A client matter that writes itself as eight attributes of a single element.
    /// </summary>
    public class Matter : IXmlSerializable
    {
        private Matter() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="Matter"/> class.
        /// </summary>
        /// <param name="productUID">The product UID.</param>
        /// <param name="client">The client.</param>
        /// <param name="clientID">The client ID.</param>
        /// <param name="name">The name.</param>
        /// <param name="id">The ID.</param>
        /// <param name="matterURL">The matter URL.</param>
        /// <param name="isClosed">if set to <c>true</c> [is closed].</param>
        /// <param name="clientType">Type of the client.</param>
        public Matter(string productUID, string client, string clientID, string name, string id, string matterURL, bool isClosed, string clientType)
        {
            SetValues(productUID, client, clientID, name, id, matterURL, isClosed, clientType);
        }

        /// <summary>
        /// Sets the values.
        /// </summary>
        /// <param name="productUID">The product UID.</param>
        /// <param name="client">The client.</param>
        /// <param name="clientID">The client ID.</param>
        /// <param name="name">The name.</param>
        /// <param name="id">The ID.</param>
        /// <param name="matterURL">The matter URL.</param>
        /// <param name="isClosed">if set to <c>true</c> [is closed].</param>
        /// <param name="clientType">Type of the client.</param>
        private void SetValues(string productUID, string client, string clientID, string name, string id, string matterURL, bool isClosed, string clientType)
        {
            this.ProductUID = productUID;
            this.Client = client;
            this.ClientID = clientID;
            // ClientDisplayName starts equal to Client but can be changed on its own later.
            this.ClientDisplayName = client;
            this.Name = name;
            this.ID = id;
            this.MatterURL = matterURL;
            this.IsClosed = isClosed;
            this.ClientType = clientType;
        }

        /// <summary>
        /// Gets or sets the product UID.
        /// </summary>
        /// <value>The product UID.</value>
        public string ProductUID { get; set; }

        /// <summary>
        /// Client is internal, yet it is still written to and read from XML.
        /// </summary>
        internal string Client {get;set;}

        public string ClientID { get; set; }

        public string ClientType { get; set; }

        public string ClientDisplayName { get; set; }

        public string Name { get; set; }

        public string ID { get; set; }

        public string MatterURL { get; set; }

        public string ClientURL { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether [is closed].
        /// </summary>
        /// <value><c>true</c> if [is closed]; otherwise, <c>false</c>.</value>
        public bool IsClosed { get; set; }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Exactly the eight attributes written by WriteXml are required, so a count mismatch throws
        /// SerializationException. ClientDisplayName starts equal to Client, as in SetValues;
        /// ClientURL is not restored here.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            if (reader.AttributeCount != 8)
            {
                throw new SerializationException("Couldnt read xml string");
            }

            this.ProductUID = reader.GetAttribute("ProductUID");
            this.Client = reader.GetAttribute("Client");
            this.ClientDisplayName = this.Client;
            this.ClientID = reader.GetAttribute("ClientID");
            this.ClientType = reader.GetAttribute("ClientType");
            this.Name = reader.GetAttribute("Name");
            this.ID = reader.GetAttribute("ID");
            this.MatterURL = reader.GetAttribute("MatterURL");
            // bool.Parse throws when IsClosed is missing or is neither "True" nor "False".
            this.IsClosed = bool.Parse(reader.GetAttribute("IsClosed"));
            // Moves past the element so the caller's reader is positioned on the next node.
            reader.Read();
        }

        /// <summary>
        /// Writes the XML.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void WriteXml(XmlWriter writer)
        {
            writer.WriteAttributeString("ProductUID", this.ProductUID);
            writer.WriteAttributeString("Client", this.Client);
            writer.WriteAttributeString("ClientID", this.ClientID);
            writer.WriteAttributeString("ClientType", this.ClientType);
            writer.WriteAttributeString("Name", this.Name);
            writer.WriteAttributeString("ID", this.ID);
            writer.WriteAttributeString("MatterURL", this.MatterURL);
            // The invariant culture keeps the value as "True" or "False", which bool.Parse accepts
            // when it is read back.
            writer.WriteAttributeString("IsClosed", this.IsClosed.ToString(CultureInfo.InvariantCulture));
        }

    }
}
