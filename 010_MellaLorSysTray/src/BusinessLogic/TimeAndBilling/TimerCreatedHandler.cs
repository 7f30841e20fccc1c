/*
 * Notice that passes the newly created timer, with no completion callback.
 */
namespace MellaLor.SysTray.BusinessLogic.TimeAndBilling
{
    public delegate void TimerCreatedHandler(TRTimer timer);
}
