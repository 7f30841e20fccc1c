/*
 * Fetches recent matters, categories, calendar items, date-ranged events and calendar attachments
 * over HTTP, and hands calendar uploads and deletes to separate helpers. Each fetch builds a call
 * from CreateWebServiceCall, sets its method, URL and sometimes headers, sends it with a callback,
 * and returns its Deferred at once; the callback settles that Deferred later. In the callbacks, a
 * connectivity failure or non-OK status is logged, 401 goes to errbacks as a
 * WebServiceCallException, and other failures go to callbacks with a fallback response carrying
 * the status code. Exceptions raised while building or sending a call go to errbacks, while
 * exceptions thrown inside a callback are logged and turned into a fallback callback result.
 */
using System;
using System.Collections.Generic;
using System.Net;
using MellaLor.Utilities;
using CyvaVio.Desktop.Agent;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.ADC.Calendars;
using MellaLor.Utilities.ElvoLix.Calendar;

namespace MellaLor.JabberAgentService.ADC
{
    public partial class ADCProductConnection : IADCResourceProvider
    {
        #region IADCResourceProvider Members

        /// <summary>
        /// Appends an optional count query to the resolved resource URI; for example Count 5 gives
        /// "...?count=5", while Count 0 or a negative count sends the bare URI.
        /// </summary>
        public Deferred<MattersResponse> GetRecentMatters(RecentMattersRequest request)
        {
            // The Deferred is returned before the server answers; only the Send callback below
            // completes it, unless setting up or sending the call throws.
            Deferred<MattersResponse> deferred = new Deferred<MattersResponse>();
            try
            {
                var count = "";
                if (request.Count > 0)
                {
                    count = string.Format("?count={0}", request.Count);
                }

                var wsc = CreateWebServiceCall();
                wsc.Method = "GET";
                wsc.Url = string.Format("{0}{1}", ResourceToUri(request.ResourcePath).AbsoluteUri, count);
                wsc.Send((response) =>
                {
                    // Any status other than 200 takes this branch, including other 2xx codes such
                    // as 204, so only an exact OK reaches the parser.
                    if (response.ConnectivityFailure != WebServiceCallResponse.ConnectivityFailureCodes.None ||
                        response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        Agent.Logger.ErrorFormat("Error getting Recent Matters: {0}", response.StatusMessage);
                        var recentMatters = new MatterList() {StatusCode = response.StatusCode};
                        // Unauthorized is the only status turned into an errback, so callers can
                        // tell an authentication failure apart from other HTTP errors.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            deferred.DoErrbacks(new DeferredError<MattersResponse>(
                                new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetRecentMatters"),
                                    response)));
                            return;
                        }
                        // Every other failure resolves successfully with an empty MatterList, so
                        // callers must inspect StatusCode rather than wait for an errback.
                        deferred.DoCallbacks(
                            new DeferredResult<MattersResponse>(new MattersResponse() { Matters = recentMatters, StatusCode = response.StatusCode }));
                        return;
                    }

