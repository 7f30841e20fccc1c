/*
 * Answers an XMPP info query that asks for all timers under a path. It finds the one provider that
 * serves the path and calls its GetAllTimers on "<path>\timers". The asynchronous result comes
 * back through SuccessCallback or ErrorCallback. The success path puts the timer list into the
 * reply IQ. The error path sends an error IQ, and on HTTP 401 it also resets the sign-on
 * connection. Both callbacks catch their own failures so the query always gets some reply.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;

using CyvaVio.Desktop.Agent.Providers;

using MellaLor.Utilities;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using MellaLor.Utilities.Services;

using jabber.protocol.client;


namespace CyvaVio.Desktop.Agent.ADC.TimeAndBilling
{
    public class TimersGetInfoQueryProcessor : CyvaVio.Desktop.Agent.InfoQuery.InfoQueryProcessor
    {
        internal TimersGetInfoQueryProcessor(IQ infoQuery, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
            : base(infoQuery, channel, centralSignon, uiDisplayHandler)
        {
        }

        internal override void Process()
        {
            var request = Payload.Get<TimersGetRequest>(InfoQuery);

            // SingleOrDefault throws if more than one provider claims the path, and that exception
            // leaves Process without a reply.
            var provider = Signon.Providers.SingleOrDefault(prov => prov.WillProvideResource(request.Path));

            // No provider is reported through the normal error path, so the client gets an
            // internal-server-error reply.
            if(provider == null)
            {
                var result = new DeferredError<TimersGetResponse>(new Exception("No Provider Available."));
                ErrorCallback(result);
                return;
            }

            // Verbatim string, so a path "\Docs" becomes "\Docs\timers".
            string timerPath = string.Format(@"{0}\timers", request.Path);

            var httpResponse = provider.GetAllTimers(timerPath);
            httpResponse.AddCallback(SuccessCallback, ErrorCallback);
        }

        /// <summary>
        /// Defaults to an internal-server-error reply of type Unknown. It switches to
        /// not-authorized only when the inner exception is a WebServiceCallException carrying 401.
        /// Returns the error unchanged so the deferred chain stays failed.
        /// </summary>
        private DeferredResult<TimersGetResponse> ErrorCallback(DeferredError<TimersGetResponse> error)
        {
            try
            {
                string errorMessage = string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetTimers.ExceptionRequestFailed"));
                IQ retIq = GetErrorResponse("internal-server-error");

                var webServiceCallException = error.Exception.InnerException as WebServiceCallException;
                if(webServiceCallException != null && webServiceCallException.Response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    retIq = GetErrorResponse("not-authorized");
                    Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.NoAuthentication, errorMessage), retIq);

                    RespondToQuery(retIq);

                    LogProcessingTime(@"Completed Update Timers Request");
                    // The connection is reset only after the reply has been sent, so the requester
                    // is answered before the session is torn down.
                    Signon.ResetConnection();
                }
                else
                {
                    Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.Unknown, errorMessage), retIq);

                    RespondToQuery(retIq);

                    LogProcessingTime(@"Completed Update Timers Request");
                }
            }
            catch(Exception)
            {
                // Fallback if building the error reply itself throws. It sends a fixed
                // internal-server-error without the localized text.
                IQ retIq = GetErrorResponse("internal-server-error");
                Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.InternalServerError, "internal-server-error"), retIq);
                RespondToQuery(retIq);
            }

            return error;
        }

        private DeferredResult<TimersGetResponse> SuccessCallback(DeferredResult<TimersGetResponse> result)
        {
            try
            {
                var retIq = GetResponse();
                Payload.Set(result.Data, retIq);

                // A null list is logged as 0 timers instead of throwing.
                Agent.Logger.InfoFormat("Successfully Got {0} Timers.", result.Data.List == null ? 0 : result.Data.List.Count);

                RespondToQuery(retIq);
            }
            catch(Exception e)
            {
                // A failure while building or sending the success reply is turned into an error
                // reply for the same query.
                ErrorCallback(new DeferredError<TimersGetResponse>(e));
            }

            return result;
        }

    }
}
