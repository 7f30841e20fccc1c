/*
 * Wraps an Outlook ContactItem. Its name, address, phone, web and note fields are settable
 * strings. It has the same user-property operations as IBaseItem, plus parent folder details and
 * folder operations such as Copy, Move and Delete. Copy and Move return IContactItem wrappers, and
 * every wrapper is IDisposable, so each one obtained is disposed by its holder.
 */
using MellaLor.Outlook2007.BusinessLogic.Enumerations;
using Microsoft.Office.Interop.Outlook;
using System;
using System.Collections.Generic;

namespace MellaLor.Outlook2007.BusinessLogic.Interfaces
{
    public interface IContactItem : IDisposable
    {
        ContactItem ItemInOutlook { get; }

        string FullName { get; set; }

        string JobTitle { get; set; }

        string CompanyName { get; set; }

        string Department { get; set; }

        string Email { get; set; }

        string BusinessAddress { get; set; }

        string HomeAddress { get; set; }

        string MailingAddress { get; set; }

        string HomeTelephoneNumber { get; set; }

        string MobileTelephoneNumber { get; set; }

        string BusinessTelephoneNumber { get; set; }

        string PrimaryTelephoneNumber { get; set; }

        string BusinessFax { get; set; }

        string PreferredName { get; set; }

        string ReferredBy { get; set; }

        string Website { get; set; }

        string Notes { get; set; }

        string ComboProp { get; }

        string EntryID { get; }

        IFolder Parent { get; }

        String ParentName { get; }

        String ParentFolderPath { get; }

        bool IsValid { get; }

        string GetUserProperty();

        string GetAnyUserProperty(string name);

        void RemoveUserProperty(string name);

        void Delete();

        /// <summary>
        /// Saving is the default; pass false to close without saving.
        /// </summary>
        void Close(bool save = true);

        void ReSetCustomProperties(string[] sProperties);

        void AddUserProperty(object propertyValue, UserPropertyType propertyType, string propertyName);

        /// <summary>
        /// The duplicate-check override is optional and off unless passed.
        /// </summary>
        bool SendContactToServer(bool bNewContact, bool OverrideDuplicateCheck = false);

        List<string> GetCustomProperties();

        IContactItem Copy();

        IContactItem Move(IFolder destinationFolder);

        void ResetProfession();

        void Save();

        bool IsClient { get; }

        bool IsGroup { get; }

        void FixGroupName();

        void Merge(IContactItem otherContact);
    }
}
