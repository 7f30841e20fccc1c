/*
 * Notice after submission that passes the timer, without the callback the submitting hook gets.
 */
namespace MellaLor.SysTray.BusinessLogic.TimeAndBilling
{
    public delegate void TimerSubmittedHandler(TRTimer timer);
}
