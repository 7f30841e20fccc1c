/*
 * Parameterless change notice, so listeners must read any new values themselves.
 */
namespace MellaLor.SysTray.BusinessLogic.TimeAndBilling
{
    public delegate void PropertyChangedHandler();
}
