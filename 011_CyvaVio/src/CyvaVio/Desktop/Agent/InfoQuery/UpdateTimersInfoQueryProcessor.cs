/*
 * Handles an update-timers info query. It reads the request from the IQ, sends it to the first
 * provider that accepts its resource path, and replies through callbacks. FailCallBack sends
 * not-authorized and resets the signon connection on a 401 WebServiceCallException. Otherwise it
 * sends internal-server-error with the inner exception or a localized message. On success the
 * reply carries the provider's ResultList with the status always set to OK.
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
    public class UpdateTimersInfoQueryProcessor : InfoQueryProcessor
    {
        public UpdateTimersInfoQueryProcessor(IQ iq, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
            : base(iq, channel, centralSignon, uiDisplayHandler)
        {
        }

        internal override void Process()
        {
            var request = Payload.Get<UpdateTimersRequest>(InfoQuery);

            // Only the first matching provider is used, so the order of Signon.Providers decides
            // which provider does the update.
            var provider = Signon.Providers.FirstOrDefault(p => p.WillProvideResource(request.ResourcePath));

            if (provider == null)
            {
                // This exception has no inner exception, so FailCallBack sends
                // internal-server-error with NotSet and the localized message.
                var error = new DeferredError<UpdateTimersResponse>(new Exception("No Provider Available."));
                FailCallBack(error);
                return;
            }

            provider.UpdateTimers(request)
                .AddCallback(
                    SuccessCallback,
                    FailCallBack);
        }

        private DeferredResult<UpdateTimersResponse> FailCallBack(DeferredError<UpdateTimersResponse> error)
        {
            try
            {
                string exceptionMessage = string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.UpdateTimersInfoQueryProcessor.FailCallback.Exception"));

                var iq = GetErrorResponse("internal-server-error");

                // Check for Unauthorized (401) errors from the Back of the WCF calls
                var ex = error.Exception.InnerException as WebServiceCallException;
                if (ex != null && ex.Response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    iq = GetErrorResponse("not-authorized");
                    Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.NotAuthorized, exceptionMessage), iq);
                    RespondToQuery(iq);
                    LogProcessingTime("Completed Update Timers Request");
                    Signon.ResetConnection();
                }
                else
                {
                    // Inner exception details are sent when present; otherwise only the localized
                    // message is sent.
                    if (error.Exception == null || error.Exception.InnerException == null)
                    {
                        Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.NotSet, exceptionMessage), iq);
                    }
                    else Payload.Set(new ErrorInformation(error.Exception.InnerException), iq);
                    RespondToQuery(iq);
                    LogProcessingTime("Completed Update Timers Request");
                }

            }
            catch (Exception)
            {
                // If building the error reply throws, this minimal reply is sent without logging
                // processing time.
                var iq = GetErrorResponse("internal-server-error");
                Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.InternalError, "internal-server-error"), iq);
                RespondToQuery(iq);
            }

            return error;
        }

        private DeferredResult<UpdateTimersResponse> SuccessCallback(DeferredResult<UpdateTimersResponse> result)
        {
            try
            {
                var iq = GetResponse();
                UpdateTimersResponse response = result.Data;
                var updateTimerResponse = new UpdateTimersResponse
                {
                    ResultList = response.ResultList,
                    StatusCode = HttpStatusCode.OK
                };
                Payload.Set(updateTimerResponse, iq);
                RespondToQuery(iq);
                LogProcessingTime("Completed Update Timers Request");
            }
            catch (Exception e)
            {
                // Unlike the delete processor, a failure here returns the error result from
                // FailCallBack rather than the original result.
                return FailCallBack(new DeferredError<UpdateTimersResponse>(e));
            }

            return result;
        }
    }
}
