/*
 * Handles a delete-timer info query. It reads the request from the IQ, hands it to the first
 * provider that accepts its resource path, and replies through callbacks. FailCallBack sends
 * not-authorized and resets the signon connection when the inner exception is a
 * WebServiceCallException with a 401 status. Otherwise it sends internal-server-error, carrying
 * the inner exception or a localized message. If building the error reply throws, a plain
 * internal-server-error reply is sent instead.
 */
using System;
using System.Linq;
using System.Net;
using jabber.protocol.client;
using MellaLor.Utilities;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using MellaLor.Utilities.Services;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.Providers;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
    public class DeleteTimersInfoQueryProcessor : InfoQueryProcessor
    {
        public DeleteTimersInfoQueryProcessor(IQ iq, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
            : base(iq, channel, centralSignon, uiDisplayHandler)
        {
        }

        internal override void Process()
        {
            var request = Payload.Get<DeleteTimerRequest>(InfoQuery);

            // FirstOrDefault means only the first matching provider in Signon.Providers is used,
            // so the order of that list decides which provider handles the request.
            var provider = Signon.Providers.FirstOrDefault(p => p.WillProvideResource(request.ResourcePath));

            if (provider == null)
            {
                // This synthetic exception has no inner exception, so FailCallBack takes the
                // non-401 branch and replies with NotSet and the localized message.
                var error = new DeferredError<DeleteTimerResponse>(new Exception("No Provider Available."));
                FailCallBack(error);
                return;
            }

            provider.DeleteTimer(request)
                .AddCallback(
                    SuccessCallback,
                    FailCallBack);
        }

        private DeferredResult<DeleteTimerResponse> FailCallBack(DeferredError<DeleteTimerResponse> error)
        {
            try
            {
                string exceptionMessage = string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.DeleteTimersInfoQueryProcessor.FailCallback.Exception"));

                var iq = GetErrorResponse("internal-server-error");

                // Check for Unauthorized (401) errors from the Back of the WCF calls
                var ex = error.Exception.InnerException as WebServiceCallException;
                if (ex != null && ex.Response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    iq = GetErrorResponse("not-authorized");
                    Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.NotAuthorized, exceptionMessage), iq);
                    RespondToQuery(iq);
                    LogProcessingTime("Completed Delete Timers Request");
                    Signon.ResetConnection();
                }
                else
                {
                    // When there is an inner exception, its details go into the reply; otherwise
                    // only the localized message is sent.
                    if (error.Exception == null || error.Exception.InnerException == null)
                    {
                        Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.NotSet, exceptionMessage), iq);
                    }
                    else Payload.Set(new ErrorInformation(error.Exception.InnerException), iq);
                    RespondToQuery(iq);
                    LogProcessingTime("Completed Delete Timers Request");
                }

            }
            catch (Exception)
            {
                // This fallback reply does not log processing time.
                var iq = GetErrorResponse("internal-server-error");
                Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.InternalError, "internal-server-error"), iq);
                RespondToQuery(iq);
            }

            return error;
        }

        private DeferredResult<DeleteTimerResponse> SuccessCallback(DeferredResult<DeleteTimerResponse> result)
        {
            try
            {
                var iq = GetResponse();
                DeleteTimerResponse response = result.Data;
                // Only StatusCode is copied from the provider's response into a new one, so no
                // other response fields reach the client.
                var updateTimerResponse = new DeleteTimerResponse
                {
                    StatusCode = response.StatusCode
                };
                Payload.Set(updateTimerResponse, iq);
                RespondToQuery(iq);
                LogProcessingTime("Completed Delete Timers Request");
            }
            catch (Exception e)
            {
                // Any exception while building or sending the reply becomes an error reply, but
                // the original result is still returned.
                FailCallBack(new DeferredError<DeleteTimerResponse>(e));
            }

            return result;
        }
    }
}
