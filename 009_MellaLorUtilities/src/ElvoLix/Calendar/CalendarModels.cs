/*
 * Request objects for calendar, matter and category operations, each with a Clone that copies its
 * fields through MemberwiseClone, so any referenced objects stay shared. CalDavSendRequest
 * controls its own XML form: the scalar fields become attributes and the calendar text travels as
 * base64 of its UTF-8 bytes inside a CalendarContent child, so WriteXml and ReadXml must change
 * together. CategoriesDavRequest compares and hashes by ResourcePath alone, so two requests for
 * the same path count as one key.
 */
using System;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.Xml;

namespace MellaLor.Utilities.ElvoLix.Calendar
{
    public class MattersRequest
    {

        private MattersRequest() { }
        public MattersRequest(string resourcePath, bool includeClosedMatters, bool writableOnly)
        {
            ResourcePath = resourcePath;
            IncludeClosedMatters = includeClosedMatters;
            WritableOnly = writableOnly;
        }

        /// <summary>
        /// The constructor sets neither Client nor ClientId, so both stay null until assigned.
        /// </summary>
        public string Client { get; set; }

        public MattersRequest Clone()
        {
            return (MattersRequest)MemberwiseClone();
        }

        public string ResourcePath { get; set; }

        public string ClientId { get; set; }

        public bool IncludeClosedMatters { get; set; }
        public bool WritableOnly { get; set; }
    }
    
    public class CalDavSendRequest : IXmlSerializable
    {

        public string CalendarContent { get; set; }
        public string ResourcePath { get; set; }
        public string MatterID { get; set; }
        public bool NamedPipe { get; set; }
        public string ClientId { get; set; }

        public CalDavSendRequest() { }

        public CalDavSendRequest(string resourcePath, string calendarContent, bool namedPipe, string matterId=null)
        {
            CalendarContent = calendarContent;
            ResourcePath = resourcePath;
            MatterID = matterId;
            NamedPipe = namedPipe;
        }

        public CalDavSendRequest Clone()
        {
            return (CalDavSendRequest)MemberwiseClone();
        }

        // Schema not required
        public System.Xml.Schema.XmlSchema GetSchema()
        {
            return (null);
        }

        public void ReadXml(XmlReader reader)
        {

            MatterID = reader.GetAttribute("MatterID");
            ResourcePath = reader.GetAttribute("ResourcePath");
            ClientId = reader.GetAttribute("ClientId");
            // Convert.ToBoolean gives false for a missing attribute and throws FormatException for
            // any text other than True or False in any letter case.
            NamedPipe = Convert.ToBoolean(reader.GetAttribute("NamedPipe"));

            // move onto the content of the element
            reader.Read();
            // read the element as a string
            string base64Content = reader.ReadElementContentAsString();
            // The node after the start tag must be the CalendarContent element; after reading it
            // the reader sits past its end tag, and invalid base64 throws FormatException.
            byte[] data = Convert.FromBase64String(base64Content);
            // get back the string from utf8 bytes
            CalendarContent = System.Text.Encoding.UTF8.GetString(data);
            reader.MoveToElement();
            // move again past the closing element, so ready to process the next
            reader.Read();
        }

        public void WriteXml(XmlWriter writer)
        {
            // Attributes are written before the child element starts, because an XmlWriter cannot
            // add attributes to an element once it has content.
            writer.WriteAttributeString("MatterID", MatterID);
            writer.WriteAttributeString("ResourcePath", ResourcePath);
            writer.WriteAttributeString("ClientId", ClientId);
            writer.WriteAttributeString("NamedPipe", NamedPipe.ToString());
            // A null CalendarContent throws here; the text "Hi" becomes bytes 0x48 0x69 and is
            // written as SGk=.
            byte[] data = System.Text.Encoding.UTF8.GetBytes(CalendarContent);
            writer.WriteStartElement("CalendarContent");
            writer.WriteString(Convert.ToBase64String(data));
            writer.WriteEndElement();
        }
    }

    public class CategoriesDavRequest
    {
        // Defined this way for serialization purpose
        private CategoriesDavRequest() { }

        public CategoriesDavRequest(string resourcePath)
        {
            ResourcePath = resourcePath;
        }

        public CategoriesDavRequest Clone()
        {
            return (CategoriesDavRequest)MemberwiseClone();
        }

        public override bool Equals(object obj)
        {
            var request = obj as CategoriesDavRequest;
            // Ordinal comparison, so paths that differ only in letter case are different requests.
            return request != null && this.ResourcePath == request.ResourcePath;
        }

        public override int GetHashCode()
        {
            // A null ResourcePath throws NullReferenceException here, and changing the path of a
            // request already used as a dictionary or set key hides it from lookups.
            return ResourcePath.GetHashCode();
        }

        public string ResourcePath { get; set; }
    }

}
