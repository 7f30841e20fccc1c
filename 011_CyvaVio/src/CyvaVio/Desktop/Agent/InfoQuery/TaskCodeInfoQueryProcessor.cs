/*
 * Answers a phase task code query by reading a TaskCodesRequest and passing it to a provider's
 * GetTaskCodes deferred. SuccessCallback copies the returned phase tasks into a new list and
 * replies. FailCallBack picks the error reply: a 401 gets a not-authorized reply and then resets
 * the signon connection, and other failures get an internal-server-error reply. When no provider
 * matches, FailCallBack is called directly, so every path ends in exactly one of these callbacks.
 * Both callbacks return their input unchanged to the deferred chain.
 */
using jabber.protocol.client;

using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;

using System;
using System.Collections.Generic;
using System.Linq;

using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.Services;

using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.Providers;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
    /// <summary>
    ///  This processor handles requests for phase task code data
    /// </summary>
    public class TaskCodeInfoQueryProcessor : InfoQueryProcessor
    {

        /// <summary>
        /// Constructor for information query processor
        /// </summary>
        /// <param name="iq"></param>
        /// <param name="channel"></param>
        /// <param name="centralSignon"></param>
        /// <param name="uiDisplayHandler"></param>
        public TaskCodeInfoQueryProcessor(IQ iq, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
            : base(iq, channel, centralSignon, uiDisplayHandler)
        { }

        internal override void Process()
        {
            var successDeferredList = new DeferredList<TaskCodesResponse>();

            var request = Payload.Get<TaskCodesRequest>(InfoQuery);

            // FirstOrDefault takes the first matching provider and does not throw when several
            // match.
            IADCResourceProvider provider = Signon.Providers.FirstOrDefault(prov => prov.WillProvideResource(request.ResourcePath));

            if (provider == null)
            {
                // This exception has no InnerException, so FailCallBack gives it the Unknown error
                // type.
                var error = new DeferredError<TaskCodesResponse>(new Exception("No Provider Available."));
                FailCallBack(error);
                return;
            }

            provider.GetTaskCodes(request).AddCallback(SuccessCallback, FailCallBack);
        }

        /// <summary>
        /// Fail Callback for task codes request.
        /// </summary>
        /// <param name="error"></param>
        /// <returns></returns>
        private DeferredResult<TaskCodesResponse> FailCallBack(DeferredError<TaskCodesResponse> error)
        {

            try
            {
                var errorMessage = String.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.TaskCodeInfoQueryProcessor.FailCallback.Exception"));
                var response = GetErrorResponse("internal-server-error");

                // The "as" cast gives null when there is no inner exception or it is of another
                // type, and that case goes to the else branch. If error.Exception itself is null,
                // this line throws and the outer catch sends the generic reply.
                WebServiceCallException exception = error.Exception.InnerException as WebServiceCallException;
                if (exception != null && exception.Response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    response = GetErrorResponse("not-authorized");

                    Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.Unauthorized, errorMessage), response);

                    RespondToQuery(response);

                    LogProcessingTime(String.Format("Completed Update Timers Request"));

                    // The connection is reset only after the not-authorized reply is sent.
                    Signon.ResetConnection();
                }
                else
                {
                    if (error.Exception == null || error.Exception.InnerException == null)
                    {
                        Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.Unknown, errorMessage), response);
                    }
                    else
                    {
                        // Here ErrorInformation is built from the inner exception itself rather
                        // than from the translated message.
                        Payload.Set(new ErrorInformation(error.Exception.InnerException), response);
                    }

                    RespondToQuery(response);

                    LogProcessingTime(String.Format("Completed Update Timers Request"));
                }
            }
            catch (Exception)
            {
                // This fallback reply covers exceptions thrown while building or sending the error
                // reply above.
                var response = GetErrorResponse("internal-server-error");

                Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.InternalError, "internal-server-error"), response);

                RespondToQuery(response);
            }

            return error;
        }

        /// <summary>
        /// Success Callback for task codes request
        /// </summary>
        /// <param name="result"></param>
        /// <returns></returns>
        private DeferredResult<TaskCodesResponse> SuccessCallback(DeferredResult<TaskCodesResponse> result)
        {
            try
            {
                var response = GetResponse();

                var taskCodeResponse = new TaskCodesResponse();

                var taskCodeList = new PhaseTaskList(System.Net.HttpStatusCode.OK);

                taskCodeList.AddRange(result.Data.PhaseTasks); 

                taskCodeResponse.PhaseTasks = taskCodeList;
                taskCodeResponse.StatusCode = taskCodeList.StatusCode;

                Payload.Set(taskCodeResponse, response);

                RespondToQuery(response);

                LogProcessingTime(String.Format("Completed Phase Task Codes Request"));
            }
            catch (Exception exception)
            {
                // Any exception here, for example from a null Data or PhaseTasks, goes to
                // FailCallBack so the query still gets an error reply.
                FailCallBack(new DeferredError<TaskCodesResponse>(exception));
            }

            return result;
        }
    }
}
