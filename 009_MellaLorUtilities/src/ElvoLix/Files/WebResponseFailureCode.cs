namespace MellaLor.Utilities.ElvoLix.Files
{
    /// <summary>
    /// Names of the validation failures that come from the service's HTTP answer. They are values
    /// of <see cref="FileValidationFailure.ValidationFailureReason"/>, so they compare with
    /// <see cref="FileValidationFailure.ValidationFailureCode"/>.
    /// </summary>
    public static class WebResponseFailureCode
    {
        public const FileValidationFailure.ValidationFailureReason PreConditionFail = FileValidationFailure.ValidationFailureReason.PreConditionFail;
        public const FileValidationFailure.ValidationFailureReason StoredSearchQueryParameters = FileValidationFailure.ValidationFailureReason.StoredSearchQueryParameters;
        public const FileValidationFailure.ValidationFailureReason ConflictingResult = FileValidationFailure.ValidationFailureReason.ConflictingResult;
        public const FileValidationFailure.ValidationFailureReason MethodNotAllowed = FileValidationFailure.ValidationFailureReason.MethodNotAllowed;
        public const FileValidationFailure.ValidationFailureReason TargetLocked = FileValidationFailure.ValidationFailureReason.TargetLocked;
    }
}
