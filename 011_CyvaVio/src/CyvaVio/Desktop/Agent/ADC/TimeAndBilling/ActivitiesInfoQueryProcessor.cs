/*
 * Answers an activities query by choosing the single provider that claims the request path and
 * asking it for that path's activities. SuccessCallback puts the provider's response in the reply;
 * ErrorCallback maps failures to an error reply, treating an inner HTTP 401 as bad credentials and
 * resetting the sign-on connection. If building either reply throws, a fixed fallback error reply
 * is sent instead.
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
using CyvaVio.Desktop.Agent.Providers;

namespace CyvaVio.Desktop.Agent.ADC.TimeAndBilling
{
    /// <summary>
    /// Implements Retrieve Activities
    /// </summary>
    public class ActivitiesInfoQueryProcessor : InfoQuery.InfoQueryProcessor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ActivitiesInfoQueryProcessor" /> class.
        /// </summary>
        /// <param name="infoQuery">The info query.</param>
        /// <param name="channel">The channel.</param>
        /// <param name="centralSignon">The central signon.</param>
        /// <param name="uiDisplayHandler">The UI display handler.</param>
        internal ActivitiesInfoQueryProcessor(IQ infoQuery, ElvoLixChannel channel, CentralSignon centralSignon,
            UIDisplayHandler uiDisplayHandler)
            : base(infoQuery, channel, centralSignon, uiDisplayHandler)
        {
        }

        /// <summary>
        /// Processes this instance.
        /// </summary>
        internal override void Process()
        {
            //Retrieve the Path that was passed
            var request = Payload.Get<ActivitiesGetRequest>(InfoQuery);

            //Choose the right providers through the path.
            var provider = Signon.Providers.SingleOrDefault(
                                            prov => prov.WillProvideResource(request.Path));
            // SingleOrDefault above throws if two providers claim the path; null here means none
            // does.
            if (provider == null)
            {
                //No Providers.
                var error = new DeferredError<ActivitiesGetResponse>(new Exception("No Provider Available."));
                // This error has no inner exception, so ErrorCallback takes its general-error
                // branch, not not-authorized.
                ErrorCallback(error);
            }
            else
            {
                //What we are to retrieve from ADC
                string url = string.Format("{0}\\activities", request.Path);

                //Get From ADC
                var deferred = provider.GetActivities(url);
                // The provider is asked for the request path plus a backslash and activities, e.g.
                // m/7 becomes m/7\activities.
                deferred.AddCallback(success => SuccessCallback(success, request), ErrorCallback);
            }
        }

        /// <summary>
        /// Handles Unsuccessful retrieval of Activities.
        /// </summary>
        private DeferredResult<ActivitiesGetResponse> ErrorCallback(DeferredError<ActivitiesGetResponse> error)
        {
            try
            {
                string exceptionMessage = string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetActivities.ExceptionRequestFailed"));
                IQ response = GetErrorResponse("internal-server-error");
                // Only a WebServiceCallException held as the inner exception is inspected; its 401
                // status selects the credentials branch.
                var exception = error.Exception.InnerException as WebServiceCallException;
                if ((exception != null && exception.Response.StatusCode == HttpStatusCode.Unauthorized))
                {
                    // The not-authorized reply is sent first, and only then is the sign-on
                    // connection reset.
                    response = GetErrorResponse("not-authorized");
                    Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.InvalidCredentialsError,
                                                exceptionMessage), response);
                    RespondToQuery(response);
                    LogProcessingTime("Completed Update Timers Request");
                    Signon.ResetConnection();
                }
                else
                {
                    Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.GeneralError,
                                              exceptionMessage), response);
                    RespondToQuery(response);
                    LogProcessingTime("Completed Update Timers Request");
                }
            }
            catch (Exception)
            {
                // Fallback when building or sending the reply throws: a fixed reply typed
                // FailureUpdatingTimersInDocumentManagementSystem.
                var response = GetErrorResponse("internal-server-error");
                Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.FailureUpdatingTimersInDocumentManagementSystem,
                                                        "internal-server-error"), response);
                RespondToQuery(response);
            }
            // Returning the error keeps the deferred chain in its failed state.
            return error;
        }

        /// <summary>
        /// Handles Successful retrieval of Activities.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="request"></param>
        /// <returns>The result object as is</returns>
        private DeferredResult<ActivitiesGetResponse> SuccessCallback(DeferredResult<ActivitiesGetResponse> result,
            ActivitiesGetRequest request)
        {

            try
            {
                IQ response = GetResponse();
                Payload.Set(result.Data, response);
                // A null List is logged as 0 activities rather than throwing.
                Agent.Logger.InfoFormat("Successfully Got {0} Activities.", (result.Data.List == null ? 0 : result.Data.List.Length));
                RespondToQuery(response);
            }
            catch (System.Exception exception)
            {
                // Any exception while replying is answered through ErrorCallback; the successful
                // result is still returned below.
                ErrorCallback(new DeferredError<ActivitiesGetResponse>(exception));
            }
            return result;
        }
    }
}
