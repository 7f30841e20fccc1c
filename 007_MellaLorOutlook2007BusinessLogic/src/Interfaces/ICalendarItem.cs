/*
 * Wraps an Outlook AppointmentItem and exposes the underlying item, its editable fields, its
 * parent folder details and a read-only MatterID. AddCustomUserProperties attaches client, UID,
 * matter, matter ID and categories in one call, and Save persists changes.
 */
using System;
using Microsoft.Office.Interop.Outlook;

namespace MellaLor.Outlook2007.BusinessLogic.Interfaces
{
    public interface ICalendarItem : IDisposable
    {
        AppointmentItem ItemInOutlook { get; }

        IFolder Parent { get; }

        String ParentName { get; }

        String ParentFolderPath { get; }

        bool IsValid { get; }

        string Body { get; set; }

        DateTime End { get; set; }

        string Location { get; set; }

        object Recipients { get; }

        String MatterID { get; }

        DateTime Start { get; set; }

        string Subject { get; set; }

        string GetUserProperty();

        string GetAnyUserProperty(string name);

        void AddCustomUserProperties(string client, string uID, string matter, string matterID, string categories);

        void Save();
    }
}
