/*
 * Sends one HTTP request per Send call and hands the outcome to a caller-supplied callback as a
 * WebServiceCallResponse. The public Send overloads turn a string, stream or WebServiceRequest
 * into a GetBody writer and pass it to the main Send. That method builds an HttpWebRequest from
 * the properties, stored headers and cookies, then runs synchronously or through Begin/End
 * callbacks, depending on Async. Responses and WebExceptions are both wrapped and passed to
 * HandleWebResponse, which calls the callback and then disposes the network response. The last
 * callback and body are kept in fields so Resend can repeat the call.
 */
namespace CyvaVio.Desktop.Agent
{
    using MellaLor.Utilities;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Reflection;
    using System.Security.Cryptography;
    using System.Text;
    using System.Xml;

    public class WebServiceCall
    {
        /// <summary>
        /// Lowercase names that AuthorizationSchemeSupported compares against. The matching scheme
        /// keeps its header casing and becomes the suffix of an EncodeAs method name, e.g. Basic
        /// selects EncodeAsBasic.
        /// </summary>
        private static readonly string[] _authorizationSchemes = new[] { "basic", "digest" };

        /// <summary>
        /// Computed once, when the type is first used, and sent as the User-Agent of every request.
        /// </summary>
        private static readonly string _userAgent = BuildUserAgentString();

        /// <summary>
        /// Private copy of the cookies given to the constructor. It is read under its SyncRoot lock
        /// when each request is built and is not updated from responses.
        /// </summary>
        private CookieCollection _cookies;

        private Dictionary<string, string> _headerData;

        /// <summary>
        /// Callback and body of the latest Send, kept so Resend can replay the same call; a second
        /// Send on this instance overwrites them.
        /// </summary>
        private ReceiveResponse _callback;

        private GetBody _body;

        /// <summary>
        /// Optional delegate that receives the cookies of each response that arrives without a
        /// WebException, on both the sync and async paths.
        /// </summary>
        private CookieUpdate _cookieUpdate;

        /// <summary>
        /// Counts Resend calls on this instance and is never reset: starting at 0, two resends pass
        /// (0 to 1, 1 to 2) and the third throws.
        /// </summary>
        private int _retryCount;

        /// <summary>
        /// Cookies are copied while holding the source collection's SyncRoot, so a thread adding to
        /// it can't change it mid-copy. Defaults are GET, no redirects, no authentication handling
        /// and asynchronous sending.
        /// </summary>
        public WebServiceCall(CookieCollection cookies = null, CookieUpdate cookieUpdate = null)
        {
            _headerData = new Dictionary<string, string>();
            _cookies = new CookieCollection();

            if (cookies != null)
            {
                lock (cookies.SyncRoot)
                {
                    _cookies.Add(cookies);
                }
            }

            FollowRedirects = false;
            ProcessAuthentication = false;
            Method = "GET";
            Async = true;
            _cookieUpdate = cookieUpdate;
        }

        public delegate void ReceiveResponse(WebServiceCallResponse response);

        public delegate void GetBody(Stream stream);

        public string Url { get; set; }

        public string Method { get; set; }

        public string ContentType { get; set; }
        
