/*
 * Tells an update request apart from a request for the current value.
 */
namespace MellaLor.SysTray.BusinessLogic
{
    public enum EnvironmentAction
    {
        Update,
        GetCurrent
    }
}
