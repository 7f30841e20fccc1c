/*
 * Sends JSON request bodies over HTTP and reads typed responses through Serializer. Bodies of 400
 * and 403 replies are returned as normal responses, and every other failure is wrapped in
 * OnePassException. A separate static helper polls an XML status URL with retries;
 * RequestProcessorV1 uses it before multiple signons.
 */
using System;
using System.Net;
using System.IO;
using CyvaVio.DesktopCosi.Exceptions;
using System.Threading;
using System.Xml;

namespace CyvaVio.DesktopCosi.Helpers
{
    internal class WebRequestHelper : IWebRequestHelper
    {
        TResponse IWebRequestHelper.SendRequestWithBody<TRequest, TResponse>(Uri uri, TRequest request, string method)
        {
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(uri);
            webRequest.ContentType = "application/json; charset=UTF-8";
            webRequest.Method = method;

            // A body is written only for a non-null request. The request stream is closed before
            // GetResponse so the body is complete when the request is sent.
            if (request != null)
            {
                byte[] requestBytes = Serializer.Serialize(request);
                using (Stream requestStream = webRequest.GetRequestStream())
                {
                    requestStream.Write(requestBytes, 0, requestBytes.Length);
                }
            }

            try
            {
                WebResponse webResponse = webRequest.GetResponse();
                using (Stream responseStream = webResponse.GetResponseStream())
                {
                    return Serializer.Deserialize<TResponse>(responseStream);
                }
            }
            catch (WebException webException)
            {
                // If the request type did not have a response body defined, or the web response is not a bad-request (400)
                // or forbidden (403) an exception has occured.
                var httpErrorResponseStream = webException.Response as HttpWebResponse;
                // The service reports errors in 400 and 403 bodies, so those are read into
                // TResponse for the caller. A failure with no HTTP response or with any other
                // status becomes OnePassException.
                if (httpErrorResponseStream != null
                    && (httpErrorResponseStream.StatusCode == HttpStatusCode.BadRequest
                            || httpErrorResponseStream.StatusCode == HttpStatusCode.Forbidden))
                {
                    using (Stream responseStream = webException.Response.GetResponseStream())
                    {
                        return Serializer.Deserialize<TResponse>(responseStream);
                    }
                }

                throw new OnePassException("Error sending request to OnePass: ", webException);
            }
        }

        /// <summary>
        /// Returns true only when /status/result has the text OK in any letter case. Example with
        /// the defaults: up to five attempts and four 1000 ms waits, then false. Every exception
        /// counts as a failed attempt.
        /// </summary>
        public static bool IsServerAvailable(string statusCheckUrl, int retry = 5, int delay = 1000)
        {
            var webClient = new WebClient();
            while (retry-- > 0)
            {
                try
                {
                    using (var stream = webClient.OpenRead(statusCheckUrl))
                    {
                        var document = new XmlDocument();
                        // With no resolver, external resources named in the status document are
                        // not fetched while it loads.
                        document.XmlResolver = null;
                        document.Load(stream);
                        var resultNode = document.SelectSingleNode("/status/result");
                        if (resultNode != null && string.Equals(resultNode.InnerText, "OK", StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }
                }
                catch
                {
                    // ignore all exceptions
                }

                // No wait after the final attempt, so a failure returns at once.
                if (retry != 0)
                {
                    Thread.Sleep(delay);
                }
            }

            return false;
        }
    }
}
