/*
 * Classifies items and folder default item types, with Unknown as the zero value.
 */
namespace MellaLor.Outlook2007.BusinessLogic.Enumerations
{
    public enum ItemType
    {
        Unknown,
        Appointment,
        Contact,
        DistributionList,
        Journal,
        Mail,
        Note,
        Post,
        Task,
        Document,
        Report,
        Meeting
    }
}
