/*
 * The login and registration UI. As RequestProcessorV1 uses it, ShowCosiUI returns a signon token
 * for Login and the chosen registration key, or null, for SelectKey.
 */
using System.Windows.Forms;
using CyvaVio.DesktopCosi.Services;

namespace CyvaVio.DesktopCosi.Core
{
    internal interface IUIProvider
    {
        string ShowCosiUI(string productName, string viewProduct, string transferToken, AuthenticationStep step = AuthenticationStep.Login, Profile profile = null);
        DialogResult RedirectToRegistrationPage(string productName, string email, string returnURL);
    }
}
