/*
 * Lists four connection states the tray can show, telling an ADC drop apart from an XMPP drop.
 */
namespace MellaLor.SysTray.BusinessLogic
{
    public enum Connectivity
    {
        Connected,
        ADCDisconnected,
        XMPPDisconnected,
        Connecting
    }
}
