/*
 * Names the data type given with a user property, as passed to IBaseItem.AddUserProperty and
 * IContactItem.AddUserProperty.
 */
namespace MellaLor.Outlook2007.BusinessLogic.Enumerations
{
    public enum UserPropertyType
    {
        Internal,
        Text,
        Number,
        DateTime,
        YesNo,
        Duration,
        Keywords,
        Percent,
        Currency,
        Formula,
        Combination,
        Integer,
        Enumeration,
        SmartFrom
    }
}
