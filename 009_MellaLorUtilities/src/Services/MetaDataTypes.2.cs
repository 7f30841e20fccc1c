using System;
using MellaLor.Utilities.ElvoLix;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.Jabber.Messages.ProgressInformation;
using MellaLor.Utilities.ElvoLix.ResourceMapping;

namespace MellaLor.Utilities.Services
{
    // Do not use numbers above 0x80000000
    [Serializable]
    [Flags]
    public enum MetaDataTypes
    {
        Folder = 0x01,
        File = 0x02,
        AllowDrop = 0x04,
        /// <summary>
        /// Composite values carry the Folder bit, and some carry AllowDrop as well. For example,
        /// Matter is 0x10 | 0x01 | 0x04 = 0x15, so a Folder bit test matches it.
        /// </summary>
        Client = 0x8 | Folder,
        Matter = 0x10 | Folder | AllowDrop,
        Subfolder = 0x20 | Folder | AllowDrop,
        ContactFolder = 0x40 | Folder | AllowDrop,
        MatterDocuments = 0x80 | Folder,
        /// <summary>
        /// An alias with the same value as MatterDocuments, 0x81, so the two cannot be told apart.
        /// </summary>
        AllMatterDocuments = MatterDocuments,
        Library = 0x100 | Folder | AllowDrop,
        Closed = 0x200 | Folder,
        MatterStatus = 0x400 | Folder,
        MyDocuments = 0x800 | Folder | AllowDrop,
        StdFile = 0x1000 | File,
        Email = File | 0x02000,
        MatterAlphabetGroup = 0x4001,
        RecentMatters = 0xA711,
        Matter_Client_Title = 0x8001,

        CalendarFolder = 0x10001,

    }
}