        public bool FollowRedirects { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public string ProxyUserName { get; set; }

        public string ProxyPassword { get; set; }

        public long? ContentLength { get; set; }
        
        public bool ProcessAuthentication { get; set; }

        public bool Async { get; set; }

        /// <summary>
        /// The getter returns the live dictionary, so callers may add to it directly. The setter
        /// merges instead of replacing, ignores null, and throws ArgumentException from
        /// Dictionary.Add when a key is already present.
        /// </summary>
        public Dictionary<string, string> Headers
        {
            get
            {
                return _headerData;
            }

            set
            {
                if (value == null)
                {
                    return;
                }

                foreach (KeyValuePair<string, string> header in value)
                {
                    _headerData.Add(header.Key, header.Value);
                }
            }
        }

        /// <summary>
        /// The body is the UTF-8 bytes of the string; Encode closes the stream it writes to.
        /// </summary>
        public void Send(ReceiveResponse callback, string body)
        {
            Send(callback, (Stream stream) => Encode(body, stream), false);
        }

        /// <summary>
        /// Copies from the stream's current position. With no ContentLength and no chunking, the
        /// main Send reads it once into memory, so Resend replays those bytes rather than reading
        /// this stream again.
        /// </summary>
        public void Send(ReceiveResponse callback, Stream body)
        {
            Send(callback, body.CopyTo, false);
        }

        public void Send(ReceiveResponse callback)
        {
            Send(callback, (GetBody)null, false);
        }

        /// <summary>
        /// The request tree is written as UTF-8 XML; ToXML flushes the writer, and the stream is
        /// not closed here.
        /// </summary>
        public void Send(ReceiveResponse callback, WebServiceRequest request)
        {
            Send(callback, (Stream stream) => request.ToXML(new XmlTextWriter(stream, Encoding.UTF8)), false);
        }

        /// <summary>
        /// Counts the bytes first so the buffer is exact, e.g. the two-character string "é!" needs
        /// 3 bytes. Bytes are written only when the encoder reports the whole input converted, and
        /// the stream is closed either way. In the buffered path that close is harmless, because
        /// MemoryStream.ToArray still works after Close.
        /// </summary>
        private static void Encode(string data, Stream stream)
        {
            int length = Encoding.UTF8.GetEncoder().GetByteCount(data.ToCharArray(), 0, data.Length, true);
            byte[] buffer = new byte[length];
            int bytesUsed, charsUsed;
            bool completed;

            Encoding.UTF8.GetEncoder().Convert(data.ToCharArray(), 0, data.Length, buffer, 0, length, true, out charsUsed, out bytesUsed, out completed);

            if (completed)
            {
                stream.Write(buffer, 0, buffer.Length);
            }

            stream.Close();
        }

        /// <summary>
        /// HttpWebRequest.GetResponse throws WebException for error statuses, so cookies reach
        /// _cookieUpdate only for responses it returns. The throw is handled in Send.
        /// </summary>
        private HttpWebResponse SendSyncInternal(HttpWebRequest request)
        {
            var response = request.GetResponse() as HttpWebResponse;
            if (_cookieUpdate != null && response != null)
            {
                _cookieUpdate(response.Cookies);
            }

            return response;
        }

        /// <summary>
        /// The completion lambda runs on a framework callback thread. It wraps either the response
        /// or the WebException, then calls HandleWebResponse with exceptions logged and swallowed,
        /// so none escapes that thread.
        /// </summary>
        private void SendAsyncInternal(ReceiveResponse callback, HttpWebRequest request)
        {
          
            request.BeginGetResponse(
                (IAsyncResult asyncResult) =>
                {
                    WebServiceCallResponse webResponse = null;
                    try
                    {
                        // If the cast yields null, the wrapper falls back to status 500 and an
                        // empty body.
                        var response = request.EndGetResponse(asyncResult) as HttpWebResponse;
                        webResponse = new WebServiceCallResponse(response);

                        if (_cookieUpdate != null)
                        {
                            _cookieUpdate(webResponse.Cookies);
                        }
                    }
                    catch (WebException ex)
                    {
                        Agent.Logger.ErrorFormat("WebException: Message: {0} Status: {1}. Method: {2} RequestUri: {3}", ex.Message, ex.Status, request.Method, request.RequestUri);
                        webResponse = new WebServiceCallResponse(ex);
                    }
                    finally
                    {
                        try
                        {
                            HandleWebResponse(callback, webResponse);
                        }
                        catch (Exception e)
                        {
                            Agent.Logger.Error("Caught exception in asynchronous request.", e);
                        }
                    }
                }
           , this);
        }

        /// <summary>
        /// The callback may receive null when the request failed before a response or WebException
        /// existed. A throwing callback is logged and rethrown.
        /// </summary>
        private void HandleWebResponse(ReceiveResponse callback, WebServiceCallResponse webResponse)
        {
            if (ProcessAuthentication && webResponse != null && webResponse.IsAuthenticationRequired)
            {
                throw new NotImplementedException("Proxy and Web Authentication is not implemented.");
            }

            try
            {
                if (callback != null)
                {
                    callback(webResponse);
                }
            }
            catch (Exception ex)
            {
                Agent.Logger.ErrorFormat("Error on handling WebResponse: {0}, exception: {1}", webResponse != null ? webResponse.ResponseUri : null, ex.Message);
                throw;
            }
            finally
            {
                // Disposing closes the stream behind GetResponseBodyStream. Bodies must therefore
                // be read inside the callback, or kept by setting DelayDisposal (the callback then
                // owns disposal) or by sealing.
                if (webResponse != null && webResponse.Response != null && !webResponse.DelayDisposal)
                {
                    webResponse.Response.Dispose();
                }
            }
        }

        /// <summary>
        /// Used on the paths after the request has been sent, so a callback exception is logged
        /// instead of reaching the caller of Send.
        /// </summary>
        private void HandleWebResponseAndLog(ReceiveResponse callback, WebServiceCallResponse webResponse)
        {
            try
            {
                HandleWebResponse(callback, webResponse);
            }
            catch (Exception e)
            {
                Agent.Logger.Error("Exception while handling web response.", e);
            }
        }

        private void RetryWithAuthentication(HttpWebRequest request, HttpWebResponse response)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized && UserName != null && Password != null)
            {
                AuthenticateHeaderParser wwwParser = AuthenticateHeaderParser.Parse(response.GetResponseHeader("WWW-Authenticate"));
                string scheme = AuthorizationSchemeSupported(wwwParser.Schemes);

                if (scheme == null)
                {
                    throw new WebException("No Authorization Scheme Is Supported", null, WebExceptionStatus.UnknownError, response);
                }

                _headerData.Add("Authorization", GetAuthorizationHeader(UserName, Password, wwwParser.Parameters, scheme));
            }
            else if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired && ProxyUserName != null && ProxyPassword != null)
            {
                AuthenticateHeaderParser proxyParser = AuthenticateHeaderParser.Parse(response.GetResponseHeader("Proxy-Authenticate"));
                string scheme = AuthorizationSchemeSupported(proxyParser.Schemes);

                if (scheme == null)
                {
                    throw new WebException("No Authorization Scheme Is Supported", null, WebExceptionStatus.UnknownError, response);
                }

                _headerData.Add("Proxy-Authorization", GetAuthorizationHeader(ProxyUserName, ProxyPassword, proxyParser.Parameters, scheme));
            }

