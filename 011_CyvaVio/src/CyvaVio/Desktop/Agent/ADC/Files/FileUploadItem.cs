/*
 * Holds the state of one queued file transfer: local and web paths, the chosen action, duplicate
 * and annotation options, email move details and progress. Items are made either fresh, with a new
 * GUID as Uid, or from a stored UploadFileInfo. Both of these constructors funnel into the full
 * one, which starts every item at New progress. Computed properties derive the file name, the web
 * folder and whether the item still counts as in progress from the stored values.
 */
namespace CyvaVio.Desktop.Agent.ADC.Files
{
    using System;

    using MellaLor.Utilities.Jabber.Messages;
    using MellaLor.Utilities.ElvoLix.Files;

    internal class FileUploadItem
    {
        /// <summary>
        /// Uses a new GUID in hyphenated D format, without braces, as the Uid.
        /// </summary>
        internal FileUploadItem(
            string localPath,
            string webPath,
            string unreadMsg,
            DateTime creationDate,
            FileAction action,
            DuplicacteFileOption duplicateOption,
            KeepAnnotationsType keepAnnotations,
            UploadSnapshotAction uploadSnapshotAction,
            string uploadFailureDirectory,
            string uploadTempFilePath,
            string emailMoveSource,
            string emailDestination,
            bool noPathMappingNeeded = false,
            string destinationUrlPath = "",
            string sourceURL = "",
            string newFileName = "")
            : this(
                Guid.NewGuid().ToString("D"), localPath, webPath, unreadMsg, creationDate, action, duplicateOption, keepAnnotations, uploadSnapshotAction, uploadFailureDirectory, uploadTempFilePath, emailMoveSource, emailDestination, noPathMappingNeeded, destinationUrlPath, sourceURL, newFileName)
        {
        }

        /// <summary>
        /// Rebuilds an item from stored info and keeps its Guid as Uid. A missing CreationDate
        /// becomes DateTime.MinValue.
        /// </summary>
        internal FileUploadItem(UploadFileInfo i)
            : this(
                i.Guid,
                i.LocalPath,
                i.WebPath,
                i.UnreadMsg,
                i.CreationDate.GetValueOrDefault(),
                i.ActionType,
                i.OverwriteAction,
                i.KeepAnnotationsStatus,
                i.UploadSnapshotAction,
                i.UploadFailureDirectory,
                i.UploadTempFilePath,
                i.EmailMoveSource,
                i.EmailDestination,
                i.NoMappingNeeded,
                i.DestinationUrlPath,
                i.SourceURL,
                i.NewFileName)
        {
            // Set after the chained constructor because that constructor resets ProgressType to
            // New.
            ProgressType = i.ProgressType;
        }

        internal FileUploadItem(
            string guid,
            string localPath,
            string webPath,
            string unreadMsg,
            DateTime creationDate,
            FileAction action,
            DuplicacteFileOption duplicateOption,
            KeepAnnotationsType keepAnnotations,
            UploadSnapshotAction uploadSnapshotAction,
            string uploadFailureDirectory,
            string uploadTempFilePath,
            string emailMoveSource,
            string emailDestination,
            bool noPathMappingNeeded = false,
            string destinationUrlPath = "",
            string sourceURL = "",
            string newFileName = "") 
        {
            Uid = guid;
            LocalPath = localPath;
            WebPath = webPath;
            UnreadMsg = unreadMsg;
            CreationDate = creationDate;
            FileAction = action;
            ProgressType = ProgressInformation.ProgressType.New;
            UploadSnapshotAction = uploadSnapshotAction;
            UploadFailureDirectory = uploadFailureDirectory;
            UploadTempFilePath = uploadTempFilePath;
            // Error message and endpoint path start empty, and null email values become empty
            // strings, so these four start out non-null.
            this.ErrorMessage = "";
            this.EndpointPath = "";
            this.EmailMoveSource = emailMoveSource == null ? "" : emailMoveSource;
            this.EmailDestination = emailDestination == null ? "" : emailDestination;
            this.DuplicateFileAction = duplicateOption;
            this.KeepAnnotations = keepAnnotations;
            NoPathMappingNeeded = noPathMappingNeeded;
            DestinationUrlPath = destinationUrlPath;
            SourceURL = sourceURL;
            NewFileName = newFileName;
        }

        internal string LocalPath { get; set; }

        internal string WebPath { get; set; }

        internal string UploadTempFilePath { get; set; }

        internal string EndpointPath { get; set; }

        internal DateTime CreationDate { get; set; }

        internal ProgressInformation.ProgressType ProgressType { get; set; }

        internal string Uid { get; set; }

        internal string ErrorMessage { get; set; }

        internal FileAction FileAction { get; set; }

        internal string EmailDestination { get; set; }

        internal string EmailMoveSource { get; set; }

        internal UploadSnapshotAction UploadSnapshotAction { get; set; }

        internal string UploadFailureDirectory { get; set; }

        internal string FileName
        {
            get
            {
                // A non-empty NewFileName overrides the web path's name: NewFileName C:\x\a
                // (1).pdf with WebPath \docs\a.pdf gives a (1).pdf.
                if (!string.IsNullOrEmpty(NewFileName))
                {
                    return System.IO.Path.GetFileName(NewFileName);
                }

                return System.IO.Path.GetFileName(WebPath);
            }
        }

        internal string WebDestination
        {
            get
            {
                // Cuts WebPath before its last backslash, so \docs\reports\a.pdf gives
                // \docs\reports. A WebPath with no backslash makes LastIndexOf return -1, and
                // Substring then throws ArgumentOutOfRangeException.
                return this.WebPath.Substring(0, this.WebPath.LastIndexOf('\\'));
            }
        }

        internal bool NoPathMappingNeeded { get; set; }

        internal string DestinationUrlPath { get; set; }

        internal string UnreadMsg { get; set; }

        internal string SourceURL { get; set; }

        internal KeepAnnotationsType KeepAnnotations { get; set; }

        internal bool InProgress
        {
            get
            {
                // New, Working, Retrying, Queued and InProgress count as active. Error, Success,
                // Ignored and Cancelled count as finished. Any ProgressType value not listed here
                // makes the getter throw.
                switch (ProgressType)
                {
                    case ProgressInformation.ProgressType.New:
                    case ProgressInformation.ProgressType.Working:
                    case ProgressInformation.ProgressType.Retrying:
                    case ProgressInformation.ProgressType.Queued:
                    case ProgressInformation.ProgressType.InProgress:
                        return true;

                    case ProgressInformation.ProgressType.Error:
                    case ProgressInformation.ProgressType.Success:
                    case ProgressInformation.ProgressType.Ignored:
                    case ProgressInformation.ProgressType.Cancelled:
                        return false;

                    default:
                        throw new Exception(string.Format("unknown progress type: {0}", ProgressType));
                }
            }
        }

        public string FailedFilePath { get; set; }

        /// <summary>
        /// The attribute is metadata only; the constructor sets the actual value.
        /// </summary>
        [System.ComponentModel.DefaultValue(DuplicacteFileOption.Cancel)]
        internal DuplicacteFileOption DuplicateFileAction { get; set; }

        /// <summary>
        /// Also metadata only. NewFileName gets its value from the constructor, where callers that
        /// omit it pass an empty string.
        /// </summary>
        [System.ComponentModel.DefaultValue("")]
        public string NewFileName
        {
            get;
            set;
        }
    }
}
