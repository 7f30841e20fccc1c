/*
 * Fetches calendar changes for a resource over HTTP GET and delivers them through deferreds,
 * either as a by-date response or as a delta response. Both methods build the same "/changes" URL
 * from the resource's absolute URI and the request's start date, end date and last-modified time.
 * They send the same two headers and differ only in their request and response types. The send
 * callback completes the deferred: a 401 becomes an errback, while any other outcome, including
 * non-200 codes and lost connectivity, becomes a callback carrying the body stream, status code
 * and X-Last-Modified date. Exceptions thrown while setting up or sending the call are logged and
 * turned into an errback.
 */
using System;
using System.Net;
using System.Collections.Generic;
using MellaLor.Utilities.Services;
using CyvaVio.Desktop.Agent;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.ADC.Collections;
using MellaLor.Utilities;
using log4net;
using MellaLor.Utilities.ElvoLix.ResourceMapping;
using MellaLor.Utilities.ElvoLix.Calendar;

namespace MellaLor.JabberAgentService.ADC
{
    public partial class ADCProductConnection : IADCResourceProvider
    {
        /// <summary>
        /// The deferred is returned at once and completed later from the Send callback, or from the
        /// catch below if setup fails.
        /// </summary>
        public Deferred<CalDavEventsByDateResponse> GetCalendarItems(CalDavEventsByDateRequest request)
        {
            Deferred<CalDavEventsByDateResponse> deferred = new Deferred<CalDavEventsByDateResponse>();

            try
            {
                WebServiceCall webServiceCall = CreateWebServiceCall();
                webServiceCall.ContentType = "application/xml";
                webServiceCall.Method = "GET";
                // string.Format inserts the three request values as text, giving
                // {base}/changes?startDate=S&endDate=E&lastModifiedDateTime=M.
                webServiceCall.Url = string.Format("{0}/changes?startDate={1}&endDate={2}&lastModifiedDateTime={3}", ResourceToUri(request.ResourcePath).AbsoluteUri, request.StartDate, request.EndDate, request.LastModifiedDateTime);
                // X-ATTACHMENT-LINK is always sent as "true", and UserTimeZone carries the value
                // returned by GetOlsonTimezoneId.
                webServiceCall.Headers = new Dictionary<string, string>
                {
                    { "X-ATTACHMENT-LINK", "true" } ,
                    { "UserTimeZone", GetOlsonTimezoneId()}
                };

                webServiceCall.Send(delegate(WebServiceCallResponse response)
                {
                    // A call that is not Connected or did not return 200 is logged; only a 401 is
                    // reported to the caller as an error.
                    if (response.ConnectivityFailure != WebServiceCallResponse.ConnectivityStatus.Connected || response.StatusCode != HttpStatusCode.OK)
                    {
                        Agent.Logger.ErrorFormat("Error getting Calendar items: {0}", response.StatusMessage);

                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            // The 401 error message is the translated resource text, and the
                            // WebServiceCallException keeps the response.
                            deferred.DoErrbacks(new DeferredError<CalDavEventsByDateResponse>(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetCalendarItems"), response)));
                            return;
                        }

                        // Other failures still go to the callbacks, so callers must check
                        // StatusCode in the response rather than rely on errbacks.
                        deferred.DoCallbacks(new DeferredResult<CalDavEventsByDateResponse>(new CalDavEventsByDateResponse(response.GetResponseBodyStream(),
                            response.StatusCode, response.GetXLastModifiedDate())));

                        return;
                    }

                    try
                    {

                        deferred.DoCallbacks(new DeferredResult<CalDavEventsByDateResponse>(new CalDavEventsByDateResponse(response.GetResponseBodyStream(), response.StatusCode,
                            response.GetXLastModifiedDate())));
                    }
                    catch (Exception e)
                    {
                        Agent.Logger.Error("Error getting calendar events.", e);

                        // If building the response throws, the exception is logged and a response
                        // is built a second time from the same call.
                        deferred.DoCallbacks(new DeferredResult<CalDavEventsByDateResponse>(new CalDavEventsByDateResponse(response.GetResponseBodyStream(), response.StatusCode, response.GetXLastModifiedDate())));
                    }

                });

            }
            catch (Exception err)
            {
                Agent.Logger.Error("Error getting calendar events.", err);
                // Setup errors, such as those from CreateWebServiceCall, ResourceToUri or Send,
                // reach the caller as an errback raised before the deferred is returned.
                deferred.DoErrbacks(new DeferredError<CalDavEventsByDateResponse>(err));
            }
            return deferred;
        }

        /// <summary>
        /// Same flow as GetCalendarItems, with the same URL, headers and status handling, but it
        /// takes a CalDavEventsDeltaRequest and yields a CalDavEventsDeltaResponse.
        /// </summary>
        public Deferred<CalDavEventsDeltaResponse> GetCalendarDeltaItems(CalDavEventsDeltaRequest request)
        {
            Deferred<CalDavEventsDeltaResponse> localDeferred = new Deferred<CalDavEventsDeltaResponse>();

            try
            {
                WebServiceCall webServicedCall = CreateWebServiceCall();
                webServicedCall.ContentType = "application/xml";
                webServicedCall.Method = "GET";
                webServicedCall.Url = string.Format("{0}/changes?startDate={1}&endDate={2}&lastModifiedDateTime={3}", ResourceToUri(request.ResourcePath).AbsoluteUri, request.StartDate, request.EndDate, request.LastModifiedDateTime);
                webServicedCall.Headers = new Dictionary<string, string>
                {
                    { "X-ATTACHMENT-LINK", "true" } ,
                    {"UserTimeZone", GetOlsonTimezoneId()}
                };

                webServicedCall.Send(delegate(WebServiceCallResponse response)
                {
                    if (response.ConnectivityFailure != WebServiceCallResponse.ConnectivityStatus.Connected || response.StatusCode != HttpStatusCode.OK)
                    {
                        Agent.Logger.ErrorFormat("Error getting Calendar items: {0}", response.StatusMessage);

                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            // As in GetCalendarItems, a 401 uses the same translated resource key
                            // for its message.
                            localDeferred.DoErrbacks(new DeferredError<CalDavEventsDeltaResponse>(
                                new WebServiceCallException(
                                    Context.ResourceManager.GetResourceTranslation(
                                        "DAV.Agent.ADCProductConnection.GetCalendarItems"), response)));
                            return;
                        }

                        localDeferred.DoCallbacks(new DeferredResult<CalDavEventsDeltaResponse>(
                            new CalDavEventsDeltaResponse(response.GetResponseBodyStream(),
                                response.StatusCode, response.GetXLastModifiedDate())));

                        return;
                    }

                    try
                    {
                        localDeferred.DoCallbacks(new DeferredResult<CalDavEventsDeltaResponse>(new CalDavEventsDeltaResponse(
                            response.GetResponseBodyStream(), response.StatusCode, response.GetXLastModifiedDate())));
                    }
                    catch (Exception e)
                    {
                        Agent.Logger.Error("Error getting calendar events.", e);
                        localDeferred.DoCallbacks(new DeferredResult<CalDavEventsDeltaResponse>(new CalDavEventsDeltaResponse(response.GetResponseBodyStream(), response.StatusCode, response.GetXLastModifiedDate())));
                    }
                });
            }
            catch (Exception err)
            {
                Agent.Logger.Error("Error getting calendar events.", err);
                localDeferred.DoErrbacks(new DeferredError<CalDavEventsDeltaResponse>(err));
            }
            return localDeferred;
        }
    }
}
