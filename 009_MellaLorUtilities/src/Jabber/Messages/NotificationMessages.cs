using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using jabber.protocol;
using jabber.protocol.client;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Notifications;

namespace MellaLor.Utilities.Jabber.Messages
{
    /// <summary>
    /// Reads and writes the attribute values of the message elements.
    /// </summary>
    internal static class ElementValues
    {
        internal static TEnum GetEnum<TEnum>(XmlElement element, string name, TEnum fallback) where TEnum : struct
        {
            TEnum value;
            return Enum.TryParse(element.GetAttribute(name), out value) ? value : fallback;
        }

        internal static void Set(XmlElement element, string name, object value)
        {
            if (value == null)
            {
                element.RemoveAttribute(name);
            }
            else
            {
                element.SetAttribute(name, value.ToString());
            }
        }

        internal static string Get(XmlElement element, string name)
        {
            return element.HasAttribute(name) ? element.GetAttribute(name) : null;
        }

        /// <summary>
        /// Appends the element to the packet, dropping an element of the same name and namespace that
        /// the packet already has (a response built from its request still holds the request's).
        /// </summary>
        internal static void Replace(XmlElement parent, XmlElement element)
        {
            foreach (XmlElement old in parent.ChildNodes.OfType<XmlElement>()
                .Where(e => e.LocalName == element.LocalName && e.NamespaceURI == element.NamespaceURI).ToList())
            {
                parent.RemoveChild(old);
            }

            parent.AppendChild(element);
        }
    }

    /// <summary>
    /// &lt;connection status="" profile=""/&gt;: the agent's connection to the service changed.
    /// </summary>
    public class ConnectionMessage : Element
    {
        public const string ElementName = "connection";

        public ConnectionMessage(XmlDocument doc, string ns) : base(ElementName, ns, doc)
        {
        }

        public ConnectionMessage(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        public ConnectionStatus Status
        {
            get { return ElementValues.GetEnum(this, "status", ConnectionStatus.NotConnected); }
            set { ElementValues.Set(this, "status", value); }
        }

        public string ProfileName
        {
            get { return ElementValues.Get(this, "profile"); }
            set { ElementValues.Set(this, "profile", value); }
        }

        public static ConnectionMessage Attach(Message message, ConnectionStatus status, string profileName, string ns)
        {
            var element = new ConnectionMessage(message.OwnerDocument, ns) { Status = status, ProfileName = profileName };
            message.AppendChild(element);
            return element;
        }
    }

    /// <summary>
    /// Base of the notices that carry a title, a description and a link.
    /// </summary>
    public abstract class NoticeMessage : Element
    {
        protected NoticeMessage(string name, XmlDocument doc, string ns) : base(name, ns, doc)
        {
        }

        protected NoticeMessage(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        public string Title
        {
            get { return ElementValues.Get(this, "title"); }
            set { ElementValues.Set(this, "title", value); }
        }

        public string StatusDescription
        {
            get { return ElementValues.Get(this, "description"); }
            set { ElementValues.Set(this, "description", value); }
        }

        public string UpdateUrl
        {
            get { return ElementValues.Get(this, "url"); }
            set { ElementValues.Set(this, "url", value); }
        }

        protected static T Fill<T>(T element, Message message, string title, string statusDescription, string updateUrl) where T : NoticeMessage
        {
            element.Title = title;
            element.StatusDescription = statusDescription;
            element.UpdateUrl = updateUrl;
            message.AppendChild(element);
            return element;
        }
    }

    /// <summary>
    /// &lt;update/&gt;: an update of the product is required.
    /// </summary>
    public class UpdateMessage : NoticeMessage
    {
        public const string ElementName = "update";

        public UpdateMessage(XmlDocument doc, string ns) : base(ElementName, doc, ns)
        {
        }

        public UpdateMessage(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        public static UpdateMessage Attach(Message message, string title, string statusDescription, string updateUrl, string ns)
        {
            return Fill(new UpdateMessage(message.OwnerDocument, ns), message, title, statusDescription, updateUrl);
        }
    }

    /// <summary>
    /// &lt;speedbump/&gt;: the service asks the user to read a notice.
    /// </summary>
    public class SpeedbumpMessage : NoticeMessage
    {
        public const string ElementName = "speedbump";

        public SpeedbumpMessage(XmlDocument doc, string ns) : base(ElementName, doc, ns)
        {
        }

        public SpeedbumpMessage(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        public static SpeedbumpMessage Attach(Message message, string title, string statusDescription, string updateUrl, string ns)
        {
            return Fill(new SpeedbumpMessage(message.OwnerDocument, ns), message, title, statusDescription, updateUrl);
        }
    }

    /// <summary>
    /// &lt;session/&gt;: the agent created a new session with the service.
    /// </summary>
    public class SessionCreatedMessage : Element
    {
        public const string ElementName = "session";

