/*
 * Completion callback that passes the timer an action concerned and whether it succeeded.
 */
namespace MellaLor.SysTray.BusinessLogic.TimeAndBilling
{
    public delegate void TimerActionCallback(TRTimer timer, bool success);
}
