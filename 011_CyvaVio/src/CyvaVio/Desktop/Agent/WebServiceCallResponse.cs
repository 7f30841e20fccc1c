/*
 * Wraps one HTTP outcome, either an HttpWebResponse or a WebException, into an object whose
 * status, headers, cookies and content type are copied at construction; the body stays a live
 * stream. Status codes are sorted by membership in fixed lists into the Is* and IsNxx properties.
 * Network or gateway failures from a WebException are flagged ConnectivityFailure.Retry.
 * GetResponse picks a deserializer from the content type and reads the body stream. SealResponse,
 * called when a WebServiceCallException is built, copies the body into memory so it outlives
 * disposal of the network response.
 */
namespace CyvaVio.Desktop.Agent
{
    using MellaLor.Utilities;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Text;

    public class WebServiceCallResponse
    {
        #region Fields
        /// <summary>
        /// Holds the live response stream, an empty MemoryStream when there was no response, or the
        /// in-memory copy after SealResponse. Readers consume it forward, and nothing here rewinds
        /// it between reads.
        /// </summary>
        private Stream _body;

        /// <summary>
        /// String with supported ContentTypes for HTML handling and XML Serializaiton
        /// </summary>
        private List<string> _xmlTypes = new List<string>() { "text/xml", "application/xml", "text/html" };

        /// <summary>
        /// String with supported ContentTypes for JSON handling and JSON Serializaiton.
        /// </summary>
        private List<string> _jsonTypes = new List<string>() { "application/json" };
                
        /// <summary>
        /// String with supported ContentTypes for Text handling.
        /// </summary>
        private List<string> _textTypes = new List<string>() { "text/calendar" };

        /// <summary>
        /// These are membership lists only, so repeated entries change nothing. NotModified and
        /// Unused are counted here, so IsRedirect and Is3xx are true for them.
        /// </summary>
        private readonly List<HttpStatusCode> _redirectCodes = new List<HttpStatusCode>
                                                                    {
                                                                        HttpStatusCode.MovedPermanently,
                                                                        HttpStatusCode.MovedPermanently,
                                                                        HttpStatusCode.Found,
                                                                        HttpStatusCode.SeeOther,
                                                                        HttpStatusCode.Found,
                                                                        HttpStatusCode.TemporaryRedirect,
                                                                        HttpStatusCode.SeeOther,
                                                                        HttpStatusCode.TemporaryRedirect,
                                                                        HttpStatusCode.UseProxy,
                                                                        HttpStatusCode.MultipleChoices,
                                                                        HttpStatusCode.MultipleChoices,
                                                                        HttpStatusCode.Unused,
                                                                        HttpStatusCode.NotModified
                                                                    };

        /// <summary>
        /// Read by IsServerError and Is5xx. A status in none of these lists, such as a cast 429,
        /// leaves every Is* property false.
        /// </summary>
        private readonly List<HttpStatusCode> _serverFailCodes = new List<HttpStatusCode>
                                                                    {
                                                                        HttpStatusCode.GatewayTimeout,
                                                                        HttpStatusCode.HttpVersionNotSupported,
                                                                        HttpStatusCode.ServiceUnavailable,
                                                                        HttpStatusCode.NotImplemented,
                                                                        HttpStatusCode.BadGateway,
                                                                        HttpStatusCode.InternalServerError
                                                                    };

        /// <summary>
        /// Read by IsAuthenticationRequired and counted in Is4xx alongside the request-error list.
        /// </summary>
        private readonly List<HttpStatusCode> _authenticationCodes = new List<HttpStatusCode>
                                                                    {
                                                                        HttpStatusCode.Unauthorized,
                                                                        HttpStatusCode.ProxyAuthenticationRequired
                                                                    };

        /// <summary>
        /// Read by IsBadRequest and Is4xx.
        /// </summary>
        private readonly List<HttpStatusCode> _requestErrorCodes = new List<HttpStatusCode>
                                                                    {
                                                                        HttpStatusCode.PaymentRequired,
                                                                        HttpStatusCode.BadRequest,
                                                                        HttpStatusCode.Forbidden,
                                                                        HttpStatusCode.Gone,
                                                                        HttpStatusCode.Conflict,
                                                                        HttpStatusCode.PreconditionFailed,
                                                                        HttpStatusCode.LengthRequired,
                                                                        HttpStatusCode.RequestTimeout,
                                                                        HttpStatusCode.MethodNotAllowed,
                                                                        HttpStatusCode.NotFound,
                                                                        HttpStatusCode.NotAcceptable,
                                                                        HttpStatusCode.UnsupportedMediaType,
                                                                        HttpStatusCode.RequestedRangeNotSatisfiable,
                                                                        HttpStatusCode.RequestEntityTooLarge,
                                                                        HttpStatusCode.RequestUriTooLong,
                                                                        HttpStatusCode.ExpectationFailed
                                                                    };

