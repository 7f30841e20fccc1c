using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using MellaLor.Outlook2007.BusinessLogic;
using MellaLor.Outlook2007.BusinessLogic.Enumerations;
using MellaLor.Outlook2007.BusinessLogic.Interfaces;
using MellaLor.Utilities.ComUtils;
using Microsoft.Office.Interop.Outlook;
using Redemption;

namespace MellaLor.Outlook2007.Wrappers
{
    /// <summary>
    /// An Outlook mail, and the same message opened through Redemption when that is needed. A mail
    /// filed in the product carries X-TR-FILE-NAME (its file on the service), X-TR-SOURCE-LOCATION (the
    /// Outlook folder), X-TR-IGNORE-FILE and X-TR-COMBO-PROPS (folder and file name together).
    /// </summary>
    internal sealed class OutlookMailItem : IMailItem, IBaseItem
    {
        private readonly MailItem _mail;

        public OutlookMailItem(MailItem mail, RDOMail rdoMail = null)
        {
            _mail = mail;
            RDOItemInOutlook = rdoMail;
        }

        public MailItem ItemInOutlook
        {
            get { return _mail; }
        }

        public RDOMail RDOItemInOutlook { get; set; }

        public string EntryID
        {
            get { return _mail.EntryID; }
        }

        /// <summary>False once the mail is gone from its folder (or was never saved).</summary>
        public bool IsValid
        {
            get
            {
                try
                {
                    return !string.IsNullOrEmpty(_mail.EntryID) && _mail.Session.GetItemFromID(_mail.EntryID) == _mail;
                }
                catch (COMException)
                {
                    return false;
                }
            }
        }

        public bool UnRead
        {
            get { return _mail.UnRead; }
            set { _mail.UnRead = value; }
        }

        public string Subject
        {
            get { return _mail.Subject; }
            set { _mail.Subject = value; }
        }

        public string Body
        {
            get { return _mail.Body; }
            set { _mail.Body = value; }
        }

        public string To
        {
            get { return _mail.To; }
            set { _mail.To = value; }
        }

        public string From
        {
            get { return _mail.SenderName; }
        }

        public string TaskSubject
        {
            get { return _mail.TaskSubject; }
            set { _mail.TaskSubject = value; }
        }

        public DateTime CreationDate
        {
            get { return _mail.CreationTime; }
        }

        public DateTime ReceivedDate
        {
            get { return _mail.ReceivedTime; }
        }

        public IFolder Parent
        {
            get { return OutlookFolder.Of(_mail.Parent as MAPIFolder); }
        }

        public string ParentName
        {
            get { return Parent == null ? string.Empty : Parent.Name; }
        }

        public string ParentFolderPath
        {
            get { return Parent == null ? string.Empty : Parent.FolderPath; }
        }

        public void AddRecipient(string newRecipient)
        {
            _mail.Recipients.Add(newRecipient);
        }

        /// <summary>Without a name the value is the combined folder and file name (X-TR-COMBO-PROPS).</summary>
        public void AddUserProperty(object propertyValue, string propertyName = null)
        {
            ItemProperties.Set(_mail.UserProperties, propertyName ?? Presenter.PA_COMBOPROPS, propertyValue, ItemProperties.TypeOf(propertyValue));
        }

        /// <summary>Writes the property through Redemption (the message opened by entry id) and saves it there.</summary>
        public void AddRDOUserProperty(object propertyValue, string propertyName = null)
        {
            var rdoMail = RdoMail();
            rdoMail.UserProperties.Add(propertyName ?? Presenter.PA_COMBOPROPS, (int)ItemProperties.TypeOf(propertyValue)).Value = propertyValue;
            rdoMail.Save();
        }

