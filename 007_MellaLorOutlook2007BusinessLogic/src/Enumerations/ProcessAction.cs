/*
 * Three outcomes for a processing step: Continue, Cancel or Skip.
 */
namespace MellaLor.Outlook2007.BusinessLogic.Enumerations
{
    public enum ProcessAction
    {
        Continue,
        Cancel,
        Skip
    }
}
