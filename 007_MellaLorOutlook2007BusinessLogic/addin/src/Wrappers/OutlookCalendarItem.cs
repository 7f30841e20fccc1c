using System;
using System.Collections.Generic;
using MellaLor.Outlook2007.BusinessLogic.Enumerations;
using MellaLor.Outlook2007.BusinessLogic.Interfaces;
using MellaLor.Utilities.ComUtils;
using Microsoft.Office.Interop.Outlook;

namespace MellaLor.Outlook2007.Wrappers
{
    /// <summary>An Outlook appointment with the product's client, matter and category properties.</summary>
    internal sealed class OutlookCalendarItem : ICalendarItem, IBaseItem
    {
        private const string ClientProperty = "X-TRCLIENT";
        private const string MatterProperty = "X-TRMATTER";
        private const string MatterIdProperty = "X-TRMATTERID";
        private const string CategoriesProperty = "X-TRCATEGORIES";

        private readonly AppointmentItem _appointment;

        public OutlookCalendarItem(AppointmentItem appointment)
        {
            _appointment = appointment;
        }

        public AppointmentItem ItemInOutlook
        {
            get { return _appointment; }
        }

        public IFolder Parent
        {
            get { return OutlookFolder.Of(_appointment.Parent as MAPIFolder); }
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
                    return !string.IsNullOrEmpty(_appointment.EntryID) && _appointment.Session.GetItemFromID(_appointment.EntryID) == _appointment;
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    return false;
                }
            }
        }

        public string Body
        {
            get { return _appointment.Body; }
            set { _appointment.Body = value; }
        }

        public DateTime End
        {
            get { return _appointment.End; }
            set { _appointment.End = value; }
        }

        public string Location
        {
            get { return _appointment.Location; }
            set { _appointment.Location = value; }
        }

        public object Recipients
        {
            get { return _appointment.Recipients; }
        }

        public string MatterID
        {
            get { return GetAnyUserProperty(MatterIdProperty); }
        }

        public DateTime Start
        {
            get { return _appointment.Start; }
            set { _appointment.Start = value; }
        }

        public string Subject
        {
            get { return _appointment.Subject; }
            set { _appointment.Subject = value; }
        }

        public string GetUserProperty()
        {
            return string.Join("\r\n", ItemProperties.Custom(_appointment.UserProperties));
        }

        public string GetAnyUserProperty(string name)
        {
            return ItemProperties.Get(_appointment.UserProperties, name);
        }

        public void AddCustomUserProperties(string client, string uID, string matter, string matterID, string categories)
        {
            ItemProperties.Set(_appointment.UserProperties, ClientProperty, client, OlUserPropertyType.olText);
            ItemProperties.Set(_appointment.UserProperties, BusinessLogic.Presenter.PA_UID, uID, OlUserPropertyType.olText);
            ItemProperties.Set(_appointment.UserProperties, MatterProperty, matter, OlUserPropertyType.olText);
            ItemProperties.Set(_appointment.UserProperties, MatterIdProperty, matterID, OlUserPropertyType.olText);
            ItemProperties.Set(_appointment.UserProperties, CategoriesProperty, categories, OlUserPropertyType.olText);
        }

        public void RemoveUserProperty(string name)
        {
            ItemProperties.Remove(_appointment.UserProperties, name);
        }

        public void ReSetCustomProperties(string[] sProperties)
        {
            ItemProperties.ResetCustom(_appointment.UserProperties, sProperties);
        }

        public void AddUserProperty(object propertyValue, UserPropertyType propertyType, string propertyName)
        {
            ItemProperties.Set(_appointment.UserProperties, propertyName, propertyValue, ItemProperties.ToOutlook(propertyType));
        }

        public List<string> GetCustomProperties()
        {
            return ItemProperties.Custom(_appointment.UserProperties);
        }

        public void Save()
        {
            _appointment.Save();
        }

        public void Dispose()
        {
            ComHelper.ReleaseComObj(_appointment);
        }
    }
}
