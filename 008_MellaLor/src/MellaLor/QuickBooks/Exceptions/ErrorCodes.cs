/*
 * Names numeric error codes. Every member has an explicit value, so an integer code casts straight
 * to its name. An unlisted code still casts, but it matches no member.
 */
namespace MellaLor.QuickBooks.Exceptions
{
    public enum ErrorCodes
    {
        SdkInternalError = 1000,
        InvalidObjectID = 3000,
        InvalidDate = 3020,
        InvalidStringRange = 3031,
        InvalidGuid = 3065,
        StringTooLong = 3070,
        InvalidString = 3080,
        InvalidNumber = 3085,
        InvalidObjectName = 3090,
        NameIsNotUnique = 3100,
        NameIsDeleted = 3102,
        ObjectNotFound = 3120,
        ParentReferenceNotFound = 3130,
        ReferenceNotFound = 3140,
        ObjectCannotBeModified = 3170,
        ObjectIsInUse = 3175,
        ObjectCannotBeAdded = 3180,
        CannotExceedListLimit = 3181,
        InvalidAddress = 3205,
        OtherValidationError = 3210,
        NotAuthorizedOperation = 3220,
        InsufficientPermissions = 3260,
        NotAuthorizxedForWriteAccess = 3263,
        RequiresQbXmlRp2InQb2006 = 3380
    }
}
