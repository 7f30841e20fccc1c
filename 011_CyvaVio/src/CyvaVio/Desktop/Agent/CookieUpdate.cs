using System.Net;

namespace CyvaVio.Desktop.Agent
{
    /// <summary>
    /// Hands the cookies a web service response set back to the owner of the session, so the next
    /// call sends them.
    /// </summary>
    public delegate void CookieUpdate(CookieCollection cookies);
}
