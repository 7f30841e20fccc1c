/*
 * Serves a calendar attachment download request by reading it from the IQ payload, asking the
 * provider for its resource path to download the attachment, and replying when the Deferred
 * completes. On success the content goes directly into the reply, or, when the provider sets
 * NamedPipe, over a named pipe keyed by a fresh GUID, with only that key and the status code in
 * the reply. On failure the reply is an error IQ whose condition and text depend on any wrapped
 * WebServiceCallException, and a Retry connectivity failure also resets the signon connection.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using jabber.protocol.client;
using MellaLor.Utilities;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.Services;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.Providers;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
  public class CalDavDownloadAttachmentInfoQueryProcessor : InfoQueryProcessor
  {
    [ExcludeFromCodeCoverage]
    public CalDavDownloadAttachmentInfoQueryProcessor(IQ iq, ElvoLixChannel channel,
        CentralSignon centralSignon, MellaLor.Utilities.Jabber.Handlers.UIDisplayHandler uiDisplayHandler)
        : base(iq, channel, centralSignon, uiDisplayHandler)
    {
    }

    [ExcludeFromCodeCoverage]
    internal override void Process()
    {
      // This Deferred is replaced by the provider's; if no provider matches, no callbacks are
      // attached and this method sends no reply.
      Deferred<CalDavDownloadAttachmentResponse> deferred = new Deferred<CalDavDownloadAttachmentResponse>();

      CalDavDownloadAttachmentRequest request =
        MellaLor.Utilities.Jabber.Messages.Payload.Get<CalDavDownloadAttachmentRequest>(this.InfoQuery);

      IADCResourceProvider destinationProvider;
      if (TryGetProvider(request.ResourcePath, out destinationProvider))
      {
        deferred = destinationProvider.DownloadCalendarAttachment(request);
        deferred.AddCallback(SuccessCallback, FailCallBack);
      }
    }

    [ExcludeFromCodeCoverage]
    private DeferredResult<CalDavDownloadAttachmentResponse> FailCallBack(
        DeferredError<CalDavDownloadAttachmentResponse> error)
    {
      try
      {
        string errorMessage =
            string.Format(
                MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation(
                    "DAV.Agent.CalDavDownloadAttachmentInfoQueryProcessor.FailCallback.ExceptionGeneral"));

        IQ result = this.GetErrorResponse("internal-server-error");

        // Only an inner WebServiceCallException is inspected; a 403 switches both the message and
        // the error condition to "forbidden".
        WebServiceCallException webServiceCallException = error.Exception.InnerException as WebServiceCallException;
        if (webServiceCallException != null)
        {
          if (webServiceCallException.Response.StatusCode == HttpStatusCode.Forbidden)
          {
            errorMessage =
                string.Format(
                    MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation(
                        "DAV.Agent.CalDavDownloadAttachmentInfoQueryProcessor.FailCallback.ExceptionForbidden"));
            result = this.GetErrorResponse("forbidden");
          }
          if (webServiceCallException.Response.ConnectivityFailure == ConnectivityFailure.Retry)
          {
            Signon.ResetConnection();
          }
        }

        // When an inner exception exists, its details go into the reply and the message chosen
        // above is not used; that message appears only without an inner exception.
        if (error.Exception != null && error.Exception.InnerException != null)
        {
          Payload.Set<ErrorInformation>(new ErrorInformation(error.Exception.InnerException), result);
        }
        else
        {
          Payload.Set<ErrorInformation>(new ErrorInformation(ErrorInformation.ErrorTypes.Unspecified, errorMessage), result);
        }

        this.RespondToQuery(result);
      }
      catch (Exception)
      {
        // If building the detailed error reply throws, a plain internal-server-error reply is sent
        // so the query still gets an answer.
        IQ result = this.GetErrorResponse("internal-server-error");
        MellaLor.Utilities.Jabber.Messages.Payload.Set<ErrorInformation>(new ErrorInformation(ErrorInformation.ErrorTypes.Unspecified,
                "internal-server-error"), result);
        this.RespondToQuery(result);
      }

      this.LogProcessingTime("Completed download attachment Request");
      return error;
    }

    [ExcludeFromCodeCoverage]
    private DeferredResult<CalDavDownloadAttachmentResponse> SuccessCallback(
        DeferredResult<CalDavDownloadAttachmentResponse> result)
    {
      try
      {
        string uid = Guid.NewGuid().ToString();
        IQ response = GetResponse();

        // With NamedPipe set, ResponseString is sent on the pipe under uid and the reply carries
        // only uid, the status code and true in place of the content.
        if (result.Data.NamedPipe)
        {
          NamedPipeManager.NamedPipeServerSendMessage(uid, result.Data.ResponseString,
                  MellaLor.Utilities.Context.Current.Logger);
          Payload.Set(new CalDavDownloadAttachmentResponse(uid, result.Data.StatusCode, true), response);
        }
        else
        {
          Payload.Set(result.Data, response);
        }
        RespondToQuery(response);
        LogProcessingTime("Completed download attachment Request");
      }
      catch (Exception e)
      {
        // An exception while replying is passed to FailCallBack, which sends an error reply; the
        // original result is still returned.
        FailCallBack(new DeferredError<CalDavDownloadAttachmentResponse>(e));
      }
      return result;
    }
  }
}