        public void AddCustomUserProperties(string fileName, string location, string ignore)
        {
            AddUserProperty(fileName, Presenter.PA_FILENAME);
            AddUserProperty(location, Presenter.PA_SOURCE_LOCATION);
            AddUserProperty(ignore, Presenter.PA_IGNORE_FILE);
            AddUserProperty((location ?? string.Empty).TrimEnd('\\') + @"\" + fileName, Presenter.PA_COMBOPROPS);
        }

        public void RemoveUserProperty(string propertyName)
        {
            ItemProperties.Remove(_mail.UserProperties, propertyName);
        }

        void IBaseItem.AddUserProperty(object propertyValue, UserPropertyType propertyType, string propertyName)
        {
            ItemProperties.Set(_mail.UserProperties, propertyName, propertyValue, ItemProperties.ToOutlook(propertyType));
        }

        public void ReSetCustomProperties(string[] sProperties)
        {
            ItemProperties.ResetCustom(_mail.UserProperties, sProperties);
        }

        public List<string> GetCustomProperties()
        {
            return ItemProperties.Custom(_mail.UserProperties);
        }

        public string[] RemoveCustomProperties()
        {
            return ItemProperties.RemoveCustom(_mail.UserProperties);
        }

        public string GetAnyUserProperty(string propertyName)
        {
            return ItemProperties.Get(_mail.UserProperties, propertyName);
        }

        /// <summary>The product's properties, one "NAME:value" line each.</summary>
        public string GetUserProperty()
        {
            return string.Join("\r\n", ItemProperties.Custom(_mail.UserProperties));
        }

        public void Save()
        {
            _mail.Save();
        }

        public void Delete()
        {
            _mail.Delete();
        }

        public void Select(Explorer activeExplorer)
        {
            activeExplorer.ClearSelection();
            activeExplorer.AddToSelection(_mail);
        }

        public void Display(bool modal = false)
        {
            _mail.Display(modal);
        }

        /// <summary>Deletes the mail and shows its folder newest first again.</summary>
        public void SortAndDelete()
        {
            var folder = _mail.Parent as MAPIFolder;
            _mail.Delete();
            if (folder != null)
                folder.Items.Sort("[ReceivedTime]", true);
        }

        /// <summary>Shows the mail's folder in Outlook's default order, newest first.</summary>
        public void ResetSort()
        {
            var folder = _mail.Parent as MAPIFolder;
            if (folder != null)
                folder.Items.Sort("[ReceivedTime]", true);
        }

        public IMailItem Copy()
        {
            return new OutlookMailItem((MailItem)_mail.Copy());
        }

        /// <summary>
        /// Replaces this message's contents with the message file (when one is given) through Redemption,
        /// files it under the service path given (folder\file name) with its mail URL and version history,
        /// sets the unread state and saves it. The same message is given back.
        /// </summary>
        public IMailItem RDOImport(string sPath, string sServerPathFile, string sEmailUrl, bool bUnread, string versionHistoryUri = "")
        {
            var rdoMail = RdoMail();
            if (!string.IsNullOrEmpty(sPath))
                rdoMail.Import(sPath, (int)OlSaveAsType.olMSG);
            if (!string.IsNullOrEmpty(sServerPathFile))
            {
                int slash = sServerPathFile.LastIndexOf('\\');
                string fileName = sServerPathFile.Substring(slash + 1), location = slash < 0 ? string.Empty : sServerPathFile.Substring(0, slash);
                rdoMail.UserProperties.Add(Presenter.PA_FILENAME, (int)OlUserPropertyType.olText).Value = fileName;
                rdoMail.UserProperties.Add(Presenter.PA_SOURCE_LOCATION, (int)OlUserPropertyType.olText).Value = location;
                rdoMail.UserProperties.Add(Presenter.PA_IGNORE_FILE, (int)OlUserPropertyType.olText).Value = "True";
                rdoMail.UserProperties.Add(Presenter.PA_COMBOPROPS, (int)OlUserPropertyType.olText).Value = sServerPathFile;
            }
            if (!string.IsNullOrEmpty(sEmailUrl))
                rdoMail.UserProperties.Add("EmailURL", (int)OlUserPropertyType.olText).Value = sEmailUrl;
            if (!string.IsNullOrEmpty(versionHistoryUri))
                rdoMail.UserProperties.Add(Presenter.VERSION_HISTORY_PROPNAME, (int)OlUserPropertyType.olText).Value = versionHistoryUri;
            rdoMail.UnRead = bUnread;
            rdoMail.Save();
            return new OutlookMailItem(_mail, rdoMail);
        }

        public IMailItem Move(IFolder destinationFolder)
        {
            return new OutlookMailItem((MailItem)_mail.Move(destinationFolder.MapiFolder));
        }

        /// <summary>True for a stand-in mail of the service (its body is a "click to view"/"loading" text).</summary>
        public bool IsMetadataFile()
        {
            return Globals.ThisAddIn.Presenter.IsMetadataBody(_mail.Body);
        }

        public void Dispose()
        {
            ComHelper.ReleaseComObj(RDOItemInOutlook);
            ComHelper.ReleaseComObj(_mail);
        }

        private RDOMail RdoMail()
        {
            return RDOItemInOutlook ?? (RDOItemInOutlook = Globals.ThisAddIn.RDOSession.GetExistingRDOSession().GetMessageFromID(_mail.EntryID));
        }
    }
}
