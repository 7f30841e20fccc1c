using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using MellaLor.Outlook2007.BusinessLogic;
using MellaLor.Outlook2007.BusinessLogic.Enumerations;
using MellaLor.Outlook2007.BusinessLogic.Interfaces;
using MellaLor.Utilities;
using MellaLor.Utilities.ComUtils;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.Services;
using Microsoft.Office.Interop.Outlook;

namespace MellaLor.Outlook2007.Wrappers
{
    /// <summary>
    /// An Outlook contact with the product's properties (X-TRUID, X-TRISPUBLIC, X-TRCLIENTID, ...). A
    /// contact of a product's contacts folder is sent to the service as a vCard carrying those
    /// properties; the service's id of it comes back into X-TRUID.
    /// </summary>
    internal sealed class OutlookContactItem : IContactItem, IBaseItem
    {
        private const string ClientIdProperty = "X-TRCLIENTID";
        private static readonly Regex ServiceId = new Regex("\"Id\"\\s*:\\s*\"(?<id>[^\"]+)\"");

        private readonly ContactItem _contact;

        public OutlookContactItem(ContactItem contact)
        {
            _contact = contact;
        }

        public ContactItem ItemInOutlook
        {
            get { return _contact; }
        }

        public string FullName { get { return _contact.FullName; } set { _contact.FullName = value; } }
        public string JobTitle { get { return _contact.JobTitle; } set { _contact.JobTitle = value; } }
        public string CompanyName { get { return _contact.CompanyName; } set { _contact.CompanyName = value; } }
        public string Department { get { return _contact.Department; } set { _contact.Department = value; } }
        public string Email { get { return _contact.Email1Address; } set { _contact.Email1Address = value; } }
        public string BusinessAddress { get { return _contact.BusinessAddress; } set { _contact.BusinessAddress = value; } }
        public string HomeAddress { get { return _contact.HomeAddress; } set { _contact.HomeAddress = value; } }
        public string MailingAddress { get { return _contact.MailingAddress; } set { _contact.MailingAddress = value; } }
        public string HomeTelephoneNumber { get { return _contact.HomeTelephoneNumber; } set { _contact.HomeTelephoneNumber = value; } }
        public string MobileTelephoneNumber { get { return _contact.MobileTelephoneNumber; } set { _contact.MobileTelephoneNumber = value; } }
        public string BusinessTelephoneNumber { get { return _contact.BusinessTelephoneNumber; } set { _contact.BusinessTelephoneNumber = value; } }
        public string PrimaryTelephoneNumber { get { return _contact.PrimaryTelephoneNumber; } set { _contact.PrimaryTelephoneNumber = value; } }
        public string BusinessFax { get { return _contact.BusinessFaxNumber; } set { _contact.BusinessFaxNumber = value; } }
        public string PreferredName { get { return _contact.NickName; } set { _contact.NickName = value; } }
        public string ReferredBy { get { return _contact.ReferredBy; } set { _contact.ReferredBy = value; } }
        public string Website { get { return _contact.WebPage; } set { _contact.WebPage = value; } }
        public string Notes { get { return _contact.Body; } set { _contact.Body = value; } }

        public string ComboProp
        {
            get { return GetAnyUserProperty(Presenter.PA_COMBOPROPS); }
        }

        public string EntryID
        {
            get { return _contact.EntryID; }
        }

        public IFolder Parent
        {
            get { return OutlookFolder.Of(_contact.Parent as MAPIFolder); }
        }

        public string ParentName
        {
            get { return Parent == null ? string.Empty : Parent.Name; }
        }

        public string ParentFolderPath
        {
            get { return Parent == null ? string.Empty : Parent.FolderPath; }
        }

        public bool IsValid
        {
            get
            {
                try
                {
                    return !string.IsNullOrEmpty(_contact.EntryID) && _contact.Session.GetItemFromID(_contact.EntryID) == _contact;
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    return false;
                }
            }
        }

        public string GetUserProperty()
        {
            return string.Join("\r\n", ItemProperties.Custom(_contact.UserProperties));
        }

        public string GetAnyUserProperty(string name)
        {
            return ItemProperties.Get(_contact.UserProperties, name);
        }

        public void RemoveUserProperty(string name)
        {
            ItemProperties.Remove(_contact.UserProperties, name);
        }

        public void Delete()
        {
            _contact.Delete();
        }

        public void Close(bool save = true)
        {
            _contact.Close(save ? OlInspectorClose.olSave : OlInspectorClose.olDiscard);
        }

        public void ReSetCustomProperties(string[] sProperties)
        {
            ItemProperties.ResetCustom(_contact.UserProperties, sProperties);
        }

