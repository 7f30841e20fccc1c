/*
 * Answers a resources info query synchronously from local storage, copying the repository's
 * resources into the response when the storage factory has one and reporting status OK. Any
 * exception instead produces a "resource-constraint" error reply whose message is "Failure Getting
 * Resources" followed by the exception text.
 */
using System;
using System.Net;
using System.Linq;
using jabber.protocol.client;
using MellaLor.Utilities.Jabber;
using CyvaVio.Desktop.Agent.Providers;
using MellaLor.Utilities;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.Services;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
  public class ResourcesInfoQueryProcessor : InfoQueryProcessor
  {
    public ResourcesInfoQueryProcessor(IQ iq, ElvoLixChannel channel, CentralSignon centralSignon,
        UIDisplayHandler uiDisplayHandler)
        : base(iq, channel, centralSignon, uiDisplayHandler)
    {

    }

    internal override void Process()
    {
      try
      {
        IQ response = GetResponse();
        ResourcesResponse responsePayload = new ResourcesResponse();
        // get from database
        var resourceFactor = ResourcesStorageFactory.Instance();
        // Without a repository the response still goes out with status OK and Resources as the
        // constructor left it.
        if (resourceFactor.ResourcesRepository != null)
        {
          responsePayload.Resources = resourceFactor.ResourcesRepository.ToList();
        }

        responsePayload.StatusCode = HttpStatusCode.OK;

        Payload.Set(responsePayload, response);
        RespondToQuery(response);
        LogProcessingTime("Completed Resource Request");
      }
      catch (Exception e)
      {
        string message = String.Format(String.Format("{0} {1}", "Failure Getting Resources", e.Message));
        IQ result = GetErrorResponse("resource-constraint");
        Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.Unspecified, message), result);
        RespondToQuery(result);
        LogProcessingTime("Completed Resource Request");
      }
    }
  }
}
