using System;

namespace MellaLor.Utilities.ElvoLix.Files
{
    /// <summary>
    /// Asks the agent whether SourceFilePath may be uploaded (copied, moved) to the resource path
    /// DestinationFilePath. With NoPathMappingNeeded the URL fields are used instead of the paths.
    /// </summary>
    [Serializable]
    public class UploadValidationRequest
    {
        public UploadValidationRequest()
        {
        }

        public UploadValidationRequest(string sourceFilePath, string destinationFilePath,
            DuplicacteFileOption duplicateAction, KeepAnnotationsType keepAnnotations, bool includePreValidation,
            FileAction fileAction, bool isEmailDocument, bool noPathMappingNeeded, string destinationUrlPath,
            string sourceUrl, string newName)
        {
            SourceFilePath = sourceFilePath;
            DestinationFilePath = destinationFilePath;
            DuplicateAction = duplicateAction;
            KeepAnnotations = keepAnnotations;
            IncludePreValidation = includePreValidation;
            FileAction = fileAction;
            IsEmailDocument = isEmailDocument;
            NoPathMappingNeeded = noPathMappingNeeded;
            DestinationUrlPath = destinationUrlPath;
            SourceUrl = sourceUrl;
            NewName = newName;
        }

        public string SourceFilePath { get; set; }

        public string DestinationFilePath { get; set; }

        public DuplicacteFileOption DuplicateAction { get; set; }

        public KeepAnnotationsType KeepAnnotations { get; set; }

        /// <summary>
        /// Also run the checks made before an item is queued (same source and destination, an
        /// upload to the same destination in progress, path length).
        /// </summary>
        public bool IncludePreValidation { get; set; }

        public FileAction FileAction { get; set; }

        /// <summary>
        /// E-mails are exempt from the destination path length limit.
        /// </summary>
        public bool IsEmailDocument { get; set; }

        public bool NoPathMappingNeeded { get; set; }

        public string DestinationUrlPath { get; set; }

        public string SourceUrl { get; set; }

        public string NewName { get; set; }

        /// <summary>
        /// The destination as shown to the user: without the leading library id, e.g.
        /// "LIB1\Clients\a.doc" with libId "LIB1" gives "Clients\a.doc". Other paths are returned
        /// as they are.
        /// </summary>
        public string GetShortcutDestinationFilePath(string libId)
        {
            if (string.IsNullOrEmpty(libId) || string.IsNullOrEmpty(DestinationFilePath))
            {
                return DestinationFilePath;
            }

            string path = DestinationFilePath.TrimStart('\\');
            return path.StartsWith(libId, StringComparison.OrdinalIgnoreCase)
                       ? path.Substring(libId.Length).TrimStart('\\')
                       : DestinationFilePath;
        }

        public UploadValidationRequest Clone()
        {
            return (UploadValidationRequest)MemberwiseClone();
        }
    }
}