        private readonly List<HttpStatusCode> _successCodes = new List<HttpStatusCode>
                                                                    {
                                                                        HttpStatusCode.OK,
                                                                        HttpStatusCode.PartialContent,
                                                                        HttpStatusCode.Accepted,
                                                                        HttpStatusCode.Created,
                                                                        HttpStatusCode.NoContent,
                                                                        HttpStatusCode.ResetContent,
                                                                        HttpStatusCode.NonAuthoritativeInformation
                                                                    };

        private readonly List<HttpStatusCode> _informationCodes = new List<HttpStatusCode>
                                                                    {
                                                                        HttpStatusCode.Continue,
                                                                        HttpStatusCode.SwitchingProtocols
                                                                    };

        /// <summary>
        /// Checked by casting StatusCode to int, so 207 counts as success alongside the enum
        /// members.
        /// </summary>
        private readonly List<int> _webdavSuccessCodes = new List<int>
                                                                    {
                                                                        /* WebDAV Extensions to HTTP/1.1 (HTTP Status Codes) */
                                                                        207
                                                                    };
        #endregion Fields
        
        #region Constructors
        /// <summary>
        /// A null response, as from a WebException with no server reply, yields status 500 "Server
        /// Error.", content type text/html and length 0. It also gives null cookies and URI, empty
        /// headers and an empty body.
        /// </summary>
        public WebServiceCallResponse(HttpWebResponse response)
        {
            Response = response;

            StatusMessage = response != null ? response.StatusDescription : "Server Error.";
            StatusCode = response != null ? response.StatusCode : HttpStatusCode.InternalServerError;
            Cookies = response != null ? new CookieCollection() { response.Cookies } : null;
            // Drops parameters after the first semicolon, e.g. "application/json; charset=utf-8"
            // becomes "application/json", the exact string GetResponse matches.
            ContentType = response != null ? response.ContentType.Split(new[] { ';' }).FirstOrDefault() : "text/html";
            // HttpWebResponse reports -1 when the server sent no Content-Length, so HasBody is
            // then true.
            ContentLength = response != null ? response.ContentLength : 0L;
            ContentEncoding = response != null ? response.ContentEncoding : "";
            Server = response != null ? response.Server : "";
            ResponseUri = response != null ? response.ResponseUri : null;

            // Headers and cookies are added into new collections and stay readable after the
            // response is disposed; the body stream does not.
            Headers = response != null ? new WebHeaderCollection() { response.Headers } : new WebHeaderCollection();

            // Opens the response stream now. It closes when WebServiceCall disposes Response,
            // unless DelayDisposal is set or the body was sealed first.
            _body = response != null ? response.GetResponseStream() : new MemoryStream();
            
            this.ConnectivityFailure = CyvaVio.Desktop.Agent.ConnectivityFailure.None;
            DelayDisposal = false;
        }

        /// <summary>
        /// Network failures leave wex.Response null, so the defaults above apply. The exception is
        /// stored before IsARetryCondition runs because that check reads its Status.
        /// </summary>
        public WebServiceCallResponse(WebException wex)
            : this(wex.Response as HttpWebResponse)
        {
            Exception = wex;

            this.ConnectivityFailure = CyvaVio.Desktop.Agent.ConnectivityFailure.None;

            // For example, ConnectFailure with no response, or a 503 reply, marks Retry and
            // replaces the server's status text.
            if (IsARetryCondition())
            {
                this.ConnectivityFailure = CyvaVio.Desktop.Agent.ConnectivityFailure.Retry;
                StatusMessage = "Connectivity Failure";
            }
        }
        #endregion Constructors

        #region Properties
        public HttpWebResponse Response { get; private set; }

        public WebException Exception { get; private set; }

        public string StatusMessage { get; private set; }

        public HttpStatusCode StatusCode { get; private set; }

        public CookieCollection Cookies { get; private set; }

