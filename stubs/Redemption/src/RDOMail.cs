// Stand-in for Redemption's RDOMail and its user properties (a COM library over Extended MAPI, which
// can't be had): the same in-memory message Outlook's MailItem shows. Import replaces the message's
// contents with a message file's (as written by the Outlook stand-in).
using System;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public class RDOMail
    {
        private readonly MailItem _mail;

        internal RDOMail(MailItem mail)
        {
            _mail = mail;
            UserProperties = new RDOUserProperties(mail.UserProperties);
        }

        public string Subject
        {
            get { return _mail.Subject; }
            set { _mail.Subject = value; }
        }

        public bool Sent
        {
            get { return _mail.Sent; }
        }

        public bool UnRead
        {
            get { return _mail.UnRead; }
            set { _mail.UnRead = value; }
        }

        public DateTime ReceivedTime
        {
            get { return _mail.ReceivedTime; }
        }

        public DateTime CreationTime
        {
            get { return _mail.CreationTime; }
        }

        public RDOUserProperties UserProperties { get; private set; }

        /// <summary>Only message files (olMSG, 3) are imported.</summary>
        public void Import(string Path, int Type)
        {
            if (Type != (int)OlSaveAsType.olMSG && Type != (int)OlSaveAsType.olMSGUnicode)
                throw new System.Runtime.InteropServices.COMException("The stand-in imports message files only.");
            foreach (UserProperty property in _mail.UserProperties)
                property.Delete();
            ItemFiles.LoadMessage(_mail, Path);
        }

        public void Save()
        {
            _mail.Save();
        }
    }

    public class RDOUserProperties
    {
        private readonly UserProperties _properties;

        internal RDOUserProperties(UserProperties properties)
        {
            _properties = properties;
        }

        /// <summary>Type is an olUserPropertyType value.</summary>
        public RDOUserProperty Add(string Name, int Type)
        {
            return new RDOUserProperty(_properties.Add(Name, (OlUserPropertyType)Type));
        }
    }

    public class RDOUserProperty
    {
        private readonly UserProperty _property;

        internal RDOUserProperty(UserProperty property)
        {
            _property = property;
        }

        public object Value
        {
            get { return _property.Value; }
            set { _property.Value = value; }
        }
    }
}
