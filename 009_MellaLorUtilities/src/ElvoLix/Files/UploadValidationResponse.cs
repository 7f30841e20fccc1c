using System;

namespace MellaLor.Utilities.ElvoLix.Files
{
    /// <summary>
    /// Outcome of an upload validation: ValidateFailure is set when the upload was refused.
    /// </summary>
    [Serializable]
    public class UploadValidationResponse
    {
        public FileValidationFailure ValidateFailure { get; set; }

        /// <summary>
        /// Set when validating a folder already created it on the service.
        /// </summary>
        public bool FolderCreatedDuringValidation { get; set; }

        public bool ThereWasAValidationError
        {
            get { return ValidateFailure != null; }
        }
    }
}
