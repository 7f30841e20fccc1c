/*
 * Collects recent matters from every provider that accepts the request's resource path and replies
 * once with a merged list. Each matching provider's deferred is added to a DeferredList, whose
 * callbacks fire for the group as a whole. SuccessCallback joins all matters into one MatterList.
 * FailCallBack always replies with internal-server-error, and it resets the signon connection only
 * for a WebServiceCallException that signals a Retry connectivity failure. Unlike the timer
 * processors, every matching provider is queried here, not just the first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jabber.protocol.client;
using MellaLor.Utilities;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.Services;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.Providers;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
    public class RecentMattersInfoQueryProcessor : InfoQueryProcessor
    {
        public RecentMattersInfoQueryProcessor(IQ iq, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler) 
            : base(iq, channel, centralSignon, uiDisplayHandler)
        {
        }

        internal override void Process()
        {
            var deferred = new DeferredList<MattersResponse>();
            var request = Payload.Get<RecentMattersRequest>(InfoQuery);

            // Providers are visited in list order, and that order sets the order of matters in the
            // merged reply.
            Signon.Providers.ToList().ForEach(provider =>
            {
                if (provider.WillProvideResource(request.ResourcePath))
                {
                    deferred.Add(provider.GetRecentMatters(request));
                }
            });

            deferred.AddCallback(
                SuccessCallback,
                FailCallBack);
        }

        private DeferredResult<List<DeferredResult<MattersResponse>>> FailCallBack(DeferredError<List<DeferredResult<MattersResponse>>> error)
        {
            try
            {
                string exceptionMessage = string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.RecentMattersInfoQueryProcessor.FailCallback.Exception"));

                var iq = GetErrorResponse("internal-server-error");
                // Errors carry the inner exception when there is one; otherwise they carry the
                // localized message.
                if (error.Exception == null || error.Exception.InnerException == null)
                {
                    Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.NotSet, exceptionMessage), iq);
                }
                else Payload.Set(new ErrorInformation(error.Exception.InnerException), iq);
                RespondToQuery(iq);
                LogProcessingTime("Completed Recent Matters Request");

                // The reset decision is made only after the reply has been sent and the timing
                // logged.
                var webServiceCallException = error.Exception.InnerException as WebServiceCallException;
                if (webServiceCallException != null && webServiceCallException.Response.ConnectivityFailure == ConnectivityFailure.Retry)
                {
                    Signon.ResetConnection();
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

        private DeferredResult<List<DeferredResult<MattersResponse>>> SuccessCallback(
            DeferredResult<List<DeferredResult<MattersResponse>>> result)
        {
            IQ iq;
            MattersResponse response;
            try
            {
                iq = this.GetResponse();
                response = new MattersResponse();
                var matters = new MatterList();
                // Matters are concatenated per provider: two providers returning 3 and 2 matters
                // give a reply of 5 matters in provider order.
                result.Data.ForEach((deferredResult) =>
                                        {
                                            matters.AddRange(deferredResult.Data.Matters);
                                        });
                response.Matters = matters;
                // StatusCode and DoesAggregate come from the merged MatterList, not from any
                // single provider's response.
                response.StatusCode = matters.StatusCode;
                response.DoesAggregate = matters.DoesAggregate;

                Payload.Set(response, iq);

                RespondToQuery(iq);

                LogProcessingTime("Completed Matters Request");
            }
            catch (Exception ex)
            {
                // An exception while merging or sending becomes an error reply, but the original
                // result is still returned.
                FailCallBack(new DeferredError<List<DeferredResult<MattersResponse>>>(ex));
            }

            return result;
        }
    }
}
