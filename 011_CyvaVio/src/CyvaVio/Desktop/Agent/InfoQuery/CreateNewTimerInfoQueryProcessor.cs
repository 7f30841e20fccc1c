/*
 * Answers an incoming IQ request to create a new timer. Process reads the CreateNewTimerRequest
 * payload and passes it to the first sign-on provider that serves the request's resource path,
 * then returns without waiting. The query is answered later, when the provider's deferred result
 * resolves. SuccessCallback copies the new timer into a fresh response. FailCallBack maps a 401
 * from the web-service call to not-authorized and resets the connection, and maps any other
 * failure to internal-server-error.
 */
using System;
using System.Linq;
using System.Net;
using MellaLor.Utilities;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using MellaLor.Utilities.Services;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.Providers;
using jabber.protocol.client;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
    public class CreateNewTimerInfoQueryProcessor : InfoQueryProcessor
    {
        public CreateNewTimerInfoQueryProcessor(IQ iq, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
            : base(iq, channel, centralSignon, uiDisplayHandler)
        {
        }

        /// <summary>
        /// Returns before the provider finishes; the reply is sent later from SuccessCallback or
        /// FailCallBack.
        /// </summary>
        internal override void Process()
        {
            var timerList = new DeferredList<CreateNewTimerResponse>();
            var request = Payload.Get<CreateNewTimerRequest>(this.InfoQuery);
            // First match wins: providers are asked in order whether they serve
            // request.ResourcePath, so if two claim the same path only the earlier one is used.
            var provider = Signon.Providers.FirstOrDefault(p => p.WillProvideResource(request.ResourcePath));
            if (provider == null)
            {
                // With no provider the failure path runs synchronously; this exception has no
                // InnerException, so FailCallBack answers with the localized generic message and
                // type Unknown.
                var defError = new DeferredError<CreateNewTimerResponse>(new Exception("No Provider Available."));
                FailCallBack(defError);
            }
            else
            {
                var result = provider.CreateNewTimer(request);
                // SuccessCallback gets the resolved result and FailCallBack gets the error; both
                // hand back their argument, so the deferred chain carries on unchanged.
                result.AddCallback(SuccessCallback, FailCallBack);
            }
        }

        /// <summary>
        /// Turns a failed create into an error reply. Only a WebServiceCallException found as the
        /// InnerException is checked for a 401; any other inner exception is wrapped into
        /// ErrorInformation as it stands.
        /// </summary>
        private DeferredResult<CreateNewTimerResponse> FailCallBack(DeferredError<CreateNewTimerResponse> error)
        {
            try
            {
                var errorMsg = string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.CreateNewTimerInfoQueryProcessor.FailCallback.Exception"));
                var response = GetErrorResponse("internal-server-error");
                var exception = error.Exception.InnerException as WebServiceCallException;
                // On a 401 the caller gets not-authorized first, and only after that reply is sent
                // is the sign-on connection reset.
                if (exception != null && exception.Response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    response = GetErrorResponse("not-authorized");
                    Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.Unauthorized, errorMsg), response);
                    RespondToQuery(response);
                    LogProcessingTime("Completed Update Timers Request");
                    Signon.ResetConnection();
                }
                else
                {
                    const ErrorInformation.ErrorTypes internalServerErrorType = ErrorInformation.ErrorTypes.Unknown;
                    // Without an inner exception there is nothing specific to report, so the
                    // localized generic text is sent with type Unknown.
                    if (error.Exception == null || error.Exception.InnerException == null)
                    {
                        Payload.Set(new ErrorInformation(internalServerErrorType, errorMsg), response);
                    }
                    else
                    {
                        Payload.Set(new ErrorInformation(error.Exception.InnerException), response);
                    }
                    RespondToQuery(response);
                    LogProcessingTime("Completed Update Timers Request");
                }
            }
            catch (Exception)
            {
                // If building or sending the error reply itself throws, a fixed
                // internal-server-error reply of type General is tried instead; nothing is logged
                // here.
                var response = GetErrorResponse("internal-server-error");
                Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.General, "internal-server-error"), response);
                RespondToQuery(response);
            }
            return error;
        }

        /// <summary>
        /// Only StatusCode and Timer are copied from the provider's response into a new
        /// CreateNewTimerResponse, so no other field of that object reaches the caller.
        /// </summary>
        private DeferredResult<CreateNewTimerResponse> SuccessCallback(DeferredResult<CreateNewTimerResponse> result)
        {
            try
            {
                var response = GetResponse();
                var newTimerList = result.Data;
                var newResultSet = new CreateNewTimerResponse
                {
                    StatusCode = newTimerList.StatusCode,
                    Timer = newTimerList.Timer
                };
                Payload.Set(newResultSet, response);
                RespondToQuery(response);
                LogProcessingTime("Completed Create New Timer Request");
            }
            catch (Exception ex)
            {
                // Any failure while building or sending the reply, such as a null result.Data, is
                // wrapped and routed through FailCallBack so the query still gets an error answer.
                FailCallBack(new DeferredError<CreateNewTimerResponse>(ex));
            }
            return result;
        }
    }
}
