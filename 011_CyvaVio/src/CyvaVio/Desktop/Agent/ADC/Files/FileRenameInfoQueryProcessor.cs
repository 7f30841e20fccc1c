/*
 * Answers a file-rename info query by reading the rename request from the IQ payload, finding the
 * provider for the source file and asking it to rename asynchronously. When the Deferred
 * completes, Success marks the response data as successful and sends it back as the IQ result.
 * Failure, or any exception inside Success, sends an internal-server-error reply carrying the
 * failure message instead.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using jabber.protocol.client;
using MellaLor.Utilities;

using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.InfoQuery;
using CyvaVio.Desktop.Agent.Providers;

namespace CyvaVio.Desktop.Agent.ADC.Files
{
  public class FileRenameInfoQueryProcessor : InfoQueryProcessor
  {
    private FileRenameRequest Request {get; set;}

    [ExcludeFromCodeCoverage]
    internal FileRenameInfoQueryProcessor(IQ infoQuery, ElvoLixChannel channel, CentralSignon centralSignon,
        MellaLor.Utilities.Jabber.Handlers.UIDisplayHandler uiDisplayHandler)
        : base(infoQuery, channel, centralSignon, uiDisplayHandler) { }

    #region Processing DAV Requests

    /// <summary>
    /// Reponses with a file rename response
    /// </summary> 
    [ExcludeFromCodeCoverage]
    internal override void Process()
    {
      StartTime = DateTime.Now;
      Request = Payload.Get<FileRenameRequest>(InfoQuery);
      Context.Current.Logger.DebugFormat("Payload Request: {0}", Request.ToString());
      IADCResourceProvider ADCResourceProvider;
      // If no provider is found, this method does nothing more and no callbacks are attached.
      if (!TryGetProvider(Request.SourceFile, out ADCResourceProvider))
        return;

      var deferred = ADCResourceProvider.RenameFile(Request);
      deferred.AddCallback(Success, Failure);
    }

    private DeferredResult<FileRenameResponse> Success(DeferredResult<FileRenameResponse> result)
    {
      try
      {
        // An error result is turned into an exception so the catch below handles it the same way
        // as a failure while building the reply.
        if(result.IsError)
          throw new Exception(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ContactCusomizationInfoQueryProcessor.Success.Exception"));

        //if the status OK -> 200
        result.Data.IsSuccess = true;
        IQ response = GetResponse();
        Payload.Set(result.Data, response);
        RespondToQuery(response);
        return result;
      }
      catch (Exception ex)
      {
        // The error reply is sent by Failure, and its DeferredError becomes this callback's return
        // value.
        return Failure(new DeferredError<FileRenameResponse>(ex));
      }
    }

    private DeferredError<FileRenameResponse> Failure(DeferredError<FileRenameResponse> failure)
    {
      string author = "Request Failed";
      IQ response = GetErrorResponse("internal-server-error");

      try
      {
        // Uses the inner exception's message when there is one, otherwise the outer one; if
        // reading either throws, the reply keeps the text "Request Failed".
        author = (failure.Exception.InnerException ?? failure.Exception).Message;
      }
      catch (Exception) { }

      Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.Unspecified, author), response);
      RespondToQuery(response);
      return failure;
    }
    #endregion
  }
}
