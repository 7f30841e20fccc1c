using System;
using MellaLor.Utilities.Helpers;

namespace MellaLor.Utilities.ElvoLix.Files
{
    /// <summary>
    /// One file or folder to upload, copy or move to the service: Source is the local path,
    /// Destination the resource path it goes to. The URL fields are used instead of the paths when
    /// NoPathMappinNeeded is set.
    /// </summary>
    [Serializable]
    public class FileMoveRequest
    {
        public FileAction Action { get; set; }

        public IOTypes Type { get; set; }

        public DateTime CreationDate { get; set; }

        public string Source { get; set; }

        public string Destination { get; set; }

        public string UnreadMsg { get; set; }

        public DuplicacteFileOption DuplicateAction { get; set; }

        public KeepAnnotationsType KeepAnnotations { get; set; }

        public UploadSnapshotAction UploadSnapshotAction { get; set; }

        public string UploadFailureDirectory { get; set; }

        public string EmailMoveSource { get; set; }

        public string EmailDestination { get; set; }

        public bool NoPathMappinNeeded { get; set; }

        public string DestinationUrlPath { get; set; }

        public string SourceUrl { get; set; }

        public string NewFileName { get; set; }

        /// <summary>
        /// Set when the folder was already created while the upload was validated.
        /// </summary>
        public bool FolderCreatedDuringValidation { get; set; }

        /// <summary>
        /// Asks for the destination folder to be refreshed once this item is done.
        /// </summary>
        public bool Refresh { get; set; }
    }
}
