/*
 * Declares callback delegates for cookie updates and received responses, plus enums naming request
 * kinds and connectivity-failure handling.
 */
using System.Net;

namespace MellaLor.QuickBooks
{
    public delegate void CookieUpdate(CookieCollection cookies);

    public delegate void ReceiveResponse(WebServiceCallResponse response);

    public enum RequestType
    {
        Query,
        Data,
        Prepare
    }

    public enum ConnectivityFailure
    {
        None,
        Retry
    }
}
