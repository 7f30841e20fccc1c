using System.Net;

namespace CyvaVio.Desktop.Agent.ADC
{
    /// <summary>
    /// A web service call that carries a prepared XML request body (RequestBody); without one it is
    /// sent with no body.
    /// </summary>
    public class DAVWebServiceCall : WebServiceCall
    {
        public DAVWebServiceCall(CookieCollection cookies = null, CookieUpdate cookieUpdate = null)
            : base(cookies, cookieUpdate)
        {
        }

        public string RequestBody { get; set; }

        public new void Send(ReceiveResponse callback)
        {
            if (RequestBody != null)
            {
                Send(callback, RequestBody);
            }
            else
            {
                base.Send(callback);
            }
        }
    }
}
