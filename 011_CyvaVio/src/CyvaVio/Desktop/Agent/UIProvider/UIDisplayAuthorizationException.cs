/*
 * Adds no members, so handlers catching UIDisplayException also catch this subtype.
 */
namespace CyvaVio.Desktop.Agent.UIProvider
{
    class UIDisplayAuthorizationException : UIDisplayException
    {
        public UIDisplayAuthorizationException()
            : base()
        {

        }

        public UIDisplayAuthorizationException(string message)
            : base(message)
        {

        }
    }
}
