using System;
using System.Linq;
using System.Net;
using jabber.protocol.client;
using MellaLor.Utilities;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.Services;
using CyvaVio.Desktop.Agent.Providers;

namespace CyvaVio.Desktop.Agent.InfoQuery.ADC
{
    /// <summary>
    /// Handles one matters request (files or caldav namespace) by passing it to the first
    /// signed-on provider that serves the requested resource path, and always answers the query
    /// with either the matters or an error.
    /// </summary>
    public class MattersRequestInfoQueryProcessor : InfoQueryProcessor
    {
        public MattersRequestInfoQueryProcessor(IQ iq, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
            : base(iq, channel, centralSignon, uiDisplayHandler)
        {
        }

        internal override void Process()
        {
            var request = Payload.Get<MattersRequest>(InfoQuery);

            // Only the first matching provider is asked.
            var provider = Signon.Providers.FirstOrDefault(p => p.WillProvideResource(request.ResourcePath));

            if (provider == null)
            {
                FailCallBack(new DeferredError<MattersResponse>(new Exception("No Provider Available.")));
                return;
            }

            provider.GetMatters(request)
                .AddCallback(
                    SuccessCallback,
                    FailCallBack);
        }

        /// <summary>
        /// Sends the error reply and hands the same error back so the deferred chain keeps its
        /// failed state. A 401 answers not-authorized and a connectivity failure marked Retry
        /// answers internal-server-error; both then reset the connection.
        /// </summary>
        private DeferredResult<MattersResponse> FailCallBack(DeferredError<MattersResponse> error)
        {
            try
            {
                var iq = GetErrorResponse("internal-server-error");
                var ex = error.Exception == null ? null : error.Exception.InnerException as WebServiceCallException;

                if (ex != null && ex.Response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    iq = GetErrorResponse("not-authorized");
                    Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.NotAuthorized, ex.Response.StatusMessage), iq);
                    RespondToQuery(iq);
                    LogProcessingTime("Completed Matters Request");
                    Signon.ResetConnection();
                    return error;
                }

                if (error.Exception == null || error.Exception.InnerException == null)
                {
                    var message = error.Exception != null ? error.Exception.Message : "Matters request failed.";
                    Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.NotSet, message), iq);
                }
                else Payload.Set(new ErrorInformation(error.Exception.InnerException), iq);
                RespondToQuery(iq);
                LogProcessingTime("Completed Matters Request");

                if (ex != null && ex.Response.ConnectivityFailure == ConnectivityFailure.Retry)
                {
                    Signon.ResetConnection();
                }
            }
            catch (Exception)
            {
                var iq = GetErrorResponse("internal-server-error");
                Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.InternalError, "internal-server-error"), iq);
                RespondToQuery(iq);
            }

            return error;
        }

        private DeferredResult<MattersResponse> SuccessCallback(DeferredResult<MattersResponse> result)
        {
            try
            {
                var iq = GetResponse();
                Payload.Set(result.Data, iq);
                RespondToQuery(iq);
                LogProcessingTime("Completed Matters Request");
            }
            catch (Exception e)
            {
                return FailCallBack(new DeferredError<MattersResponse>(e));
            }

            return result;
        }
    }
}
