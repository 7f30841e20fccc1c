/*
 * Notice that a timer's run state has changed, passing that timer.
 */
namespace MellaLor.SysTray.BusinessLogic.TimeAndBilling
{
    public delegate void RunStateChangedHandler(TRTimer timer);
}
