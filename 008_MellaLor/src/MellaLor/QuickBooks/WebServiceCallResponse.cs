/*
 * Wraps an HttpWebResponse, or its absence after a failed call, in an object that copies the
 * status, headers, cookies and content metadata up front and keeps the body as a stream. Status
 * codes are classified by looking them up in fixed lists. A separate check marks transient gateway
 * or connection failures as retryable. The body starts as the live network stream; SealResponse
 * buffers it in memory once, so it can still be read after the connection closes. GetResponse
 * chooses a deserializer from the content type and passes the body to an ObjectSerializer
 * subclass.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;


namespace MellaLor.QuickBooks
{
	public class WebServiceCallResponse
	{
		/// <summary>
		/// These are compared with ContentType after its parameters are stripped. Only this list is
		/// consulted by GetResponse&lt;T&gt;, so JSON and calendar content types end in
		/// DeserializationException there.
		/// </summary>
		private List<String> _xmlTypes = new List<String>() { "text/xml", "application/xml", "text/html" };

		private List<String> _jsonTypes = new List<String>() {
			"application/json"
		};

		private List<String> _textTypes = new List<String>() {
			"text/calendar"
		};

		public HttpWebResponse Response { get; private set; }
		public String StatusMessage { get; private set; }
		public HttpStatusCode StatusCode { get; private set; }
		public CookieCollection Cookies { get; private set; }
		private Stream _body;
		/// <summary>
		/// HttpWebResponse reports -1 when no Content-Length header was sent, so HasBody is true in
		/// that case. It is false only for an explicit 0 or a missing response.
		/// </summary>
		public Boolean HasBody { get { return ContentLength != 0; } }
		public String ContentType { get; private set; }
		public Int64 ContentLength { get; private set; }
		public String ContentEncoding { get; private set; }
		public String Server { get; private set; }
		public Uri ResponseUri { get; private set; }
		public WebHeaderCollection Headers { get; private set; }

		public ConnectivityFailure ConnectivityFailure { get; private set; }

		/// <summary>
		/// Headers is null when the object was built without a response, so this indexer needs a
		/// real response.
		/// </summary>
		public String this[String name] { get { return Headers[name]; } }

		#region Status Codes To Page Location

		private readonly List<HttpStatusCode> _redirectCodes = new List<HttpStatusCode>() { 
				HttpStatusCode.MovedPermanently, HttpStatusCode.MovedPermanently, HttpStatusCode.Found,
				HttpStatusCode.SeeOther, HttpStatusCode.Found, HttpStatusCode.TemporaryRedirect,
				HttpStatusCode.SeeOther, HttpStatusCode.TemporaryRedirect, HttpStatusCode.UseProxy,
				HttpStatusCode.MultipleChoices, HttpStatusCode.MultipleChoices, HttpStatusCode.Unused,
				HttpStatusCode.NotModified
			}; //3xx

		private readonly List<HttpStatusCode> _serverFailCodes = new List<HttpStatusCode>() { 
				HttpStatusCode.GatewayTimeout, HttpStatusCode.HttpVersionNotSupported,
				HttpStatusCode.ServiceUnavailable, HttpStatusCode.NotImplemented,
				HttpStatusCode.BadGateway,HttpStatusCode.InternalServerError
			}; //5xx

		private readonly List<HttpStatusCode> _authenticationCodes = new List<HttpStatusCode>() { 
				HttpStatusCode.Unauthorized,HttpStatusCode.ProxyAuthenticationRequired
			}; //4xx

		private readonly List<HttpStatusCode> _requestErrorCodes = new List<HttpStatusCode>() {
				HttpStatusCode.PaymentRequired,HttpStatusCode.BadRequest,HttpStatusCode.Forbidden,
				HttpStatusCode.Gone,HttpStatusCode.Conflict,HttpStatusCode.PreconditionFailed,
				HttpStatusCode.LengthRequired,HttpStatusCode.RequestTimeout,HttpStatusCode.MethodNotAllowed,
				HttpStatusCode.NotFound,HttpStatusCode.NotAcceptable,HttpStatusCode.UnsupportedMediaType
				,HttpStatusCode.RequestedRangeNotSatisfiable, HttpStatusCode.RequestEntityTooLarge,
				HttpStatusCode.RequestUriTooLong,HttpStatusCode.ExpectationFailed
			}; //4xx

		private readonly List<HttpStatusCode> _successCodes = new List<HttpStatusCode>() { 
				HttpStatusCode.OK,HttpStatusCode.PartialContent,HttpStatusCode.Accepted,
				HttpStatusCode.Created,HttpStatusCode.NoContent,
				HttpStatusCode.ResetContent,HttpStatusCode.NonAuthoritativeInformation,
			};  //2xx

		private readonly List<HttpStatusCode> _informationCodes = new List<HttpStatusCode>() { 
				HttpStatusCode.Continue, HttpStatusCode.SwitchingProtocols
			}; //1xx

		private readonly List<Int32> _webdavSuccessCodes = new List<Int32>() { 
				207
			}; //2?x
		#endregion

		/// <summary>
		/// 207 is kept in an integer list and checked by casting StatusCode, in addition to the
		/// named 2xx codes.
		/// </summary>
		public Boolean IsSuccessful { get { return _successCodes.Contains(StatusCode) || _webdavSuccessCodes.Contains((int)StatusCode); } }
		public Boolean IsRedirect { get { return _redirectCodes.Contains(StatusCode); } }
		public Boolean IsServerError { get { return _serverFailCodes.Contains(StatusCode); } }
		public Boolean IsAuthenticationRequired { get { return _authenticationCodes.Contains(StatusCode); } }
		public Boolean IsBadRequest { get { return _requestErrorCodes.Contains(StatusCode); } }
		public Boolean IsInformational { get { return _informationCodes.Contains(StatusCode); } }

		public Boolean Is1xx { get { return IsInformational; } }
		public Boolean Is2xx { get { return IsSuccessful; } }
		public Boolean Is3xx { get { return IsRedirect; } }
		/// <summary>
		/// 4xx codes are split across two lists, so this ORs them. A code that is in no list makes
		/// every IsXxx check false.
		/// </summary>
		public Boolean Is4xx { get { return IsBadRequest || IsAuthenticationRequired; } }
		public Boolean Is5xx { get { return IsServerError; } }

		/// <summary>
		/// Set by SealResponse so that the body is buffered at most once.
		/// </summary>
		private Boolean Sealed { get; set; }

		public void CopyBodyTo(Stream stream, Int32 bufferSize)
		{
			if(_body == null)
				throw new Exception("Body is null");

			// CopyTo reads from the current position, so after GetResponseBodyString has read the
			// body, nothing more is copied.
			_body.CopyTo(stream, bufferSize);
		}

		public WebServiceCallResponse(HttpWebResponse response) : this(response, null)
		{
		}

		public WebServiceCallResponse(HttpWebResponse response, WebException wex)
		{
			Response = response;
			// With no response, the object describes a 500 with an empty text/html body, so
			// IsServerError is true and HasBody is false.
			StatusMessage = response != null ? response.StatusDescription : "Server Error.";
			StatusCode = response != null ? response.StatusCode : HttpStatusCode.InternalServerError;
			Cookies = response != null ? new CookieCollection { response.Cookies } : null;
			// Parameters such as charset are dropped: "application/xml; charset=utf-8" becomes
			// "application/xml", which matches _xmlTypes exactly. Case and spacing are not
			// normalised.
			ContentType = response != null ? response.ContentType.Split(';').FirstOrDefault() : "text/html"; // assume it works
			ContentLength = response != null ? response.ContentLength : 0;
			ContentEncoding = response != null ? response.ContentEncoding : "";
			Server = response != null ? response.Server : "";
			ResponseUri = response != null ? response.ResponseUri : null;
			Headers = response != null ? new WebHeaderCollection { response.Headers } : null;
			// The network stream can be read only once; any later reader depends on SealResponse
			// having buffered it.
			_body = response != null ? response.GetResponseStream() : new MemoryStream();
			ConnectivityFailure = ConnectivityFailure.None;
            // This runs after the other fields are set and replaces StatusMessage but keeps
            // StatusCode. For example, a 503 response reads as "Connectivity Failure" with code
            // 503 and ConnectivityFailure.Retry.
            if (IsARetryCondition(response, wex))
            {
                ConnectivityFailure = ConnectivityFailure.Retry;
                StatusMessage = "Connectivity Failure";
            }
		}

        /// <summary>
        /// Retry cases are HTTP 502, 410, 503 or 504 on a response, or a WebException with a
        /// name-resolution, connect or closed-connection status. The two checks are independent, so
        /// either one is enough.
        /// </summary>
        private Boolean IsARetryCondition(HttpWebResponse response, WebException wex)
        {
            if (response != null)
            {
                var httpResponseFailure = response.StatusCode == HttpStatusCode.BadGateway
                    || response.StatusCode == HttpStatusCode.Gone
                    || response.StatusCode == HttpStatusCode.ServiceUnavailable
                    || response.StatusCode == HttpStatusCode.GatewayTimeout;

                if (httpResponseFailure)
                    return true;
            }

            if (wex != null)
            {
                var socketExceptionTypeFailure = wex.Status == WebExceptionStatus.NameResolutionFailure
                                                 || wex.Status == WebExceptionStatus.ConnectFailure
                                                 || wex.Status == WebExceptionStatus.ConnectionClosed;

                if (socketExceptionTypeFailure)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Reads from the current position to the end and leaves the stream there, so a second call
        /// returns an empty string.
        /// </summary>
        public String GetResponseBodyString() { return new StreamReader(_body, System.Text.Encoding.UTF8).ReadToEnd(); }
        public Stream GetResponseBodyStream() { return _body; }

		internal void SealResponse()
		{
			// Repeat calls return at once and keep the first buffered copy.
			if(Sealed)
				return;

			Sealed = true;

			var memStream = new MemoryStream();
			if(_body != null)
			{
				// Copies from the body's current position, so bytes already read are not buffered.
				// The network stream is closed after the copy.
				_body.CopyTo(memStream);
				_body.Close();
				_body = null;
			}
			// The buffer is rewound so the next reader starts at the first byte. When _body was
			// null, the body becomes an empty stream.
			memStream.Seek(0, SeekOrigin.Begin);
			_body = memStream;
		}

		public T GetResponse<T>(object helper = null, String key = null) where T : new()
		{
			// An exact match on the stripped content type selects XMLObjectSerializer, for example
			// for "text/xml" or "text/html"; any other type throws.
			if (_xmlTypes.Contains(ContentType))
			{
				return GetResponse<T, XMLObjectSerializer>(helper, key);
			}

			throw new DeserializationException(string.Format("Unable to Deserialize the Response.  Unknown ContentType {0}.", ContentType));
		}

		public T GetResponse<T, TD>(Object helper = null, String key = null) where T : new() where TD : ObjectSerializer, new()
		{
			// TD needs a public parameterless constructor. ObjectSerializer's own constructor is
			// protected, so only subclasses such as XMLObjectSerializer qualify. The body is
			// passed as it is, from its current position.
			var s = new TD();
			return s.Deserialize<T>(_body, key, helper);
		}
	}
}