            Resend(response);
        }

        /// <summary>
        /// Returns the first offered scheme, in header order, whose lowercase form is in
        /// _authorizationSchemes; returns null when none matches.
        /// </summary>
        private string AuthorizationSchemeSupported(string[] schemes)
        {
            foreach (string scheme in schemes)
            {
                if (_authorizationSchemes.Contains(scheme.ToLowerInvariant()))
                {
                    return scheme;
                }
            }

            return null;
        }

        /// <summary>
        /// Picks the method returned by GetMethods for BindingFlags.NonPublic whose name is
        /// EncodeAs plus the scheme, and invokes it with the credentials and parameters. Returns
        /// null when no such method is found.
        /// </summary>
        private string GetAuthorizationHeader(string userName, string password, Dictionary<string, string> parameters, string scheme)
        {
            Type type = GetType();
            foreach (MethodInfo method in type.GetMethods(BindingFlags.NonPublic))
            {
                if (method.Name == string.Format("EncodeAs{0}", scheme))
                {
                    return method.Invoke(this, new object[] { userName, password, parameters }).ToString();
                }
            }

            return null;
        }

        /// <summary>
        /// Basic credentials are the Base64 of user:password in UTF-8. For user a and password b,
        /// the bytes 61 3A 62 give "Basic YTpi". The parameters are ignored.
        /// </summary>
        private string EncodeAsBasic(string user, string password, Dictionary<string, string> parameters)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(string.Format("{0}:{1}", user, password));
            return string.Format("Basic {0}", System.Convert.ToBase64String(bytes));
        }

        /// <summary>
        /// Needs realm and nonce entries in parameters, otherwise the indexer throws
        /// KeyNotFoundException. It hashes user:realm:password and Method:uri=Url separately, then
        /// joins the first hash, the nonce bytes and the second hash in that order. It hashes the
        /// join and returns those 16 bytes decoded as UTF-8 text.
        /// </summary>
        private string EncodeAsDigest(string user, string password, Dictionary<string, string> parameters)
        {
            MD5 md5 = MD5.Create();
            byte[] ha1 = md5.ComputeHash(Encoding.UTF8.GetBytes(string.Format("{0}:{1}:{2}", user, parameters["realm"], password)));
            byte[] ha2 = md5.ComputeHash(Encoding.UTF8.GetBytes(string.Format("{0}:uri={1}", Method, Url)));

            byte[] nonce = Encoding.UTF8.GetBytes(parameters["nonce"]);

            byte[] hashed = new byte[ha1.Length + ha2.Length + nonce.Length];

            ha1.CopyTo(hashed, 0);
            nonce.CopyTo(hashed, ha1.Length);
            ha2.CopyTo(hashed, ha1.Length + nonce.Length);

            byte[] combined = md5.ComputeHash(hashed);

            md5.Dispose();
            return Encoding.UTF8.GetString(combined);
        }

        /// <summary>
        /// Repeats the stored callback and body without chunking; the new request picks up any
        /// header just added to _headerData.
        /// </summary>
        private void Resend(HttpWebResponse response)
        {
            if (_retryCount > 1)
            {
                throw new WebException("Unable to Retry request.", null, WebExceptionStatus.UnknownError, response);
            }

            _retryCount++;
            Send(_callback, _body, false);
        }

        /// <summary>
        /// Holds the schemes and parameters of a WWW-Authenticate or Proxy-Authenticate header; the
        /// sample inside Parse shows the input shape.
        /// </summary>
        private class AuthenticateHeaderParser
        {
            public string[] Schemes
            {
                get;
                private set;
            }

            public Dictionary<string, string> Parameters
            {
                get;
                private set;
            }

            public static AuthenticateHeaderParser Parse(string header)
            {
                /* "Basic realm=\"DesktopADC\", Basic realm=\"DesktopADCProxy\"" */

                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("(\\w+) (?:\\w+=\\w+|\"\\w+\",?)*");
                System.Text.RegularExpressions.Match match = regex.Match(header);

                while (match.Success)
                {
                    foreach (var item in match.Groups)
                    {
                    }

                    match = match.NextMatch();
                }

                return null;
            }
        }

        /// <summary>
        /// Every public Send overload ends here. Chunking together with a ContentLength throws
        /// ArgumentException, which the outer catch turns into a null response passed to the
        /// callback.
        /// </summary>
        public void Send(ReceiveResponse callback, GetBody body, bool chunked = false)
        {
            try
            {
                if (ContentLength != null)
                {
                    if (chunked)
                    {
                        throw new ArgumentException("Chunking data is not compatible with setting a ContentLength.");
                    }
                }

                // WebRequest.Create yields a non-HTTP request for schemes such as file, which the
                // as-cast turns into null. A null or malformed Url throws and lands in the outer
                // catch.
                var request = WebRequest.Create(Url) as HttpWebRequest;
                if (request == null)
                {
                    throw new WebException(string.Format("Unable to Create WebService request with Url = {0}", Url));
                }

                // Mono's HttpWebRequest sends some bodies (PROPFIND) without a Content-Length, and the
                // server then reads none: the body is written to memory first and sent with its length.
                byte[] bufferedBody = null;
                // Applies only when neither chunking nor an explicit length is in use. The
                // original body writer runs once here and is replaced by one that replays the same
                // bytes; that replacement is what _body keeps for Resend.
                if (body != null && !chunked && ContentLength == null)
                {
                    var buffer = new MemoryStream();
                    body(buffer);
                    bufferedBody = buffer.ToArray();
                    body = stream => stream.Write(bufferedBody, 0, bufferedBody.Length);
                }

                _callback = callback;
                _body = body;

                request.Method = Method;
                request.AllowAutoRedirect = FollowRedirects;
                // A fresh container per request: cookies set by the response reach the caller only
                // through _cookieUpdate, never through _cookies.
                request.CookieContainer = new CookieContainer();

                lock (_cookies.SyncRoot)
                {
                    if (_cookies.Count > 0)
                    {
                        request.CookieContainer.Add(_cookies);
                    }
                }

                request.Headers = new WebHeaderCollection();
                if (Headers.Count > 0)
                {
                    foreach (KeyValuePair<string, string> header in _headerData)
                    {
                        request.Headers.Add(header.Key, header.Value);
                    }
                }

                request.UserAgent = _userAgent;

                // Length precedence is chunked, then the explicit ContentLength, then the buffered
                // size. For example, a string body "abc" buffers to 3 bytes and sends
                // Content-Length 3; with no body, no length is set.
                if (chunked)
                {
                    request.SendChunked = true;
                }
                else if (ContentLength != null)
                {
                    request.ContentLength = ContentLength.Value;
                }
                else if (bufferedBody != null)
                {
                    request.ContentLength = bufferedBody.Length;
                }

                // Synchronous path: the body is written and its stream closed before the response
                // is requested, and ContentType gets a default when unset. Each outcome below
                // reaches the callback once, through HandleWebResponseAndLog.
                if (!Async)
                {
                    if (body != null)
                    {
                        request.ContentType = ContentType ?? "application\\octet-stream";
                        Stream requestStream = request.GetRequestStream();
                        body(requestStream);
                        requestStream.Close();
                    }

                    try
                    {
                        var response = SendSyncInternal(request);
                        var webResponse = new WebServiceCallResponse(response);
                        HandleWebResponseAndLog(callback, webResponse);
                    }
                    catch (WebException ex)
                    {
                        Agent.Logger.ErrorFormat("WebException: Message: {0} Status: {1}. Method: {2} RequestUri: {3}", 
                            ex.Message, ex.Status, request.Method, request.RequestUri);
                        // The WebException may carry an error reply such as a 404, which becomes
                        // the wrapped response's status and body.
                        WebServiceCallResponse webResponse = new WebServiceCallResponse(ex);
                        HandleWebResponseAndLog(callback, webResponse);
                    }
                    catch (Exception ex)
                    {
                        Agent.Logger.Error("Exception in WebServiceRequest.Send", ex);
                        // Non-web failures, such as a throw while wrapping the response, reach the
                        // callback as null.
                        HandleWebResponseAndLog(callback, null);
                    }
                }
                else
                {
                    // Asynchronous path: the body is written inside the request-stream callback,
                    // and only then is the response requested, so the two Begin calls run in
                    // sequence.
                    if (body != null)
                    {
                        request.ContentType = ContentType ?? "application\\octet-stream";
                        request.BeginGetRequestStream(
                            (IAsyncResult asyncResult) =>
                            {
                                try
                                {
                                    Stream requestStream = request.EndGetRequestStream(asyncResult);
                                    body(requestStream);
                                    requestStream.Close();
                                    SendAsyncInternal(callback, request);
                                }
                                catch (WebException ex)
                                {
                                    Agent.Logger.ErrorFormat("WebException: Message: {0} Status: {1}. Method: {2} RequestUri: {3}",
                                        ex.Message, ex.Status, request.Method, request.RequestUri);
                                    WebServiceCallResponse webResponse = new WebServiceCallResponse(ex);
                                    HandleWebResponseAndLog(callback, webResponse);
                                }
                                catch (Exception ex)
                                {
                                    Agent.Logger.Error("Exception in WebServiceRequest.Send", ex);
                                    HandleWebResponseAndLog(callback, null);
                                }
                            }
                      , this);
                    }
                    else
                    {
                        // No body, so the response is requested straight away.
                        SendAsyncInternal(callback, request);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures while setting up or starting the request reach the callback as null
                // through HandleWebResponse directly. An exception the callback throws here
                // therefore propagates to the caller of Send.
                Agent.Logger.Error("Exception in WebServiceRequest.Send", ex);
                HandleWebResponse(callback, null);
            }
        }

        /// <summary>
        /// Produces the product token and core version, then in parentheses: os:major.minor:arch,
        /// an optional segment from the Office fields (name:major.minor.build.revision:arch), and
        /// .Net followed by the CLR major.minor, a colon and the full CLR
        /// major.minor.build.revision. The Office segment appears only when OfficeProduct is
        /// non-empty.
        /// </summary>
        private static string BuildUserAgentString()
        {
            string coreVersion = CommonUtils.CoreVersionInfo();
            StringBuilder builder = new StringBuilder();

            builder.Append(string.Format("DesktopADC/{0} (", coreVersion));
            builder.Append(VersionInfo.OperatingSystemName);
            builder.Append(":");
            builder.AppendFormat("{0}.", VersionInfo.OperatingSystemMajorVersion);
            builder.AppendFormat("{0}:", VersionInfo.OperatingSystemMinorVersion);
            builder.Append(VersionInfo.ProcessorArchitecture);

            if (!string.IsNullOrEmpty(VersionInfo.OfficeProduct))
            {
                builder.Append(";");
                builder.Append(VersionInfo.OfficeProduct);
                builder.Append(":");
                builder.AppendFormat("{0}.", VersionInfo.OfficeMajorVersion);
                builder.AppendFormat("{0}.", VersionInfo.OfficeMinorVersion);
                builder.AppendFormat("{0}.", VersionInfo.OfficeBuildVersion);
                builder.AppendFormat("{0}", VersionInfo.OfficeRevisionVersion);
                builder.Append(":");
                builder.Append(VersionInfo.OfficeArchitecture);
            }

            builder.Append(";.Net");
            builder.AppendFormat("{0}.", VersionInfo.ClrMajorVersion);
            builder.AppendFormat("{0}", VersionInfo.ClrMinorVersion);
            builder.Append(":");
            builder.AppendFormat("{0}.", VersionInfo.ClrMajorVersion);
            builder.AppendFormat("{0}.", VersionInfo.ClrMinorVersion);
            builder.AppendFormat("{0}.", VersionInfo.ClrBuildVersion);
            builder.AppendFormat("{0})", VersionInfo.ClrRevisionVersion);

            return builder.ToString();
        }
    }
}
