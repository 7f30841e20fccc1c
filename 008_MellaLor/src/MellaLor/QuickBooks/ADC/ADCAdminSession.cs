using System;
using System.Linq;
using System.Net;
using log4net;
using MellaLor.QuickBooks.Exceptions;
using MellaLor.QuickBooks.Security;
using Newtonsoft.Json.Linq;

namespace MellaLor.QuickBooks.ADC
{
    /// <summary>
    /// An administrator's session with the web service's accounting sync: started with the user's
    /// sign-on token, it keeps the session cookies and builds every request of the sync under
    /// &lt;ADC URL&gt;/Remote/Accounting/v1/, the path of each kind of data taken from its
    /// [ADCRequestPath].
    /// </summary>
    public class ADCAdminSession : IADCRequestFactory
    {
        private const string ServicePath = "/Remote/Accounting/v1/";

        private readonly string _baseUrl;
        private readonly ILog _logger;
        private readonly CookieCollection _cookies = new CookieCollection();

        public ADCAdminSession(string adcUrl, ILog logger)
        {
            _baseUrl = adcUrl.TrimEnd('/') + ServicePath;
            _logger = logger;
        }

        public bool IsAdminSession { get; private set; }

        public bool AdminAccessAllowed { get; private set; }

        /// <summary>
        /// Starts the session; a refusal (401, 403, ...) comes back as an ADCAdminException with the
        /// text to show.
        /// </summary>
        public void Start(string signonToken)
        {
            var request = Create("session", WebRequestMethods.Http.Post, "application/json");
            var response = request.Send(new JObject { ["SignonToken"] = signonToken }.ToString(Newtonsoft.Json.Formatting.None));
            if (response == null || !response.IsSuccessful)
            {
                throw ADCAdminException.WebToADCException(response ?? new WebServiceCallResponse(null));
            }
            var access = new AdminAccess(JObject.Parse(response.GetResponseBodyString()));
            IsAdminSession = access.IsAdminSession;
            AdminAccessAllowed = access.AdminAccessAllowed;
            _logger.InfoFormat("Accounting session started (admin session: {0}, admin access: {1}).", IsAdminSession, AdminAccessAllowed);
        }

        public IADCWebRequest CreateGetItemsRequest<T>()
        {
            return Create(PathOf<T>(), WebRequestMethods.Http.Get);
        }

        public IADCWebRequest CreateGetItemsPaginatedRequest<T>(NextPageInfo npInfo, bool reversals = false)
        {
            var query = "?startIndex=" + (npInfo == null ? 0 : npInfo.StartingIndex) + (reversals ? "&reversals=true" : string.Empty);
            return Create(PathOf<T>() + query, WebRequestMethods.Http.Get);
        }

        public IADCWebRequest CreateAuditRequest<T>()
        {
            return Create(PathOf<T>(), WebRequestMethods.Http.Post);
        }

        public IADCWebRequest CreateTimeRequest<T>()
        {
            return Create("synctime/" + PathOf<T>(), WebRequestMethods.Http.Get);
        }

        public IADCWebRequest CreateTimeRequest()
        {
            return Create("synctime", WebRequestMethods.Http.Post);
        }

        public IADCWebRequest CreateGetAccountsRequest()
        {
            return Create("accounts", WebRequestMethods.Http.Get);
        }

        public IADCWebRequest CreateGetLineItemsRequest()
        {
            return Create("lineitems", WebRequestMethods.Http.Get);
        }

        public IADCWebRequest CreateGetLinkStatusRequest()
        {
            return Create("linkstatus", WebRequestMethods.Http.Post);
        }

        /// <summary>The audit report (CSV) of one sync run.</summary>
        public IADCWebRequest CreateGetSyncErrorReportRequest(string syncId)
        {
            return Create("syncreport/" + Uri.EscapeDataString(syncId ?? string.Empty), WebRequestMethods.Http.Get);
        }

        private static string PathOf<T>()
        {
            var attribute = typeof(T).GetCustomAttributes(typeof(ADCRequestPath), true).Cast<ADCRequestPath>().FirstOrDefault();
            if (attribute == null)
            {
                throw new InvalidOperationException(string.Format("{0} has no request path.", typeof(T).Name));
            }
            return attribute.Path;
        }

        private ADCWebRequest Create(string relativeUrl, string method, string contentType = "text/xml")
        {
            var request = new ADCWebRequest(_logger, null, UpdateCookies)
            {
                Url = _baseUrl + relativeUrl,
                Method = method,
                ContentType = contentType
            };
            lock (_cookies)
            {
                request.Cookies = _cookies;
            }
            return request;
        }

        private void UpdateCookies(CookieCollection cookies)
        {
            if (cookies == null) return;
            lock (_cookies)
            {
                _cookies.Add(cookies);
            }
        }
    }
}
