/*
 * Deletes one remote file by sending an HTTP DELETE through a call built by the supplied factory,
 * and reports the outcome through a Deferred<bool>. The static helper creates the Deferred, gives
 * it to a new instance and starts the delete before returning it, so callers attach callbacks to
 * an operation already in flight. When the call completes, ProcessDeleteResponse maps the response
 * to either a true result or an error on that same Deferred.
 */
using System;
using System.Collections.Generic;
using jabber;
using log4net;
using static MellaLor.JabberAgentService.ADC.ADCProductConnection;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;

namespace CyvaVio.Desktop.Agent.ADC.Files
{
  /// <summary>
  /// Delete file on Adc server
  /// </summary>
  public class ADCFileDelete
  {
    public static Deferred<bool> ADCFileDeleteDeferred(string destinationHttpPath, WebServiceCallFactory callFactory)
    {
      Deferred<bool> retVal = new Deferred<bool>();
      ADCFileDelete addDelete = new ADCFileDelete(destinationHttpPath, callFactory, retVal);

      addDelete.StartDelete();
      return retVal;
    }

    public string DestinationHttpPath { get; private set; }
    private WebServiceCallFactory _callFactory { get; set; }
    public Deferred<bool> Deferred { get; private set; }

    public ADCFileDelete(string destinationHttpPath, WebServiceCallFactory callFactory, Deferred<bool> deferred)
    {
      DestinationHttpPath = destinationHttpPath;
      _callFactory = callFactory;
      Deferred = deferred;
    }

    public void StartDelete()
    {
      try
      {
        // The header dictionary stays empty, so the DELETE carries no extra headers set here.
        Dictionary<string, string> Headers = new Dictionary<string, string>();

        WebServiceCall call = _callFactory.Invoke();
        call.Method = "DELETE";
        call.Url = DestinationHttpPath;
        call.Headers = Headers;

        call.Send(response => ProcessDeleteResponse(response));
      }
      catch (Exception ex)
      {
        // An exception while building or sending the call still settles the Deferred, through its
        // errbacks, with the destination path in the message.
        string message = string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCFileDelete.StartDelete.Exception"), DestinationHttpPath);
        Deferred.DoErrbacks(new DeferredError<bool>(new DeferredExecutionException(message, ex)));
      }
    }

    public void ProcessDeleteResponse(WebServiceCallResponse response)
    {
      // 204 No Content and 404 Not Found both count as success, so a file that is already gone
      // resolves with true just like one deleted now.
      if (response.StatusCode == System.Net.HttpStatusCode.NoContent || response.StatusCode == System.Net.HttpStatusCode.NotFound)
      {
        Deferred.DoCallbacks(new DeferredResult<bool>(true));
      }
      else if (response.ConnectivityFailure != ConnectivityFailure.None)
      {
        Deferred.DoErrbacks(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCFileDelete.ProcessDeleteResponse.ExceptionConnectivity"), response));
      }
      else if (response.StatusCode == System.Net.HttpStatusCode.Forbidden)
      {
        Deferred.DoErrbacks(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCFileDelete.ProcessDeleteResponse.ExceptionPermission"), response));
      }
      else
      {
        // Any other outcome ends in a generic request error that, unlike the two above, does not
        // carry the response.
        Deferred.DoErrbacks(new DeferredExecutionException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCFileDelete.ProcessDeleteResponse.ExceptionRequest")));
      }
    }
  }
}
