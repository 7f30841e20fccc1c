/*
 * Tells the login UI whether to ask for credentials or for a choice of registration key.
 */
namespace CyvaVio.DesktopCosi.Core
{
    public enum AuthenticationStep
    {
        Login,
        SelectKey
    }
}