        /// <summary>
        /// True for any non-zero length, including -1 when the length is unknown; false for the
        /// null-response case.
        /// </summary>
        public bool HasBody
        {
            get
            {
                return ContentLength != 0;
            }
        }

        public string ContentType { get; private set; }

        public long ContentLength { get; private set; }

        public string ContentEncoding { get; private set; }

        public string Server { get; private set; }

        public Uri ResponseUri { get; private set; }

        public WebHeaderCollection Headers { get; private set; }

        public ConnectivityFailure ConnectivityFailure { get; private set; }

        /// <summary>
        /// Header lookup by name; WebHeaderCollection returns null when the header is absent.
        /// </summary>
        public string this[string name]
        {
            get
            {
                return Headers[name];
            }
        }

        /// <summary>
        /// Set by the first SealResponse call so later calls don't copy the body again.
        /// </summary>
        private bool Sealed { get; set; }

        /// <summary>
        /// When a callback sets this, WebServiceCall leaves Response undisposed and the callback
        /// takes over disposing it.
        /// </summary>
        public bool DelayDisposal { get; set; }
        #endregion Properties

        #region Methods
        /// <summary>
        /// The response status is checked before the exception status, and either match alone is
        /// enough; false when neither matches.
        /// </summary>
        private bool IsARetryCondition()
        {
            /*
             * Check for any one of the following two conditions
             * 
             * Gateway Errors like
             * HttpStatusCode.BadGateway = 502
             * HttpStatusCode.Gone = 410
             * HttpStatusCode.ServiceUnavailable = 503
             * HttpStatusCode.GatewayTimeout =504
             * 
             * or 
             *              
             * Network Errors like
             * NameResolutionFailure 
             * ConnectFailure 
             * ConnectionClosed 
             */

            // Gateway  errors
            if (Response != null)
            {
                bool retryErrorCondition = (Response.StatusCode == HttpStatusCode.BadGateway ||
                                            Response.StatusCode == HttpStatusCode.Gone ||
                                            Response.StatusCode == HttpStatusCode.ServiceUnavailable ||
                                            Response.StatusCode == HttpStatusCode.GatewayTimeout);

                if (retryErrorCondition)
                {
                    return true;
                }
            }

            // Network  errors
            if (Exception != null)
            {
                bool retryErrorCondition = (Exception.Status == WebExceptionStatus.NameResolutionFailure ||
                                            Exception.Status == WebExceptionStatus.ConnectFailure ||
                                            Exception.Status == WebExceptionStatus.ConnectionClosed);

                if (retryErrorCondition)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Decodes from the current position to the end as UTF-8, whatever ContentEncoding says.
        /// The stream is left at its end, so a second call returns an empty string.
        /// </summary>
        public string GetResponseBodyString()
        {
            var reader = new StreamReader(_body, Encoding.UTF8);
            return reader.ReadToEnd();
        }

        /// <summary>
        /// Returns the same stream on every call, so reads by different callers share its position.
        /// </summary>
        public Stream GetResponseBodyStream()
        {
            return _body;
        }

        /// <summary>
        /// Copies whatever is left of the body into a MemoryStream, closes the original and rewinds
        /// the copy to position 0. After this the body survives disposal of Response.
        /// </summary>
        internal void SealResponse()
        {
            if (Sealed)
            {
                return;
            }

            Sealed = true;

            var ms = new MemoryStream();
            if (_body != null)
            {
                _body.CopyTo(ms);
                _body.Close();
                _body = null;
            }

            ms.Seek(0, SeekOrigin.Begin);
            _body = ms;
        }
        
        /// <summary>
        /// Matching is exact and case-sensitive on the trimmed content type. text/xml,
        /// application/xml and text/html use XMLDeserializer, application/json uses
        /// JSONDeserializer and text/calendar uses TextDeserializer. Anything else, including an
        /// empty type, throws DeserializationException.
        /// </summary>
        public T GetResponse<T>(object helper = null, string key = null) where T : new()
        {
            if (_xmlTypes.Contains(ContentType))
            {
                return GetResponse<T, XMLDeserializer>(helper, key);
            }

            if (_jsonTypes.Contains(ContentType))
            {
                return GetResponse<T, JSONDeserializer>(helper, key);
            }

            if (_textTypes.Contains(ContentType))
            {
                return GetResponse<T, TextDeserializer>(helper, key);
            }

            throw new DeserializationException(string.Format("Unable to Deserialize the Response.  Unknown ContentType {0}.", ContentType));
        }

        /// <summary>
        /// Creates a new deserializer for each call and hands it the body stream from its current
        /// position, so a body already read yields nothing further.
        /// </summary>
        public T GetResponse<T, TD>(object helper = null, string key = null) where T : new()
            where TD : Deserializer, new()
        {
            TD serializer = new TD();
            return serializer.Deserialize<T>(_body, key, helper);
        }

        /// <summary>
        /// Expects the RFC 1123 pattern ("r") in the invariant culture, read as UTC. A missing or
        /// malformed header falls back to one minute before the current UTC time and logs a
        /// warning.
        /// </summary>
        public DateTime GetXLastModifiedDate()
        {
            string XLastModifiedDate = Headers.Get("X-LastModifiedDate");
            DateTime parsedResult;
            if (!DateTime.TryParseExact
                (
                    s: XLastModifiedDate,
                    format: "r",
                    provider: CultureInfo.InvariantCulture.DateTimeFormat,
                    style: DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
                    result: out parsedResult))
            {
                parsedResult = DateTime.UtcNow.AddMinutes(-1.0);
                Context.Current.Logger.WarnFormat("Webresponse {0} contains unexpected X-LastModifiedDate header value: {1}. Used default time instead: {2}.",
                    ResponseUri,
                    XLastModifiedDate,
                    parsedResult);
            }
            return parsedResult;
        }
        #endregion Methods

        #region Http Handlers

        /// <summary>
        /// Enum codes in _successCodes plus the int-listed 207; e.g. 201 Created and 206
        /// PartialContent are both success.
        /// </summary>
        public bool IsSuccessful
        {
            get
            {
                return _successCodes.Contains(StatusCode)
                       || _webdavSuccessCodes.Contains((int)StatusCode);
            }
        }

        public bool IsRedirect
        {
            get
            {
                return _redirectCodes.Contains(StatusCode);
            }
        }

        public bool IsServerError
        {
            get
            {
                return _serverFailCodes.Contains(StatusCode);
            }
        }

        public bool IsAuthenticationRequired
        {
            get
            {
                return _authenticationCodes.Contains(StatusCode);
            }
        }

        public bool IsBadRequest
        {
            get
            {
                return _requestErrorCodes.Contains(StatusCode);
            }
        }

        public bool IsInformational
        {
            get
            {
                return _informationCodes.Contains(StatusCode);
            }
        }

        public bool Is1xx
        {
            get { return IsInformational; }
        }

        public bool Is2xx
        {
            get { return IsSuccessful; }
        }

        public bool Is3xx
        {
            get { return IsRedirect; }
        }

        /// <summary>
        /// Joins the two 4xx lists, so 401 and 407 count as 4xx even though IsBadRequest is false
        /// for them.
        /// </summary>
        public bool Is4xx
        {
            get { return IsBadRequest || IsAuthenticationRequired; }
        }

        public bool Is5xx
        {
            get { return IsServerError; }
        } 
        #endregion

        /// <summary>
        /// Copies from the current position in chunks of bufferSize; Stream.CopyTo throws
        /// ArgumentOutOfRangeException for a size of zero or less.
        /// </summary>
        public void CopyBodyTo(Stream stream, int bufferSize)
        {
            if (_body == null)
            {
                throw new Exception("Body is null");
            }

            _body.CopyTo(stream, bufferSize);
        }
    }

    /// <summary>
    /// Exception carrying the response of a failed call. Its constructor seals that response, so
    /// the body can still be read after WebServiceCall disposes the network response.
    /// </summary>
    public class WebServiceCallException : Exception
    {
        public WebServiceCallResponse Response
        {
            get;
            private set;
        }

        /// <summary>
        /// The response must not be null, since SealResponse is called on it right away; sealing
        /// reads the remaining body into memory.
        /// </summary>
        public WebServiceCallException(string message, WebServiceCallResponse response) :
            base(message)
        {
            this.Response = response;
            this.Response.SealResponse();
        }

        /// <summary>
        /// The failed request's item (e.g. the id of a folder to create) goes with the exception
        /// under Data["Item"].
        /// </summary>
        public WebServiceCallException(string message, WebServiceCallResponse response, object item) :
            this(message, response)
        {
            this.Data["Item"] = item;
        }
    }
}