                    try
                    {
                        // RecentMatterProcessing parses the body, with request.Client passed
                        // along; its result is forwarded as is.
                        var mattersResponse = RecentMatterProcessing(response, request.Client);
                        deferred.DoCallbacks(new DeferredResult<MattersResponse>(mattersResponse));
                    }
                    catch (Exception ex)
                    {
                        // A parse failure is reported as an empty list with status OK, so the
                        // caller sees a successful request that returned no matters.
                        Agent.Logger.Error("Error getting Recent Matters: {0}", ex);
                        var recentMatters = new MatterList{ StatusCode = response.StatusCode };
                        deferred.DoCallbacks(new DeferredResult<MattersResponse>(new MattersResponse() { Matters = recentMatters, StatusCode = response.StatusCode }));
                    }
                });
            }
            catch (Exception ex)
            {
                // Failures while resolving the URI or sending land here and go to errbacks, unlike
                // failures reported inside the callback.
                Agent.Logger.Error("Error getting Recent Matters: {0}", ex);
                deferred.DoErrbacks(new DeferredError<MattersResponse>(ex));
            }


            return deferred;

        }

        /// <summary>
        /// Follows the same pattern as GetRecentMatters, without a count query and with the
        /// resolved URI trimmed.
        /// </summary>
        public Deferred<CategoriesDavResponse> GetCategories(CategoriesDavRequest request)
        {
            Deferred<CategoriesDavResponse> deferred = new Deferred<CategoriesDavResponse>();
            try
            {
                var wsc = CreateWebServiceCall();
                wsc.Method = "GET";
                wsc.Url = ResourceToUri(request.ResourcePath).AbsoluteUri.Trim();
                wsc.Send((response) =>
                {
                    if (response.ConnectivityFailure != WebServiceCallResponse.ConnectivityFailureCodes.None ||
                        response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        Agent.Logger.ErrorFormat("Error getting Categories: {0}", response.StatusMessage);
                        var recentMatters = new CategoriesDavList() {StatusCode = response.StatusCode};
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            deferred.DoErrbacks(new DeferredError<CategoriesDavResponse>(
                                new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetRecentMatters"),
                                    response)));
                            return;
                        }
                        // Non-401 failures resolve with an empty CategoriesDavList that carries
                        // the status code.
                        deferred.DoCallbacks(
                            new DeferredResult<CategoriesDavResponse>(new CategoriesDavResponse() { Categories = recentMatters, StatusCode = response.StatusCode }));
                        return;
                    }
                    try
                    {
                        var categoriesResponse = CategoriesDavProcessing(response);
                        deferred.DoCallbacks(new DeferredResult<CategoriesDavResponse>(categoriesResponse));

                    }
                    catch (Exception ex)
                    {
                        Agent.Logger.Error("Error getting Categories.", ex);
                        // Categories is not assigned in this fallback, unlike the non-OK branch
                        // above, so the caller gets only the status code.
                        deferred.DoCallbacks(new DeferredResult<CategoriesDavResponse>(new CategoriesDavResponse() { StatusCode = response.StatusCode }));
                    }
                });
            }
            catch (Exception ex)
            {
                Agent.Logger.Error("Error getting Categories.", ex);
                deferred.DoErrbacks(new DeferredError<CategoriesDavResponse>(ex));
            }
            return deferred;
        }

        /// <summary>
        /// Passes the CreateWebServiceCall method group itself, so the upload helper creates its
        /// own calls.
        /// </summary>
        public Deferred<CalDavSendResponse> SendCalDavItem(CalDavSendRequest internalRequest)
        {
            return ADCCalDavItemUpload.StartUpload(CreateWebServiceCall, internalRequest);
        }

        /// <summary>
        /// The delete helper takes the request first and the call factory second, the reverse of
        /// the upload helper's order.
        /// </summary>
        public Deferred<bool> DeleteEvents(CalDavFilePaths internalRequest)
        {
            return ADCCalDavItemDelete.StartDelete(internalRequest, CreateWebServiceCall);
        }

        public Deferred<CalDavDownloadAttachmentResponse> DownloadCalDavAttachment(
            CalDavDownloadAttachmentRequest request)
        {
            var internalRequest = request;
            var deferred = new Deferred<CalDavDownloadAttachmentResponse>();
            try
            {
                var wsc = CreateWebServiceCall();
                wsc.Method = "GET";
                // The request URL is used as given, without going through ResourceToUri.
                wsc.Url = internalRequest.URL;

                wsc.Send((response) =>
                {
                    if (response.ConnectivityFailure != WebServiceCallResponse.ConnectivityFailureCodes.None ||
                        response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        Agent.Logger.ErrorFormat("Error getting Calendar attachment: {0}", response.StatusMessage);
                        if(response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            deferred.DoErrbacks(new DeferredError<CalDavDownloadAttachmentResponse>(
                                new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.DownloadCalendarAttachment"), response)));
                            return;
                        }
                        // For non-401 failures the raw body text, the numeric status and the named
                        // pipe are passed on, so the caller receives the server's error body.
                        deferred.DoCallbacks(
                            new DeferredResult<CalDavDownloadAttachmentResponse>(
                                new CalDavDownloadAttachmentResponse(response.GetResponseBodyString(), (int) response.StatusCode, request.NamedPipe)));
                        return;
                    }
                    try
                    {
                        // AttachmentProcessing builds the success response from the body and the
                        // named pipe.
                        var internalResponse = AttachmentProcessing(response, request.NamedPipe);
                        deferred.DoCallbacks(new DeferredResult<CalDavDownloadAttachmentResponse>(internalResponse));

                    }
                    catch (Exception ex)
                    {
                        Agent.Logger.Error("Error getting calendar attachment.", ex);
                        deferred.DoCallbacks(
                            new DeferredResult<CalDavDownloadAttachmentResponse>(
                                new CalDavDownloadAttachmentResponse(response.GetResponseBodyString(), (int) response.StatusCode, request.NamedPipe)));
                    }
                });
            }
            catch (Exception ex)
            {
                Agent.Logger.Error("Error getting calendar attachment.", ex);
                deferred.DoErrbacks(new DeferredError<CalDavDownloadAttachmentResponse>(ex));
            }
            return deferred;
        }


        /// <summary>
        /// ResourcePath is used directly as the URL here, whereas GetRecentMatters and
        /// GetEventsByDate resolve it through ResourceToUri.
        /// </summary>
        public Deferred<CalDavGetResponse> GetCalendarItems(CalDavGetRequest request)
        {
            var internalRequest = request;
            var deferred = new Deferred<CalDavGetResponse>();
            try
            {
                var wsc = CreateWebServiceCall();
                wsc.ContentType = "application/xml";
                wsc.Method = "GET";
                wsc.Url = internalRequest.ResourcePath;
                // Asks the server to include attachment links and sends the Olson time zone id
                // computed when the request is built, so event times come back for that zone.
                wsc.Headers = new Dictionary<string, string>
                {
                    {"X-ATTACHMENT-LINK", "true"},
                    {"UserTimeZone", GetOlsonTimezoneId()},
                };
                wsc.Send((response) =>
                {
                    if (response.ConnectivityFailure != WebServiceCallResponse.ConnectivityFailureCodes.None ||
                        response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        Agent.Logger.ErrorFormat("Error getting Calendar items: {0}", response.StatusMessage);
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            deferred.DoErrbacks(new DeferredError<CalDavGetResponse>(
                                new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetCalendarItems"), response)));
                            return;
                        }
                        deferred.DoCallbacks(
                            new DeferredResult<CalDavGetResponse>(new CalDavGetResponse(response.GetResponseBodyString(), (int) response.StatusCode, request.NamedPipe)));
                        return;
                    }
                    try
                    {
                        // EventProcessing receives the Deferred itself and is expected to settle
                        // it; this callback does not call DoCallbacks on the success path.
                        EventProcessing(response,request.NamedPipe,deferred);
                    }
                    catch (Exception ex)
                    {
                        Agent.Logger.Error("Error getting calendar events.", ex);
                        // If event processing throws, the caller still gets a result holding the
                        // raw body and the status code.
                        deferred.DoCallbacks(
                            new DeferredResult<CalDavGetResponse>(new CalDavGetResponse(response.GetResponseBodyString(), (int) response.StatusCode, request.NamedPipe)));
                    }
                });
            }
            catch (Exception ex)
            {
                Agent.Logger.Error("Error getting calendar events.", ex);
                deferred.DoErrbacks(new DeferredError<CalDavGetResponse>(ex));
            }
            return deferred;
        }
        public Deferred<CalDavEventsByDateResponse> GetEventsByDate(CalDavEventsByDateRequest request)
        {
            Deferred<CalDavEventsByDateResponse> deferred = new Deferred<CalDavEventsByDateResponse>();
            try
            {
                var wsc = CreateWebServiceCall();
                wsc.ContentType = "application/xml";
                wsc.Method = "GET";
                // Builds a range URL such as "<resolved uri>/range?startDate=X&endDate=Y", where X
                // and Y come from string.Format using the default string form of StartDate and
                // EndDate.
                wsc.Url = string.Format("{0}/range?startDate={1}&endDate={2}", ResourceToUri(request.ResourcePath).AbsoluteUri, request.StartDate, request.EndDate);

                wsc.Headers = new Dictionary<string, string>
                {
                    {"X-ATTACHMENT-LINK", "true"},
                    {"UserTimeZone", GetOlsonTimezoneId()},
                };

                wsc.Send((response) =>
                {
                    if (response.ConnectivityFailure != WebServiceCallResponse.ConnectivityFailureCodes.None ||
                        response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        Agent.Logger.ErrorFormat("Error getting Calendar items: {0}", response.StatusMessage);
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            deferred.DoErrbacks(new DeferredError<CalDavEventsByDateResponse>(
                                new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetCalendarItems"), response)));
                            return;
                        }
                        // Unlike the other fetches, this response carries the body stream, the
                        // HttpStatusCode value rather than an int, and the date read by
                        // GetXLastModifiedDate.
                        deferred.DoCallbacks(
                            new DeferredResult<CalDavEventsByDateResponse>(new CalDavEventsByDateResponse(response.GetResponseBodyStream(), response.StatusCode, response.GetXLastModifiedDate())));
                        return;
                    }
                    try
                    {
                        // The success path does not parse anything; the raw stream is passed on,
                        // so this try guards only reading the stream and header and building the
                        // response.
                        deferred.DoCallbacks(new DeferredResult<CalDavEventsByDateResponse>(new CalDavEventsByDateResponse(response.GetResponseBodyStream(), response.StatusCode, response.GetXLastModifiedDate())));

                    }
                    catch (Exception ex)
                    {
                        Agent.Logger.Error("Error getting calendar events.", ex);
                        // The fallback repeats the same construction, so if that construction
                        // throws again the exception escapes the callback.
                        deferred.DoCallbacks(
                            new DeferredResult<CalDavEventsByDateResponse>(new CalDavEventsByDateResponse(response.GetResponseBodyStream(), response.StatusCode, response.GetXLastModifiedDate())));
                    }
                });
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this catch passes the exception to errbacks without
                // logging it.
                deferred.DoErrbacks(new DeferredError<CalDavEventsByDateResponse>(ex));
            }
            return deferred;
        }
        #endregion
    }
}
