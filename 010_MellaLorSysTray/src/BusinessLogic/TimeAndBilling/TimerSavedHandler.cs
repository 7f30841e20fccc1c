/*
 * Notice after saving that passes the timer, unlike the saving hook, which also gets a callback.
 */
namespace MellaLor.SysTray.BusinessLogic.TimeAndBilling
{
    public delegate void TimerSavedHandler(TRTimer timer);
}