        public void AddUserProperty(object propertyValue, UserPropertyType propertyType, string propertyName)
        {
            ItemProperties.Set(_contact.UserProperties, propertyName, propertyValue, ItemProperties.ToOutlook(propertyType));
        }

        /// <summary>
        /// Sends the contact to the service as a vCard with its product properties, under the product
        /// path of its folder ("Product\Contacts - Public\Full Name.vcf"); X-TRISPUBLIC tells which of
        /// the two contacts folders it is in. A new contact gets the service's id as X-TRUID. False
        /// when the contact is not in a product's contacts folder or the service refused it.
        /// </summary>
        public bool SendContactToServer(bool bNewContact, bool OverrideDuplicateCheck = false)
        {
            var addIn = Globals.ThisAddIn;
            using (var folder = Parent)
            {
                if (folder == null || !folder.IsTrFolder || !folder.IsContacts)
                    return false;

                AddUserProperty(folder.Name == Presenter.SlwContactsFolderName ? "True" : "False", UserPropertyType.Text, Presenter.PA_PUBLIC);
                var properties = GetCustomProperties().Where(p => !bNewContact || !p.StartsWith(Presenter.PA_UID + ":")).ToArray();

                var file = Path.Combine(FolderLocations.TempUploadFolder(), Guid.NewGuid().ToString("N"), ContentManagerService.CleanFileName(FullName) + ".vcf");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                _contact.SaveAs(file, OlSaveAsType.olVCard);
                addIn.Presenter.AppendPropertiesToFile(file, properties);

                var request = new ContactSendRequest
                {
                    Source = file,
                    Destination = addIn.Presenter.GetAdcPathForContactPath(addIn.Presenter.BuildPath(folder), FullName),
                    OverrideOptionalDuplicateCheck = OverrideDuplicateCheck
                };
                try
                {
                    var sent = addIn.ContentManagerService.SendContactToServer(new List<ContactSendRequest> { request }).FirstOrDefault();
                    var id = sent == null || sent.ResponseData == null ? null : ServiceId.Match(sent.ResponseData);
                    if (id != null && id.Success)
                        AddUserProperty(id.Groups["id"].Value, UserPropertyType.Text, Presenter.PA_UID);
                    Save();
                    return true;
                }
                catch (System.Exception ex)
                {
                    Context.Current.Logger.Error("The contact " + FullName + " could not be sent.", ex);
                    return false;
                }
            }
        }

        public List<string> GetCustomProperties()
        {
            return ItemProperties.Custom(_contact.UserProperties);
        }

        public IContactItem Copy()
        {
            return new OutlookContactItem((ContactItem)_contact.Copy());
        }

        public IContactItem Move(IFolder destinationFolder)
        {
            return new OutlookContactItem((ContactItem)_contact.Move(destinationFolder.MapiFolder));
        }

        public void ResetProfession()
        {
            _contact.Profession = string.Empty;
        }

        public void Save()
        {
            _contact.Save();
        }

        /// <summary>A contact of the service that stands for a client.</summary>
        public bool IsClient
        {
            get { return !string.IsNullOrEmpty(GetAnyUserProperty(ClientIdProperty)); }
        }

        public bool IsGroup
        {
            get { return Presenter.IsClientGroup(GetCustomProperties().ToArray()); }
        }

        /// <summary>A client group shows its description (else its company) as its name.</summary>
        public void FixGroupName()
        {
            if (!IsGroup)
                return;
            var description = GetAnyUserProperty(Presenter.PA_GROUPDESCRIPTION);
            FullName = string.IsNullOrEmpty(description) ? CompanyName : description;
        }

        /// <summary>Takes the other contact's fields and product properties where this one has none.</summary>
        public void Merge(IContactItem otherContact)
        {
            foreach (var property in typeof(IContactItem).GetProperties().Where(p => p.PropertyType == typeof(string) && p.CanWrite))
            {
                if (string.IsNullOrEmpty((string)property.GetValue(this)))
                    property.SetValue(this, property.GetValue(otherContact));
            }
            var names = GetCustomProperties().Select(p => p.Split(':')[0]).ToList();
            foreach (var line in otherContact.GetCustomProperties().Where(p => !names.Contains(p.Split(':')[0])))
                ItemProperties.Set(_contact.UserProperties, line.Substring(0, line.IndexOf(':')), line.Substring(line.IndexOf(':') + 1), OlUserPropertyType.olText);
        }

        public void Dispose()
        {
            ComHelper.ReleaseComObj(_contact);
        }
    }
}
