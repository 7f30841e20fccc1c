/*
 * Fixed identifiers for shell namespace extensions: two root folder GUIDs, the user profile folder
 * used as a path base, and junction strings naming special shell folders.
 */
using System;

namespace MellaLor.Utilities.NamespaceExtensions
{
    /// <summary>
    /// A class of the same name exists in MellaLor.Utilities; code inside this namespace resolves
    /// the simple name Constants to this one first.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Stored as bare GUID text, without the braces or the "::" prefix used in JunctionPoints.
        /// </summary>
        public const string WorkbenchRootFolderGuid = "EB9113A1-603E-419B-9018-D89D5A3C0D02";
        public const string OrionRootFolderGuid = "669B98C1-856B-4825-877E-8AAA005B4D9A";

        /// <summary>
        /// Evaluated once when the class is first used, so later changes to the profile folder path
        /// during the process are not seen.
        /// </summary>
        public static readonly string RootPathBase = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);

        // From Windows Explorer URL Namespace Guide
        // http://msdn.microsoft.com/en-us/library/cc144096(VS.85).aspx
        // http://support.microsoft.com/kb/q224638/
        public static class JunctionPoints
        {
            /// <summary>
            /// Each value is "::" followed by a class ID in braces, the form the Windows shell
            /// accepts for a special folder inside a parsing name or path.
            /// </summary>
            public const string AdministrativeTools = "::{D20EA4E1-3957-11d2-A40B-0C5020524153}";
            public const string Briefcase = "::{85BBD920-42A0-1069-A2E4-08002B30309D}";
            public const string ControlPanel = "::{21EC2020-3AEA-1069-A2DD-08002b30309d}";
            public const string Fonts = "::{D20EA4E1-3957-11d2-A40B-0C5020524152}";
            public const string History = @"::{FF393560-C2A7-11CF-BFF4-444553540000}";
            public const string Inbox = "::{00020D75-0000-0000-C000-000000000046}";
            public const string MicrosoftNetwork = "::{00028B00-0000-0000-C000-000000000046}";
            public const string MyComputer = "::{20D04FE0-3AEA-1069-A2D8-08002B30309D}";
            public const string MyDocuments = "::{450D8FBA-AD25-11D0-98A8-0800361B1103}";
            public const string MyNetworkPlaces = "::{208D2C60-3AEA-1069-A2D7-08002B30309D}";
            public const string NetworkComputers = "::{1f4de370-d627-11d1-ba4f-00a0c91eedba}";
            public const string NetworkConnections = "::{7007ACC7-3202-11D1-AAD2-00805FC1270E}";
            public const string PrintersAndFaxes = "::{2227A280-3AEA-1069-A2DE-08002B30309D}";
            public const string ProgramsFolder = "::{7be9d83c-a729-4d97-b5a7-1b7313c39e0a}";
            public const string RecycleBin = "::{645FF040-5081-101B-9F08-00AA002F954E}";
            public const string ScannersAndCameras = " ::{E211B736-43FD-11D1-9EFB-0000F8757FCD}";
            public const string ScheduledTasks = @"::{D6277990-4C6A-11CF-8D87-00AA0060F5BF}";
            public const string StartMenuFolder = "::{48e7caab-b918-4e58-a94d-505519c795dc}";
            public const string TemporaryInternetFiles = "::{7BD29E00-76C1-11CF-9DD0-00A0C9034933}";
            public const string WebFolders = "::{BDEADF00-C265-11d0-BCED-00A0C90AB50F}";
        }
    }
}
