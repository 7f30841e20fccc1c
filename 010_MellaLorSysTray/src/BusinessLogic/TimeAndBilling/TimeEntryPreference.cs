/*
 * Two ways of entering time: chronological or interval based.
 */
namespace MellaLor.SysTray.BusinessLogic.TimeAndBilling
{
    public enum TimeEntryPreference
    {
        ChronologicalBased,
        IntervalBased,
    }
}
