/*
 * Hook before submission that gets the timer and a callback for reporting success or failure.
 */
namespace MellaLor.SysTray.BusinessLogic.TimeAndBilling
{
    public delegate void TimerSubmittingHandler(TRTimer timer, TimerActionCallback callback);
}
