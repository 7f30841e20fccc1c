using System;
using MellaLor.Utilities.ElvoLix.Resources;

namespace MellaLor.Utilities.ElvoLix.Files
{
    /// <summary>
    /// Why an upload, copy, move or folder creation was refused, with the text shown to the user
    /// and the HTTP status of the service's answer (0 when the refusal was decided locally).
    /// </summary>
    [Serializable]
    public class FileValidationFailure
    {
        private const string MessageKeyPrefix = "DAV.Utilities.FileValidation.GetValidationFailure.";

        public enum ValidationFailureReason
        {
            Error = 0,
            StubCorrupt,
            StubVersion,
            StubFiled,
            NexisAbstract,
            InvalidPrimaryKey,
            FolderReadOnly,
            ReadOnly = FolderReadOnly,
            FileTooLarge,
            UserOrCaseRestriction,
            InsufficientStorage,
            InvalidPath,
            MaxPathLength,
            ZeroLength,
            WorkspaceNotFound,
            DestinationSameAsSource,
            ConflictInPersistentQueue,
            PreConditionFail,
            StoredSearchQueryParameters,
            ConflictingResult,
            MethodNotAllowed,
            TargetLocked,
        }

        /// <summary>
        /// The kind of item refused; a 403 means a locked target for folders and a read-only
        /// folder for files.
        /// </summary>
        public enum ItemType
        {
            File = 0,
            Document = File,
            Directory = 1,
            Folder = Directory,
        }

        public FileValidationFailure()
        {
        }

        public FileValidationFailure(string message, ValidationFailureReason validationFailureCode, int httpStatusCode)
        {
            Message = message;
            ValidationFailureCode = validationFailureCode;
            HttpStatusCode = httpStatusCode;
        }

        public string Message { get; set; }

        public ValidationFailureReason ValidationFailureCode { get; set; }

        public int HttpStatusCode { get; set; }

        /// <summary>
        /// The failure for a refused request, from the HTTP status the service answered with.
        /// </summary>
        public static FileValidationFailure GetValidationFailure(int httpStatusCode, ItemType itemType)
        {
            return GetValidationFailure(ReasonOf(httpStatusCode, itemType), httpStatusCode, itemType);
        }

        public static FileValidationFailure GetValidationFailure(System.Net.HttpStatusCode httpStatusCode, ItemType itemType)
        {
            return GetValidationFailure((int)httpStatusCode, itemType);
        }

        /// <summary>
        /// The failure for a known reason, with the user text of that reason.
        /// </summary>
        public static FileValidationFailure GetValidationFailure(ValidationFailureReason reason, int httpStatusCode, ItemType itemType)
        {
            string message = ResourceMessagesManager.Instance().GetResourceTranslation(MessageKeyPrefix + MessageKeyOf(reason, itemType));
            return new FileValidationFailure(message, reason, httpStatusCode);
        }

        private static ValidationFailureReason ReasonOf(int httpStatusCode, ItemType itemType)
        {
            switch (httpStatusCode)
            {
                case 400:
                    return ValidationFailureReason.InvalidPath;
                case 401:
                    return ValidationFailureReason.UserOrCaseRestriction;
                case 403:
                    return itemType == ItemType.Directory ? ValidationFailureReason.TargetLocked : ValidationFailureReason.FolderReadOnly;
                case 404:
                    return ValidationFailureReason.WorkspaceNotFound;
                case 405:
                    return ValidationFailureReason.MethodNotAllowed;
                case 409:
                    return ValidationFailureReason.ConflictingResult;
                case 411:
                    return ValidationFailureReason.ZeroLength;
                case 412:
                    return ValidationFailureReason.PreConditionFail;
                case 413:
                    return ValidationFailureReason.FileTooLarge;
                case 414:
                    return ValidationFailureReason.MaxPathLength;
                case 423:
                    return ValidationFailureReason.TargetLocked;
                case 507:
                    return ValidationFailureReason.InsufficientStorage;
                default:
                    return ValidationFailureReason.Error;
            }
        }

        private static string MessageKeyOf(ValidationFailureReason reason, ItemType itemType)
        {
            switch (reason)
            {
                case ValidationFailureReason.InsufficientStorage:
                    return "ReasonStorage";
                case ValidationFailureReason.InvalidPath:
                    return "ReasonInvalidChars";
                case ValidationFailureReason.MaxPathLength:
                    return "ReasonTooLong";
                case ValidationFailureReason.ZeroLength:
                    return "ReasonZeroLength";
                case ValidationFailureReason.WorkspaceNotFound:
                    return "PathNotFound";
                case ValidationFailureReason.FolderReadOnly:
                    return "ReasonReadOnly";
                case ValidationFailureReason.TargetLocked:
                    return "ReasonLocked";
                case ValidationFailureReason.MethodNotAllowed:
                    return itemType == ItemType.Directory ? "ReasonFolderExists" : "ReasonNotAllowed";
                case ValidationFailureReason.ConflictingResult:
                case ValidationFailureReason.StoredSearchQueryParameters:
                    return "ReasonConflict";
                case ValidationFailureReason.PreConditionFail:
                    return "ReasonPrecondition";
                case ValidationFailureReason.FileTooLarge:
                    return "ReasonTooLarge";
                case ValidationFailureReason.UserOrCaseRestriction:
                    return "ReasonPermission";
                case ValidationFailureReason.StubCorrupt:
                case ValidationFailureReason.StubVersion:
                case ValidationFailureReason.StubFiled:
                    return "ReasonStub";
                case ValidationFailureReason.DestinationSameAsSource:
                    return "ReasonSameAsSource";
                case ValidationFailureReason.ConflictInPersistentQueue:
                    return "ReasonInQueue";
                default:
                    return "ReasonUnknown";
            }
        }
    }
}
