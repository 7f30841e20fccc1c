using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;

using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.Providers;

using MellaLor.Utilities;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.Services;

using jabber.protocol.client;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
    /// <summary>
    /// Answers an XMPP query for calendar items from the sign-on's local calendar cache. Process
    /// reads either the listed identifiers or all items for the client. It returns them either
    /// inline as a string or through a newly named pipe whose ID goes in the reply. FailCallBack
    /// turns any failure into an error IQ. It reports 403 as forbidden and resets the connection
    /// when the failure asks for a retry. SuccessCallback has the same shape for a
    /// CalDavGetResponse from elsewhere, sending its text through a pipe when that response
    /// requests one.
    /// </summary>
    public class CalendarGetInfoQueryProcessor : InfoQueryProcessor
    {
        [ExcludeFromCodeCoverage]
        public CalendarGetInfoQueryProcessor(IQ iq, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
            : base(iq, channel, centralSignon, uiDisplayHandler)
        {
        }

        [ExcludeFromCodeCoverage]
        internal override void Process()
        {
            // This read is outside the try, so a malformed request payload is not turned into an
            // error reply here.
            var request = Payload.Get<CalDavGetRequest>(InfoQuery);
            try
            {
                Stream responseString;
                // An empty identifier list means "return everything for this client".
                if (request.Identifiers.Count > 0)
                {
                    responseString = Signon.CalendarCache.GetItems(request.ClientId, request.Identifiers);
                }
                else
                {
                    responseString = Signon.CalendarCache.GetAllItems(request.ClientId);
                }

                var response = GetResponse();

                if (request.NamedPipe)
                {
                    // A fresh GUID names the pipe. The requester reads the data from the pipe with
                    // this ID rather than getting it in the XMPP message.
                    var pipeId = Guid.NewGuid().ToString();
                    NamedPipeManager.NamedPipeServerSendMessageStream(pipeId, responseString, Context.Current.Logger);
                    // The status is always 200 here because the data came from the local cache,
                    // not an HTTP call.
                    Payload.Set(new CalDavGetResponse(pipeId, 200, true), response);
                }
                else
                {
                    string responseData;
                    // The StreamReader closes the cache stream once the text has been read.
                    using (var reader = new StreamReader(responseString))
                    {
                        responseData = reader.ReadToEnd();
                    }
                    Payload.Set(new CalDavGetResponse(responseData, 200, false), response);
                }
                RespondToQuery(response);
                LogProcessingTime(@"Completed Calendar Get Request");
            }
            catch(Exception e)
            {
                FailCallBack(new DeferredError<CalDavGetResponse>(e));
            }
        }

        [ExcludeFromCodeCoverage]
        private DeferredResult<CalDavGetResponse> FailCallBack(DeferredError<CalDavGetResponse> error)
        {
            try
            {
                string errorMessage = string.Format(
                    Context.ResourceManager.GetResourceTranslation("DAV.Agent.CalenderGetInfoQueryProcessor.FailCallback.ExceptionGeneral"));

                IQ response = GetErrorResponse("internal-server-error");

                var exception = error.Exception.InnerException as WebServiceCallException;
                if(exception != null)
                {
                    if(exception.Response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        errorMessage = string.Format(
                            Context.ResourceManager.GetResourceTranslation("DAV.Agent.CalenderGetInfoQueryProcessor.FailCallback.ExceptionForbidden"));
                        response = GetErrorResponse("forbidden");
                    }

                    if (exception.Response.ConnectivityFailure == ConnectivityFailure.Retry)
                    {
                        Signon.ResetConnection();
                    }
                }

                // With an inner exception, the error details are built from it. Otherwise the
                // localized general message is sent with type Unknown.
                if(error.Exception == null || error.Exception.InnerException == null)
                {
                    Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.Unknown, errorMessage), response);
                }
                else
                {
                    Payload.Set(new ErrorInformation(error.Exception.InnerException), response);
                }

                RespondToQuery(response);
            }
            catch(Exception)
            {
                var retIq = GetErrorResponse("internal-server-error");
                Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.Unknown, "internal-server-error"), retIq);
                RespondToQuery(retIq);
            }

            // Logged on every path, including the fallback reply.
            LogProcessingTime(@"Completed Calendar Get Request");
            return error;
        }

        [ExcludeFromCodeCoverage]
        private DeferredResult<CalDavGetResponse> SuccessCallback(DeferredResult<CalDavGetResponse> result)
        {
            try
            {
                // The GUID is created on every call but is used only when the data is sent through
                // a pipe.
                var pipeId = Guid.NewGuid().ToString();
                var response = GetResponse();

                if (result.Data.NamedPipe)
                {
                    NamedPipeManager.NamedPipeServerSendMessage(pipeId, result.Data.ResponseString, Context.Current.Logger);
                    // The original status code is kept, and only the data is replaced by the pipe
                    // ID.
                    Payload.Set(new CalDavGetResponse(pipeId, result.Data.StatusCode, true), response);
                }
                else
                {
                    Payload.Set(result.Data, response);
                }

                RespondToQuery(response);
                LogProcessingTime(@"Completed Calendar Get Request");
            }
            catch(Exception e)
            {
                FailCallBack(new DeferredError<CalDavGetResponse>(e));
            }
            return result;
        }
    }
}
