/*
 * Classifies items in the resource tree with one flags value. The low bits Folder, File, AllowDrop
 * and Sync are shared traits, and each named type ORs its own marker bit with the traits that
 * apply. A single value thus states both its kind and, for example, whether it accepts drops.
 */
using System;
using MellaLor.Utilities.ElvoLix;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.Notifications;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using MellaLor.Utilities.Jabber.Messages;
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
        /// Client is 0x08 | 0x01 = 0x09; test a trait with (value &amp; AllowDrop) != 0 rather than
        /// by equality.
        /// </summary>
        Client = 0x8 | Folder,
        Matter = 0x10 | Folder | AllowDrop,
        Subfolder = 0x20 | Folder | AllowDrop,
        ContactFolder = 0x40 | Folder | AllowDrop,
        MatterDocuments = 0x80 | Folder,
        /// <summary>
        /// Aliases share a value, so ToString returns one name for both while parsing by name
        /// accepts either.
        /// </summary>
        AllMatterDocuments = MatterDocuments,
        Library = 0x100 | Folder | AllowDrop,
        Closed = 0x200 | Folder,
        MatterStatus = 0x400 | Folder,
        MyDocuments = 0x800 | Folder | AllowDrop,
        StdFile = 0x1000 | File,
        /// <summary>
        /// Email is 0x01 is not set here: File | 0x2000 = 0x2002, so it counts as a file, not a
        /// folder.
        /// </summary>
        Email = File | 0x02000,
        MatterAlphabetGroup = 0x4001,
        RecentMatters = 0xA711,
        Matter_Client_Title = 0x8001,

        CalendarFolder = 0x10001,

        /// <summary>
        /// Enum.TryParse leaves its result at zero, which is None, when the text holds no known
        /// name.
        /// </summary>
        None = 0,
        /// <summary>
        /// A flag bit: files in a folder whose type carries it are synchronised with the service.
        /// </summary>
        Sync = 0x20000,
        /// <summary>
        /// Recent is 0x40000 | 0x01 | 0x04 | 0x20000 = 0x60005, so it carries the Sync trait.
        /// </summary>
        Recent = 0x40000 | Folder | AllowDrop | Sync,
        Document = StdFile,

        /// <summary>
        /// Further folder kinds are numbered in bits 22 and up (kind &lt;&lt; 22), so they never
        /// collide with the flag bits below them.
        /// </summary>
        Backup = (1 << 22) | Folder,
        /// <summary>
        /// Kinds are counts, not single bits: CaseBackupFolder is 5 &lt;&lt; 22, which includes bit
        /// 22, so HasFlag(Backup) is true for it; compare kinds by masking off the low flags and
        /// testing equality.
        /// </summary>
        VersionHistory = (2 << 22) | Folder,
        MetaData = (3 << 22) | Folder,
        CaseFolder = (4 << 22) | Folder | AllowDrop,
        CaseBackupFolder = (5 << 22) | Folder,
        IndividualTaxFolder = (6 << 22) | Folder | AllowDrop,
        IndividualTaxBackupFolder = (7 << 22) | Folder,
        BusinessTaxFolder = (8 << 22) | Folder | AllowDrop,
        BusinessTaxBackupFolder = (9 << 22) | Folder,
        ExchangeFolder = (10 << 22) | Folder | AllowDrop,
        CaseAndTaxFolder = (11 << 22) | Folder | AllowDrop,
        ApplicationFolder = (12 << 22) | Folder,
        DAVOrionCaseFolder = (13 << 22) | Folder | AllowDrop,
        DAVOrionDefaultFolder = (14 << 22) | Folder | AllowDrop,
        DAVSafeBoxDefaultFolder = (15 << 22) | Folder | AllowDrop,
        DAVOrionWorkSpaceFolder = (16 << 22) | Folder | AllowDrop,
        DAVExpertExpertFolder = (17 << 22) | Folder | AllowDrop,
        DAVOrionSafeBoxCategory = (18 << 22) | Folder,
        DAVOrionGenericCaseFolder = (19 << 22) | Folder | AllowDrop,
        DAVLitigationCaseFolder = (20 << 22) | Folder | AllowDrop,
        DAVLitigationDefaultFolder = (21 << 22) | Folder | AllowDrop,
        DAVOrionCaseDisabled = (22 << 22) | Folder,
        /// <summary>
        /// Kind 511 is the largest that stays below the 0x80000000 limit, since 512 &lt;&lt; 22
        /// equals it.
        /// </summary>
        DAVOrionCaseRoot = (23 << 22) | Folder,

    }
}
