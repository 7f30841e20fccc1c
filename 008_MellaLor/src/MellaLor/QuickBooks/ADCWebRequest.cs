/*
 * Builds one HTTP request from its settable properties and delivers the reply to a ReceiveResponse
 * callback, either blocking or not depending on Async. Each public Send overload wraps its payload
 * (a string, a stream, a serialized object or nothing) in a GetBody writer and funnels into the
 * three-argument Send. That Send configures an HttpWebRequest, writes the body, and gets the
 * response through SendSyncInternal or SendAsyncInternal. Results reach the caller through
 * HandleWebResponse, which notifies the status listener, runs the callback and then disposes the
 * HTTP response. The pending callback is kept in _callback and cleared just before it runs, so a
 * failure does not report twice.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using log4net;

namespace MellaLor.QuickBooks
{
    /// <summary>
    /// Extendable web request to encode messages and call back on completion.
    /// </summary>
    internal class ADCWebRequest : IADCWebRequest
    {
        #region Properties
        
        // Used for response callback
        public delegate void ResponseNotifier(HttpStatusCode statusCode);
        
        // Url to target
        public String Url { get; set; }

        // Method Type
        public String Method { get; set; }
        
        // Data Format
        public String ContentType { get; set; }

        // Process Redirect requests automatically
        public bool FollowRedirects { get; set; }
        
        // Username for Authentication
        public String UserName { get; set; }

        // Password for Authentication
        public String Password { get; set; }

        // Username for Proxy Authentication
        public String ProxyUserName { get; set; }

        // Password for Proxy Authentication
        public String ProxyPassword { get; set; }

        // Data length
        public long? ContentLength { get; set; }

        // Process authentication automatically
        public bool ProcessAuthentication { get; set; }

        // Request should be executed asynchronously.
        public bool Async { get; set; }

        // Logger to use for this request object.
        public static ILog Logger { get; private set; }
        
        // Collection of Http cookies
        public CookieCollection Cookies
        {
            get
            {
                return _cookies;
            }
            // Assigning merges the given cookies into the existing collection instead of replacing
            // it, and null is ignored. The getter hands out the live collection, so callers can
            // also add to it directly.
            set
            {
                if (value == null)
                {
                    return;
                }
                foreach (Cookie cookie in value)
                {
                    _cookies.Add(cookie);
                }
            }
        }

        // Collection of Http headers
        public Dictionary<string, string> Headers
        {
            get
            {
                return _headerData;
            }
            // Assigning copies each pair into the existing dictionary. Dictionary.Add throws
            // ArgumentException for a key already present, so setting a header name twice fails
            // rather than overwriting. Null is ignored.
            set
            {
                if (value == null)
                {
                    return;
                }
                foreach (var headerItem in value)
                {
                    _headerData.Add(headerItem.Key, headerItem.Value);
                }
            }
        }

        #endregion

        #region Extra Support Routines
        
        /// <summary>
        /// Writes a string of data to the stream encoded in UTF8 and closes the stream.
        /// This method is provided for convenience to call the Send method without
        /// verbosity.
        /// </summary>
        private static void Encode(string data, Stream stream)
        {
            // Convert the incoming data to UTF8 bytes for transmission
            var bytesRequired = Encoding.UTF8.GetEncoder().GetByteCount(data.ToCharArray(), 0, data.Length, true);
            // The buffer is sized exactly from a flushed byte count, e.g. "aé" needs 3 bytes: one
            // for 'a' and two for 'é'.
            var outputBytes = new byte[bytesRequired];
            int charsUsed, bytesUsed;
            bool completed;
         
            // A fresh encoder is used with flush set, so no partial-character state carries over
            // from the counting call.
            Encoding.UTF8.GetEncoder().Convert(data.ToCharArray(),0,data.Length,outputBytes,0,bytesRequired,true, out charsUsed, out bytesUsed, out completed);

            if (completed)
            {
                stream.Write(outputBytes, 0, outputBytes.Length);
            }
            
            // The stream is closed here whether or not bytes were written, so a string body ends
            // the request stream itself.
            stream.Close();
        }
        
        #endregion

        #region Constructor
        /// <summary>
        /// Construct a web request with the given logger and optional callbacks
        /// </summary>
        public ADCWebRequest(ILog logger, ResponseNotifier notifier = null, CookieUpdate cookieUpdate = null)
        {
            _headerData = new Dictionary<string, string>();
            _cookies = new CookieCollection();
            FollowRedirects = false;
            ProcessAuthentication = false;
            Method = WebRequestMethods.Http.Get;
            Async = false;
            // Logger is static, so each construction replaces the logger used by every instance,
            // including ones whose requests are still in flight.
            Logger = logger;
            // Both callbacks are optional: a null notifier skips status notification and a null
            // cookieUpdate skips cookie reporting.
            _notifier = notifier;
            _cookieUpdate = cookieUpdate;
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// AuthorizationSchemeSupported lower-cases incoming scheme names before comparing them
        /// with these entries, so the entries must stay lower case.
        /// </summary>
        private static readonly String[] _authorizationSchemes = new[] { "basic", "digest" };
        private static readonly String _userAgent = BuildUserAgentString();
        private CookieCollection _cookies;
        private Dictionary<string, string> _headerData;
        private CookieUpdate _cookieUpdate;
        /// <summary>
        /// _callback and _body belong to the instance, not to one call. A second Send overwrites
        /// them. The asynchronous body path reads _callback only once the request stream is ready,
        /// so it reports to whichever callback is stored at that moment.
        /// </summary>
        private ReceiveResponse _callback;
        private GetBody _body;
        private readonly ResponseNotifier _notifier;
        /// <summary>
        /// Counts resends made by Resend; it starts at zero and only increases.
        /// </summary>
        private int _retryCount;
        #endregion

        #region Send With Object Extensions
        public void Send(ReceiveResponse callback, string body)
        {
            // The string goes out as UTF-8 through Encode, which also closes the request stream.
            Send(callback, delegate(Stream stream)
                               {
                                   Encode(body, stream);
                               });
        }
        public void Send(ReceiveResponse callback, Stream body)
        {
            // CopyTo reads from the source stream's current position to its end and leaves the
            // source open, so the caller still owns and disposes it.
            Send(callback, delegate(Stream stream) { body.CopyTo(stream); });
        }
        public void Send(ReceiveResponse callback)
        {
            // The cast selects the GetBody overload; a null body opens no request stream and
            // leaves ContentType unset.
            Send(callback, (GetBody) null);
        }
        public void SendObject<T>(ReceiveResponse callback, T body, string key = null) where T : new()
        {
            Send(callback, delegate(Stream stream)
                               {
                                   Stream data = null;
                                   // The serializer returns its output through the out parameter,
                                   // which is then copied into the request stream; key is passed
                                   // to it unchanged.
                                   new XMLObjectSerializer().Serialize(body, key, null, out data);
                                   data.CopyTo(stream);
                               });
        }

        #endregion

        #region Synchronous Send
        /// <summary>
        /// Synchronously Send the web request with a string payload
        /// </summary>
        public WebServiceCallResponse Send(String body)
        {
            return Send(delegate(Stream stream)
                            {
                                Encode(body, stream);
                            }, false);
        }

        /// <summary>
        /// Synchronously Send the web request with a stream payload
        /// </summary>
        public WebServiceCallResponse Send(Stream body)
        {
            // body.CopyTo as a method group fits the GetBody delegate directly and, like the
            // callback form, copies from the stream's current position.
            return Send(body.CopyTo, false);
        }

        /// <summary>
        /// Synchronously Send the web request with no payload
        /// </summary>
        public WebServiceCallResponse Send()
        {
            return Send((GetBody) null, false);
        }

        /// <summary>
        /// Synchronously send the web service request with an object
        /// </summary>
        public WebServiceCallResponse SendObject<T>(T body, string key = null) where T : new()
        {
            // Same serialization as the callback form of SendObject, but run through the blocking
            // Send so the response is returned.
            return Send(delegate(Stream stream)
                            {
                                Stream data = null;
                                new XMLObjectSerializer().Serialize(body, key, null, out data);
                                data.CopyTo(stream);
                            }, false);
        }

        /// <summary>
        /// Synchronously Send the web service request.
        /// </summary>
        private WebServiceCallResponse Send(GetBody toBody, bool chunked = false)
        {
            WebServiceCallResponse syncResponse = null;
            // Forcing Async to false makes the callback below run before Send returns, so
            // syncResponse is filled by the time it is read. The property stays false for later
            // sends on this instance.
            Async = false;
            Send((WebServiceCallResponse response) =>
            {
                // The response is sealed before it is stored because HandleWebResponse disposes
                // the underlying HTTP response after the callback returns; a failure gives null.
                if (response != null)
                {
                    response.SealResponse();
                }
                syncResponse = response;
            }, toBody, chunked);
            // Null when a failure prevented any response object from being built.
            return syncResponse;
        }
        #endregion

        #region Send
        /// <summary>
        /// Send the web service request, synchronously or asynchronously depending on Async.
        /// </summary>
        public void Send(ReceiveResponse callback, GetBody body, bool chunked = false)
        {
            try
            {
                // SendChunked and a fixed length cannot be combined, e.g. ContentLength 10 with
                // chunked true throws here. The outer catch then reports the error to a stored
                // callback or rethrows it.
                if (ContentLength.HasValue && chunked)
                {
                    throw new ArgumentException("Chunking data is not compatible with setting a ContentLength.");
                }

                // WebRequest.Create returns other request types for non-HTTP schemes such as
                // file:. The as-cast turns those into null, and the check rejects them.
                var request = System.Net.WebRequest.Create(Url) as HttpWebRequest;
                if (request == null)
                {
                    throw new WebException(string.Format("Unable to Create WebService request with Url = {0}", Url));
                }

                // Stored so the failure paths and the asynchronous body callback can still reach
                // them after this frame returns.
                _callback = callback;
                _body = body;
                request.Method = Method;
                request.AllowAutoRedirect = FollowRedirects;
                // HttpWebResponse.Cookies is only filled when the request has a CookieContainer,
                // and cookieUpdate relies on that. A new container per request means only the
                // Cookies property carries cookies from one request to the next.
                request.CookieContainer = new CookieContainer();
                if (Cookies.Count > 0)
                {
                    request.CookieContainer.Add(Cookies);
                }

                // Replacing the collection starts from an empty set of headers, so only the stored
                // pairs and the properties set below go out.
                request.Headers = new WebHeaderCollection();
                if (Headers.Count > 0)
                {
                    foreach (var headerItem in _headerData)
                    {
                        request.Headers.Add(headerItem.Key, headerItem.Value);
                    }
                }

                // The user agent string is rebuilt for every request from the current version
                // information.
                request.UserAgent = BuildUserAgentString();
                if (chunked)
                {
                    request.SendChunked = true;
                }
                else if (ContentLength.HasValue)
                {
                    request.ContentLength = ContentLength.Value;
                }

                if (!Async)
                {
                    if (body != null)
                    {
                        // Request properties must be set before GetRequestStream, because
                        // HttpWebRequest rejects changes once the request has started. A body
                        // without a ContentType is sent as application/octet-stream.
                        request.ContentType = ContentType ?? "application/octet-stream";
                        var requestStream = request.GetRequestStream();
                        body(requestStream);
                        // Closing the request stream completes the upload before the response is
                        // requested.
                        requestStream.Close();
                    }

                    WebServiceCallResponse webResponse = null;
                    try
                    {
                        // SendSyncInternal catches WebException itself and returns the error's
                        // response, so HTTP error statuses usually arrive here as ordinary
                        // responses.
                        var httpResponse = SendSyncInternal(request);
                        webResponse = new WebServiceCallResponse(httpResponse);
                    }
                    catch (WebException ex)
                    {
                        var httpResponse = ex.Response as HttpWebResponse;
                        Logger.ErrorFormat("WebException: Message: {0} Status: {1}. Method: {2} RequestUri: {3}", ex.Message, ex.Status, request.Method, request.RequestUri);
                        webResponse = new WebServiceCallResponse(httpResponse, ex);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Unspecified exception.", ex);
                        // Any other failure is reported to the callback as a null response.
                        webResponse = null;
                    }
                    finally
                    {
                        if (_callback != null)
                        {
                            // The callback is cleared before it runs. If it or HandleWebResponse
                            // throws, the outer catch then finds no pending callback and rethrows,
                            // instead of calling the callback a second time with null.
                            var pendingCallback = _callback;
                            _callback = null;
                            HandleWebResponse(pendingCallback, webResponse);
                        }
                    }
                    // By this point in blocking mode, the response has already been delivered and
                    // disposed.
                    return;
                }

                if (body != null)
                {
                    request.ContentType = ContentType ?? "application/octet-stream";
                    // With a body in asynchronous mode, the upload and the response request both
                    // happen in completion callbacks, so Send returns before either finishes.
                    request.BeginGetRequestStream(asyncResult =>
                    {
                        WebServiceCallResponse asyncResponse = null;
                        var responsePending = false;
                        try
                        {
                            var requestStream = request.EndGetRequestStream(asyncResult);
                            body(requestStream);
                            requestStream.Close();
                            SendAsyncInternal(_callback, request);
                            // This is set only after the response request has started, so the
                            // finally below reports solely when the upload step failed. From here
                            // on, SendAsyncInternal owns reporting.
                            responsePending = true;
                        }
                        catch (WebException ex)
                        {
                            var httpResponse = ex.Response as HttpWebResponse;
                            Logger.ErrorFormat("WebException: Message: {0} Status: {1}. Method: {2} RequestUri: {3}", ex.Message, ex.Status, request.Method, request.RequestUri);
                            asyncResponse = new WebServiceCallResponse(httpResponse, ex);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Unspecified exception.", ex);
                            asyncResponse = null;
                        }
                        finally
                        {
                            // A failed upload reaches the stored callback exactly once, with a
                            // wrapped error or with null.
                            if (!responsePending && _callback != null)
                            {
                                var failedCallback = _callback;
                                _callback = null;
                                HandleWebResponse(failedCallback, asyncResponse);
                            }
                        }
                    }, this);
                }
                else
                {
                    // Without a body, no request stream is opened and ContentType is not set.
                    SendAsyncInternal(callback, request);
                }
            }
            catch (Exception)
            {
                // Any exception escaping the setup above lands here. With a stored callback it
                // becomes a null response; otherwise it propagates to the caller of Send.
                if (_callback != null)
                {
                    var errorCallback = _callback;
                    _callback = null;
                    HandleWebResponse(errorCallback, null);
                }
                else
                {
                    throw;
                }
            }
        }
        #endregion

        #region Internal Helpers

        /// <summary>
        /// Get the response for the request, reporting cookies on success.
        /// </summary>
        private HttpWebResponse SendSyncInternal(HttpWebRequest request)
        {
            HttpWebResponse response;
            try
            {
                response = request.GetResponse() as HttpWebResponse;
                // Cookies are reported only when GetResponse succeeds; an error response's cookies
                // are not passed on.
                if (_cookieUpdate != null && response != null)
                {
                    _cookieUpdate(response.Cookies);
                }
            }
            catch (WebException ex)
            {
                Logger.ErrorFormat("WebException: Message: {0} Status: {1}. Method: {2} RequestUri: {3}", ex.Message, ex.Status, request.Method, request.RequestUri);
                // WebException.Response holds the server's reply for protocol errors such as 404,
                // and is null when no reply arrived, e.g. a failed connection.
                response = ex.Response as HttpWebResponse;
            }
            return response;
        }

        /// <summary>
        /// Begin getting the response for the request and hand it to the callback on completion.
        /// </summary>
        private void SendAsyncInternal(ReceiveResponse callback, HttpWebRequest request)
        {
            request.BeginGetResponse(asyncResult =>
            {
                WebServiceCallResponse webResponse = null;
                try
                {
                    // EndGetResponse raises, on this completion thread, any failure of the
                    // asynchronous request.
                    var httpResponse = request.EndGetResponse(asyncResult) as HttpWebResponse;
                    webResponse = new WebServiceCallResponse(httpResponse);
                    if (_cookieUpdate != null)
                    {
                        _cookieUpdate(webResponse.Cookies);
                    }
                }
                catch (WebException ex)
                {
                    Logger.ErrorFormat("WebException: Message: {0} Status: {1}. Method: {2} RequestUri: {3}", ex.Message, ex.Status, request.Method, request.RequestUri);
                    var httpResponse = ex.Response as HttpWebResponse;
                    webResponse = new WebServiceCallResponse(httpResponse, ex);
                }
                finally
                {
                    // Runs however the try ended, so the callback hears once per completion: a
                    // response, a wrapped error, or null if some other exception cut the try
                    // short.
                    HandleWebResponse(callback, webResponse);
                }
            }, this);
        }

        /// <summary>
        /// Notify listeners of the response and release it afterwards.
        /// </summary>
        private void HandleWebResponse(ReceiveResponse callback, WebServiceCallResponse webResponse)
        {
            // A null response carries no authentication state, so it is not checked here.
            if (ProcessAuthentication && webResponse != null && webResponse.IsAuthenticationRequired)
            {
                // This is thrown before the notifier and the callback run, so neither hears about
                // such a response when ProcessAuthentication is on.
                throw new NotSupportedException("Proxy and Web Authentication is not implemented.");
            }

            try
            {
                // The status listener hears first, then the callback. A null response skips the
                // listener but still reaches the callback.
                if (_notifier != null && webResponse != null)
                {
                    _notifier(webResponse.StatusCode);
                }
                if (callback != null)
                {
                    callback(webResponse);
                }
            }
            finally
            {
                // The HTTP response is disposed after the callback returns, even if the callback
                // throws. A callback must therefore finish reading any body stream before it
                // returns.
                if (webResponse != null && webResponse.Response != null)
                {
                    ((IDisposable) webResponse.Response).Dispose();
                }
            }
        }

        /// <summary>
        /// Add the authorization header the response asks for and send the request again.
        /// </summary>
        private void RetryWithAuthentication(HttpWebRequest request, HttpWebResponse response)
        {
            if (response.StatusCode == HttpStatusCode.Unauthorized && UserName != null && Password != null)
            {
                var parser = AuthenticateHeaderParser.Parse(response.GetResponseHeader("WWW-Authenticate"));
                var scheme = AuthorizationSchemeSupported(parser.Schemes);
                if (scheme == null)
                {
                    throw new WebException("No Authorization Scheme Is Supported", null, WebExceptionStatus.UnknownError, response);
                }
                _headerData.Add("Authorization", GetAuthorizationHeader(UserName, Password, parser.Parameters, scheme));
            }
            else if (response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired && ProxyUserName != null && ProxyPassword != null)
            {
                var parser = AuthenticateHeaderParser.Parse(response.GetResponseHeader("Proxy-Authenticate"));
                var scheme = AuthorizationSchemeSupported(parser.Schemes);
                if (scheme == null)
                {
                    throw new WebException("No Authorization Scheme Is Supported", null, WebExceptionStatus.UnknownError, response);
                }
                _headerData.Add("Proxy-Authorization", GetAuthorizationHeader(ProxyUserName, ProxyPassword, parser.Parameters, scheme));
            }
            Resend(response);
        }

        /// <summary>
        /// Return the first of the schemes that is supported, or null.
        /// </summary>
        private string AuthorizationSchemeSupported(string[] schemes)
        {
            // Schemes are tried in the order given. Matching ignores case, but the scheme is
            // returned as written, e.g. ["Negotiate", "Digest"] yields "Digest".
            foreach (var scheme in schemes)
            {
                if (_authorizationSchemes.Contains(scheme.ToLowerInvariant()))
                {
                    return scheme;
                }
            }
            return null;
        }

        /// <summary>
        /// Build the authorization header value through the EncodeAs method of the scheme.
        /// </summary>
        private string GetAuthorizationHeader(string userName, string password, Dictionary<string, string> parameters, string scheme)
        {
            var type = GetType();
            foreach (var method in type.GetMethods(BindingFlags.NonPublic))
            {
                if (method.Name == string.Format("EncodeAs{0}", scheme))
                {
                    var arguments = new object[] { userName, password, parameters };
                    return method.Invoke(this, arguments).ToString();
                }
            }
            return null;
        }

        private string EncodeAsBasic(string user, string password, Dictionary<string, string> parameters)
        {
            // Joins user and password with a colon and Base64-encodes the UTF-8 bytes, e.g. user a
            // and password b give "a:b" and "Basic YTpi".
            var credentials = Encoding.UTF8.GetBytes(string.Format("{0}:{1}", user, password));
            return string.Format("Basic {0}", Convert.ToBase64String(credentials));
        }

        private string EncodeAsDigest(string user, string password, Dictionary<string, string> parameters)
        {
            var md5 = MD5.Create();
            var userHash = md5.ComputeHash(Encoding.UTF8.GetBytes(string.Format("{0}:{1}:{2}", user, parameters["realm"], password)));
            var methodHash = md5.ComputeHash(Encoding.UTF8.GetBytes(string.Format("{0}:uri={1}", Method, Url)));
            var nonce = Encoding.UTF8.GetBytes(parameters["nonce"]);
            var combined = new byte[userHash.Length + methodHash.Length + nonce.Length];
            userHash.CopyTo(combined, 0);
            nonce.CopyTo(combined, userHash.Length);
            methodHash.CopyTo(combined, userHash.Length + nonce.Length);
            var digest = md5.ComputeHash(combined);
            md5.Dispose();
            return Encoding.UTF8.GetString(digest);
        }

        /// <summary>
        /// Send the last request again, at most twice.
        /// </summary>
        private void Resend(HttpWebResponse response)
        {
            // _retryCount starts at zero, so the first two calls resend and raise it to 1, then 2;
            // the third call throws.
            if (_retryCount > 1)
            {
                throw new WebException("Unable to Retry request.", null, WebExceptionStatus.UnknownError, response);
            }
            _retryCount++;
            // Resends with the stored callback and payload writer, always unchunked.
            Send(_callback, _body, false);
        }

        /// <summary>
        /// Build and internal User Agent string.
        /// </summary>
        private static String BuildUserAgentString()
        {
            var appVersion = CoreVersionInfo();

            // Create a string that has the format 
            // [#1] : [#2] : [#3 Office] ; [#3 other]
            // [#1] DesktopQBExporter/appVersion
            // [#2] (System.Name : MajorVerssion.MinorVersion : Architecture)
            // [#3 Office] (Product : MajorVersion.MinorVersion.BuildNumber.QfeNumber : Architecture)
            // [#3 Other] (ClrReleaseType : MajorVersion.MinorVersion BuildNumber.QfeNumber
            var userAgent = new StringBuilder();
            // Parts are joined by ':' with no spaces. The optional Office part and the CLR part
            // each start with ';', and the single ')' ends the string. For example, CLR 4.0 with
            // build 30319 and revision 42000 ends it with ";.Net4.0:4.0.30319.42000)".
            userAgent.Append(string.Format("DesktopQBExporter/{0} (", appVersion));

            userAgent.Append(VersionInfo.OperatingSystemName);
            userAgent.Append(":");
            userAgent.AppendFormat("{0}.", VersionInfo.OperatingSystemMajorVersion);
            userAgent.AppendFormat("{0}:", VersionInfo.OperatingSystemMinorVersion);
            userAgent.Append(VersionInfo.ProcessorArchitecture);
            
            // The Office part is left out entirely when no Office product name is reported.
            if(!String.IsNullOrEmpty(VersionInfo.OfficeProduct)) 
            {
                userAgent.Append(";");
                userAgent.Append(VersionInfo.OfficeProduct);
                userAgent.Append(":");
                userAgent.AppendFormat("{0}.", VersionInfo.OfficeMajorVersion);
                userAgent.AppendFormat("{0}.", VersionInfo.OfficeMinorVersion);
                userAgent.AppendFormat("{0}.", VersionInfo.OfficeBuildVersion);
                userAgent.AppendFormat("{0}", VersionInfo.OfficeRevisionVersion);
                userAgent.Append(":");
                userAgent.Append(VersionInfo.OfficeArchitecture);
            }

            userAgent.Append(";.Net");
            userAgent.AppendFormat("{0}.", VersionInfo.ClrMajorVersion);
            userAgent.AppendFormat("{0}", VersionInfo.ClrMinorVersion);
            userAgent.Append(":");
            userAgent.AppendFormat("{0}.", VersionInfo.ClrMajorVersion);
            userAgent.AppendFormat("{0}.", VersionInfo.ClrMinorVersion);
            userAgent.AppendFormat("{0}.", VersionInfo.ClrBuildVersion);
            userAgent.AppendFormat("{0})", VersionInfo.ClrRevisionVersion);
            return userAgent.ToString();
        }

        /// <summary>
        /// Obtain the core version number indicated in the assembly file for this assembly.  
        /// the number must be in wellformed MajorNumber.MinorNumber.BuildNumber.QfeNumber
        /// Any other format will be ignored and 1.0.0.0 will be returned.
        /// </summary>
        public static string CoreVersionInfo()
        {
            // Reads the file version resource of the assembly that contains this code, not its
            // assembly version.
            string executingAssemblyFileVersion = FileVersionInfo
                .GetVersionInfo(Assembly.GetExecutingAssembly().Location)
                .FileVersion;

            Match match = Regex.Match(executingAssemblyFileVersion, @"^\d+.\d+\.\d+\.\d+$");
            if (!match.Success)
            {
                return "1.0.0.0";
            }
            return executingAssemblyFileVersion;
        }
        #endregion

        #region Authenticate Header Parser
        private class AuthenticateHeaderParser
        {
            public string[] Schemes { get; private set; }

            public Dictionary<string, string> Parameters { get; private set; }

            public static AuthenticateHeaderParser Parse(string header)
            {
                var regex = new Regex("(\\w+) (?:\\w+=\\w+|\"\\w+\",?)*");
                var match = regex.Match(header);
                while (match.Success)
                {
                    match = match.NextMatch();
                }
                return null;
            }
        }
        #endregion
    }
}
