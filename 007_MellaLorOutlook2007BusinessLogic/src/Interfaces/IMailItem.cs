/*
 * Wraps a mail item through two handles at once: the Interop MailItem and a settable Redemption
 * RDOMail. It adds header fields, parent folder details and user-property operations. RDOImport,
 * Copy and Move return IMailItem wrappers, each of them IDisposable.
 */
using MellaLor.Outlook2007.BusinessLogic.Enumerations;
using Microsoft.Office.Interop.Outlook;
using System;

namespace MellaLor.Outlook2007.BusinessLogic.Interfaces
{
    public interface IMailItem : IDisposable
    {
        MailItem ItemInOutlook { get; }

        Redemption.RDOMail RDOItemInOutlook { get; set; }

        string EntryID { get; }

        bool IsValid { get; }

        bool UnRead { get; set; }

        string Subject { get; set; }

        string Body { get; set; }

        string To { get; set; }

        string From { get; }

        string TaskSubject { get; set; }

        DateTime CreationDate { get; }

        DateTime ReceivedDate { get; }

        IFolder Parent { get; }

        String ParentName { get; }

        String ParentFolderPath { get; }

        void AddRecipient(string newRecipient);

        /// <summary>
        /// propertyName is optional and defaults to null; AddRDOUserProperty takes the same
        /// arguments.
        /// </summary>
        void AddUserProperty(object propertyValue, string propertyName = null);

        void AddRDOUserProperty(object propertyValue, string propertyName = null);

        void AddCustomUserProperties(string fileName, string location, string ignore);

        void RemoveUserProperty(string propertyName);

        string[] RemoveCustomProperties();

        string GetAnyUserProperty(string propertyName);

        string GetUserProperty();

        void Save();

        void Delete();

        void Select(Explorer activeExplorer);

        /// <summary>
        /// Non-modal display is the default.
        /// </summary>
        void Display(bool modal = false);

        void SortAndDelete();

        void ResetSort();

        IMailItem Copy();

        /// <summary>
        /// versionHistoryUri is optional.
        /// </summary>
        IMailItem RDOImport(string sPath, string sServerPathFile, string sEmailUrl, bool bUnread, string versionHistoryUri = "");

        IMailItem Move(IFolder destinationFolder);

        bool IsMetadataFile();
    }
}
