/*
 * Hook before a run-state change that gets the timer and a callback for reporting success.
 */
namespace MellaLor.SysTray.BusinessLogic.TimeAndBilling
{
    public delegate void RunStateChangingHandler(TRTimer timer, TimerActionCallback callback);
}
