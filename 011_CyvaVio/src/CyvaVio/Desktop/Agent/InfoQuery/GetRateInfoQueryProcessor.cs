/*
 * Answers a rate query by sending it to the first provider that claims its resource path and
 * replying with that provider's rate response. FailCallBack builds the error reply: an inner HTTP
 * 401 gives not-authorized and resets the sign-on connection, otherwise the inner exception, when
 * present, supplies the error details. Both callbacks fall back to an error reply if building
 * their reply throws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using jabber.protocol.client;
using MellaLor.Utilities;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.Services;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.Providers;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
    /// <summary>
    /// Answers a rate query by routing it to the first provider that owns the resource path.
    /// </summary>
    public class GetRateInfoQueryProcessor : InfoQueryProcessor
    {
        public GetRateInfoQueryProcessor(IQ iq, ElvoLixChannel channel, CentralSignon centralSignon,
            UIDisplayHandler uiDisplayHandler) : base(iq, channel, centralSignon, uiDisplayHandler)
        {

        }

        #region Overrides of InfoQueryProcessor

        /// <summary>
        /// GetRatestatus
        /// </summary>
        internal override void Process()
        {
            var deferredList = new DeferredList<RateGetResponse>();
            var request = Payload.Get<RateGetRequest>(InfoQuery);

            // FirstOrDefault takes the first claiming provider in list order and, unlike
            // SingleOrDefault, does not throw when several claim the path.
            var provider = Signon.Providers.FirstOrDefault(
                                    prov => prov.WillProvideResource(request.ResourcePath));
            if (provider == null)
            {
                var error = new DeferredError<RateGetResponse>(new Exception("No Provider Available."));
                // Answered at once with an error whose inner exception is null, which FailCallBack
                // turns into a general-error reply.
                FailCallBack(error);
                return;
            }

            Deferred<RateGetResponse> deferred = provider.GetRate(request);
            // The method group passes the provider's result straight to SuccessCallback; no
            // request state is carried along.
            deferred.AddCallback(SuccessCallback, FailCallBack);
        }

        /// <summary>
        /// Fail Call Back
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        private DeferredResult<RateGetResponse> FailCallBack(DeferredError<RateGetResponse> error)
        {
            try
            {
                string exceptionMessage = string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.GetRateInfoQueryProcessor.FailCallback.Exception"));
                IQ response = GetErrorResponse("internal-server-error");
                var exception = error.Exception.InnerException as WebServiceCallException;
                // A 401 held in an inner WebServiceCallException is answered as invalid
                // credentials, and the connection is reset after the reply is sent.
                if ((exception != null && exception.Response.StatusCode == HttpStatusCode.Unauthorized))
                {
                    response = GetErrorResponse("not-authorized");
                    Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.InvalidCredentialsError,
                                                exceptionMessage), response);
                    RespondToQuery(response);
                    LogProcessingTime("Completed Update Timers Request");
                    Signon.ResetConnection();
                }
                else
                {
                    // Without an inner exception the translated generic message is used; otherwise
                    // ErrorInformation is built from the inner exception itself.
                    if (error.Exception == null || error.Exception.InnerException == null)
                    {
                        Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.GeneralError,
                                                  exceptionMessage), response);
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
                // Fallback when building the reply throws, so the query still gets a fixed
                // internal-server-error answer.
                var response = GetErrorResponse("internal-server-error");
                Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.FailureUpdatingTimersInDocumentManagementSystem,
                                                        "internal-server-error"), response);
                RespondToQuery(response);
            }
            return error;
        }

        /// <summary>
        /// Success Callback for getrateInfoQuery
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private DeferredResult<RateGetResponse> SuccessCallback(DeferredResult<RateGetResponse> result)
        {
            try
            {
                IQ response = GetResponse();
                var rateResponse = result.Data;
                Payload.Set(rateResponse, response);
                RespondToQuery(response);
                LogProcessingTime("Completed Get Rate Request");
            }
            catch (Exception ex)
            {
                // Any exception while replying is answered through FailCallBack; the original
                // result is still returned below.
                FailCallBack(new DeferredError<RateGetResponse>(ex));
            }
            return result;
        }
        #endregion
    }
}
