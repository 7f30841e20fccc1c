/*
 * Answers an info query by requesting a transfer token from Signon and replying on the channel. On
 * success the token is written into the response IQ; if building or sending that reply throws, the
 * exception is passed to Failure. Failure replies with an internal-server-error IQ carrying error
 * information and logs the message.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using jabber.protocol.client;
using MellaLor.Utilities;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;
using CyvaVio.Desktop.Agent.Providers;
using MellaLor.Utilities.Jabber.Handlers;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
  class GetTransferTokenInfoQueryProcessor : InfoQueryProcessor
  {
    [ExcludeFromCodeCoverage]
    internal GetTransferTokenInfoQueryProcessor(IQ infoQuery, ElvoLixChannel channel,
        CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
      : base(infoQuery, channel, centralSignon, uiDisplayHandler)
    {
    }

    [ExcludeFromCodeCoverage]
    internal override void Process()
    {
      // The reply is sent from the callbacks, so Process returns before the query is answered.
      Deferred<TransferTokenResponse> deferred = Signon.GetTransferToken();
      deferred.AddCallback(Success, Failure);
    }

    private DeferredResult<TransferTokenResponse> Success(DeferredResult<TransferTokenResponse> result)
    {
      try
      {
        IQ backendResponse = GetResponse();
        Payload.Set(result.Data, backendResponse);
        RespondToQuery(backendResponse);
      }
      catch (Exception e)
      {
        // Sends an error reply instead of the success reply when writing the payload or sending it
        // fails.
        Failure(new DeferredError<TransferTokenResponse>(e));
      }
      return result;
    }

    private DeferredError<TransferTokenResponse> Failure(DeferredError<TransferTokenResponse> failure)
    {
      // Reads Exception.Message, or an empty message when there is no exception object.
      string format = failure.Exception != null ? failure.Exception.Message : string.Empty;
      IQ errorResponse = GetErrorResponse("internal-server-error");
      // When an inner exception exists, the error information is built from it; otherwise it is
      // marked unexpected and given the outer message, which is empty when there is no exception.
      if (failure.Exception == null || failure.Exception.InnerException == null)
      {
        var info = new ErrorInformation(ErrorInformation.ErrorTypes.UnExpected, format);
        Payload.Set(info, errorResponse);
      }
      else
      {
        var info = new ErrorInformation(failure.Exception.InnerException);
        Payload.Set(info, errorResponse);
      }
      RespondToQuery(errorResponse);
      Context.Current.Logger.Error(format);

      return failure;
    }
  }
}
