/*
 * Answers an incoming XMPP IQ that asks for a calendar item to be uploaded over CalDAV. Process
 * reads a CalDavSendRequest from the IQ and looks up the provider for its resource path. It may
 * replace the calendar content with text received over a named pipe, then starts the upload and
 * answers the IQ from the deferred's callback or errback. On success the provider's result becomes
 * the response payload, and the calendar cache is updated with the uploaded content before the
 * reply is sent. On failure an error IQ is built, using "forbidden" for HTTP 403, and the sign-on
 * connection is reset when the connectivity failure asks for a retry. FailCallBack repeats the
 * errback's logic for a success path that throws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using jabber.protocol.client;
using MellaLor.Utilities;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.Providers;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
    public class CalDavUploadInfoQueryProcessor : InfoQueryProcessor
    {
        [ExcludeFromCodeCoverage]
        public CalDavUploadInfoQueryProcessor(IQ iq, ElvoLixChannel channel,
            CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler) : base(iq, channel, centralSignon, uiDisplayHandler)
        {
        }

        [ExcludeFromCodeCoverage]
        internal override void Process()
        {
            var deferred = new Deferred<CalDavSendResponse>();

            CalDavSendRequest request = Payload.Get<CalDavSendRequest>(InfoQuery);

            IADCResourceProvider resourceProvider;
            // With no matching provider, Process returns without starting an upload and without
            // sending a response of its own.
            if (!TryGetProvider(request.ResourcePath, out resourceProvider))
            {
                return;
            }

            //Check if file is sent with namedpipe.
            if (request.NamedPipe)
            {
                // CalendarContent first holds the argument for the pipe read, then the received
                // text, trimmed. The replacement must happen before the upload and before the
                // cache update, because both read request.CalendarContent.
                string content = MellaLor.Utilities.Helpers.NamedPipeManager.NamedPipeClientRecieveMessage(request.CalendarContent, Context.Current.Logger);
                request.CalendarContent = content.Trim();
            }

            deferred = resourceProvider.UploadCalDavItem(request);
            deferred.AddCallback(delegate(DeferredResult<CalDavSendResponse> result)
                {
                    try
                    {
                        IQ response = GetResponse();
                        // The payload is set before the cache update, but the reply is sent only
                        // after it. A cache update that throws therefore leads to FailCallBack's
                        // error response instead of the success reply.
                        Payload.Set(result.Data, response);

                        Context.Current.Logger.InfoFormat("Calling Update on Calendar Cache for calendar {0}.", request.ClientId);
                        Signon.CalendarCache.UpdateFromString(request.ClientId, request.CalendarContent);
                        Context.Current.Logger.InfoFormat("Back from Calling Update on Calendar Cache for calendar {0}.", request.ClientId);

                        RespondToQuery(response);
                        LogProcessingTime("Completed Calendar Upload Request");
                    }
                    catch (Exception e)
                    {
                        Context.Current.Logger.Error("CalDavUploadInfoQueryProcessor.Process() internal error.", e);
                        // Wraps the thrown exception so that FailCallBack can answer the IQ with
                        // an error instead of leaving it unanswered.
                        FailCallBack(new DeferredError<CalDavSendResponse>(e));
                    }
                    // Returning the result keeps the deferred chain on its success path.
                    return result;
                },

                delegate(DeferredError<CalDavSendResponse> error)
                {
                    try
                    {
                        string errorMessage = String.Format(
                        Context.ResourceManager.GetResourceTranslation("DAV.Agent.CalDavUploadInfoQueryProcessor.FailCallback.ExceptionGeneral"));
                        // Defaults are an internal-server-error IQ with type Unexpected. These are
                        // overwritten only in the forbidden case.
                        IQ response = GetErrorResponse("internal-server-error");

                        ErrorInformation.ErrorTypes errorTypes = ErrorInformation.ErrorTypes.Unexpected;

                        // Only the inner exception is inspected, so this branch applies when the
                        // WebServiceCallException was wrapped, for example in a
                        // DeferredValidationException.
                        if (error.Exception.InnerException is WebServiceCallException)
                        {
                            var wsException = error.Exception.InnerException as WebServiceCallException;
                            if (wsException.Response.StatusCode == HttpStatusCode.Forbidden)
                            {
                                // The HTTP code is cast straight into ErrorTypes, giving the value
                                // 403.
                                errorTypes = (ErrorInformation.ErrorTypes)HttpStatusCode.Forbidden;
                                errorMessage = String.Format(
                                    Context.ResourceManager.GetResourceTranslation("DAV.Agent.CalDavUploadInfoQueryProcessor.FailCallback.ExceptionForbidden"));
                                response = GetErrorResponse("forbidden");
                            }

                            // This check is independent of the status check above, so a single
                            // response can both switch the reply to forbidden and reset the
                            // connection.
                            if (wsException.Response.ConnectivityFailure == ConnectivityFailure.Retry)
                            {
                                Signon.ResetConnection();
                            }
                        }

                        // When an inner exception exists, the payload describes that exception.
                        // The forbidden case still changes the IQ error condition to "forbidden".
                        if (error.Exception == null || error.Exception.InnerException == null)
                        {
                            Payload.Set(new ErrorInformation(errorTypes, errorMessage), response);
                        }
                        else
                        {
                            Payload.Set(new ErrorInformation(error.Exception.InnerException), response);
                        }

                        RespondToQuery(response);
                    }
                    catch (Exception)
                    {
                        // If building the detailed error throws, a generic internal-server-error
                        // reply is still sent, so the query always gets an answer.
                        IQ response = GetErrorResponse("internal-server-error");
                        Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.Unexpected, "internal-server-error"), response);

                        RespondToQuery(response);
                    }
                    // Processing time is logged whether the detailed or the fallback error reply
                    // was sent.
                    LogProcessingTime("Completed Calendar Upload Request");
                    return error;
                });
        }

        [ExcludeFromCodeCoverage]
        private DeferredResult<CalDavSendResponse> FailCallBack(DeferredError<CalDavSendResponse> error)
        {
            try
            {
                string errorMessage =
                    String.Format(
                        Context.ResourceManager.GetResourceTranslation("DAV.Agent.CalDavUploadInfoQueryProcessor.FailCallback.ExceptionGeneral")
                    );
                IQ response = GetErrorResponse("internal-server-error");

                ErrorInformation.ErrorTypes errorTypes = ErrorInformation.ErrorTypes.Unexpected;

                if (error.Exception.InnerException is WebServiceCallException)
                {
                    var wsException = error.Exception.InnerException as WebServiceCallException;
                    if (wsException.Response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        errorTypes = (ErrorInformation.ErrorTypes) HttpStatusCode.Forbidden;
                        errorMessage = String.Format(
                            Context.ResourceManager.GetResourceTranslation("DAV.Agent.CalDavUploadInfoQueryProcessor.FailCallback.ExceptionForbidden"));
                        response = GetErrorResponse("forbidden");
                    }
                    if (wsException.Response.ConnectivityFailure == ConnectivityFailure.Retry)
                    {
                        Signon.ResetConnection();
                    }
                }

                if (error.Exception == null || error.Exception.InnerException == null)
                {
                    Payload.Set(new ErrorInformation(errorTypes, errorMessage), response);
                }
                else
                {
                    Payload.Set(new ErrorInformation(error.Exception.InnerException), response);
                }

                RespondToQuery(response);
            }
            catch (Exception)
            {
                IQ response = GetErrorResponse("internal-server-error");
                Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.Unexpected, "internal-server-error"), response);

                RespondToQuery(response);
            }
            LogProcessingTime("Completed Calendar Upload Request");
            return error;
        }

        [ExcludeFromCodeCoverage]
        private DeferredResult<CalDavSendResponse> SuccessCallback(DeferredResult<CalDavSendResponse> result)
        {
            try
            {
                IQ response = GetResponse();
                Payload.Set(result.Data, response);

                RespondToQuery(response);

                LogProcessingTime("Completed Calendar Upload Request");
            }
            catch (Exception e)
            {
                FailCallBack(new DeferredError<CalDavSendResponse>(e));
            }
            return result;
        }
    }
}
