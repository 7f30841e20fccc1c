/*
 * Hook before saving that gets the timer and a callback for reporting whether the save succeeded.
 */
namespace MellaLor.SysTray.BusinessLogic.TimeAndBilling
{
    public delegate void TimerSavingHandler(TRTimer timer, TimerActionCallback callback);
}