        public SessionCreatedMessage(XmlDocument doc, string ns) : base(ElementName, ns, doc)
        {
        }

        public SessionCreatedMessage(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        public static SessionCreatedMessage Attach(Message message, string ns)
        {
            var element = new SessionCreatedMessage(message.OwnerDocument, ns);
            message.AppendChild(element);
            return element;
        }
    }

    /// <summary>
    /// &lt;upload/&gt;: the state of an upload, move, copy or folder creation changed.
    /// </summary>
    public class UploadMessage : Element
    {
        public const string ElementName = "upload";

        public UploadMessage(XmlDocument doc, string ns) : base(ElementName, ns, doc)
        {
        }

        public UploadMessage(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        public string LocalPath
        {
            get { return ElementValues.Get(this, "local"); }
            set { ElementValues.Set(this, "local", value); }
        }

        public string WebPath
        {
            get { return ElementValues.Get(this, "web"); }
            set { ElementValues.Set(this, "web", value); }
        }

        public ProgressInformation.ProgressType Status
        {
            get { return ElementValues.GetEnum(this, "status", ProgressInformation.ProgressType.None); }
            set { ElementValues.Set(this, "status", value); }
        }

        public FileAction Action
        {
            get { return ElementValues.GetEnum(this, "action", default(FileAction)); }
            set { ElementValues.Set(this, "action", value); }
        }

        public string EmailMoveSource
        {
            get { return ElementValues.Get(this, "emailSource"); }
            set { ElementValues.Set(this, "emailSource", value); }
        }

        public string EmailDestination
        {
            get { return ElementValues.Get(this, "emailDestination"); }
            set { ElementValues.Set(this, "emailDestination", value); }
        }

        public static UploadMessage Attach(Message message, string localPath, string webPath, ProgressInformation.ProgressType status,
            FileAction action, string emailMoveSource, string emailDestination, string ns)
        {
            var element = new UploadMessage(message.OwnerDocument, ns)
            {
                LocalPath = localPath,
                WebPath = webPath,
                Status = status,
                Action = action,
                EmailMoveSource = emailMoveSource,
                EmailDestination = emailDestination
            };
            message.AppendChild(element);
            return element;
        }
    }

    /// <summary>
    /// &lt;calendar folder="" action=""&gt;&lt;item&gt;id&lt;/item&gt;...&lt;/calendar&gt;: calendar items
    /// of a folder changed (agent to clients), or a client asks the agent to clear its cache of the
    /// folder (action Clear).
    /// </summary>
    public class CalendarDataChangedMessage : Element
    {
        public const string ElementName = "calendar";
        private const string ItemName = "item";

        public CalendarDataChangedMessage(XmlDocument doc, string ns) : base(ElementName, ns, doc)
        {
        }

        public CalendarDataChangedMessage(string prefix, XmlQualifiedName qname, XmlDocument doc) : base(prefix, qname, doc)
        {
        }

        public string FolderIdentifier
        {
            get { return ElementValues.Get(this, "folder"); }
            set { ElementValues.Set(this, "folder", value); }
        }

        public CalendarDataChangeAction Action
        {
            get { return ElementValues.GetEnum(this, "action", CalendarDataChangeAction.Clear); }
            set { ElementValues.Set(this, "action", value); }
        }

        /// <summary>
        /// Action as the notification classes spell it (Clear is Reset there).
        /// </summary>
        public CalendarDataAction DataAction
        {
            get
            {
                CalendarDataChangeAction action = Action;
                CalendarDataAction dataAction;
                if (action == CalendarDataChangeAction.Clear || !Enum.TryParse(action.ToString(), out dataAction))
                {
                    return CalendarDataAction.Reset;
                }

                return dataAction;
            }
            set
            {
                CalendarDataChangeAction action;
                Action = value == CalendarDataAction.Reset || !Enum.TryParse(value.ToString(), out action)
                             ? CalendarDataChangeAction.Clear
                             : action;
            }
        }

        public IEnumerable<string> ItemIdentifiers
        {
            get
            {
                return ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == ItemName).Select(e => e.InnerText).ToList();
            }
            set
            {
                foreach (XmlElement old in ChildNodes.OfType<XmlElement>().Where(e => e.LocalName == ItemName).ToList())
                {
                    RemoveChild(old);
                }

                if (value == null) return;
                foreach (string id in value)
                {
                    XmlElement item = OwnerDocument.CreateElement(ItemName, NamespaceURI);
                    item.InnerText = id;
                    AppendChild(item);
                }
            }
        }

        public static CalendarDataChangedMessage Attach(Message message, string ns, string folderId, IEnumerable<string> itemIds, CalendarDataAction action)
        {
            var element = new CalendarDataChangedMessage(message.OwnerDocument, ns) { FolderIdentifier = folderId, DataAction = action };
            element.ItemIdentifiers = itemIds;
            message.AppendChild(element);
            return element;
        }
    }
}
