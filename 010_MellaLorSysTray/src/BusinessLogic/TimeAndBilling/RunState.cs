/*
 * Two run states for a timer, playing or paused.
 */
namespace MellaLor.SysTray.BusinessLogic.TimeAndBilling
{
    public enum RunState
    {
        Play,
        Pause,
    }
}
