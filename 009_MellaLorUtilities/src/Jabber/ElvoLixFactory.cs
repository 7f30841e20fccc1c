using System.Xml;
using jabber.protocol;
using MellaLor.Utilities.Jabber.Messages;

namespace MellaLor.Utilities.Jabber
{
    /// <summary>
    /// Creates the channel's own message elements as their classes, so a received message or query
    /// child can be tested with "is"/"as" (e.g. message.FirstChild as CalendarDataChangedMessage).
    /// </summary>
    public class ElvoLixFactory : IPacketFactory
    {
        public const string NotificationNamespace = "http://cyvavio.com/wsf/notification";

        public Element GetElement(string prefix, XmlQualifiedName qname, XmlDocument doc)
        {
            switch (qname.Namespace)
            {
                case NotificationNamespace:
                    switch (qname.Name)
                    {
                        case ConnectionMessage.ElementName: return new ConnectionMessage(prefix, qname, doc);
                        case UpdateMessage.ElementName: return new UpdateMessage(prefix, qname, doc);
                        case SpeedbumpMessage.ElementName: return new SpeedbumpMessage(prefix, qname, doc);
                        case SessionCreatedMessage.ElementName: return new SessionCreatedMessage(prefix, qname, doc);
                        case UploadMessage.ElementName: return new UploadMessage(prefix, qname, doc);
                        case CalendarDataChangedMessage.ElementName: return new CalendarDataChangedMessage(prefix, qname, doc);
                    }
                    break;

                case Contacts.ContactsNamespace:
                    switch (qname.Name)
                    {
                        case Contacts.ElementName: return new Contacts(prefix, qname, doc);
                        case ContactUpload.ElementName: return new ContactUpload(prefix, qname, doc);
                    }
                    break;
            }

            return null;
        }
    }
}
