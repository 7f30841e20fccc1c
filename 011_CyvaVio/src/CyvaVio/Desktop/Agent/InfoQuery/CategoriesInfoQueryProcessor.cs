/*
 * Gathers calendar categories from each signon provider that will serve the request's resource
 * path and answers the info query with them merged. Each matching provider's GetCategories
 * Deferred goes into a DeferredList, whose callbacks receive the list of individual results.
 * SuccessCallback concatenates their categories into one list for the reply; FailCallBack replies
 * with an error IQ and resets the signon connection on a Retry connectivity failure.
 */
using System.Collections.Generic;
using System.Linq;
using jabber.protocol.client;
using MellaLor.Utilities;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.Services;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.Providers;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
  public class CategoriesInfoQueryProcessor : InfoQueryProcessor
  {
    public CategoriesInfoQueryProcessor(IQ iq, ElvoLixChannel channel, CentralSignon centralSignon,MellaLor.Utilities.Jabber.Handlers.UIDisplayHandler uiDisplayHandler)
        : base(iq,channel,centralSignon,uiDisplayHandler) { }


    internal override void Process()
    {
      var results = new DeferredList<CategoriesDavResponse>();
      var request = MellaLor.Utilities.Jabber.Messages.Payload.Get<CategoriesDavRequest>(InfoQuery);
      Signon.Providers.ToList().ForEach((provider) =>
      {
        // Providers that decline the path add nothing, so only matching providers contribute
        // results.
        if (provider.WillProvideResource(request.ResourcePath))
          results.Add(provider.GetCategories(request));
      });
      results.AddCallback(SuccessCallback, FailCallBack);
    }
    private DeferredResult<List<DeferredResult<CategoriesDavResponse>>> FailCallBack(DeferredError<List<DeferredResult<CategoriesDavResponse>>> error)
    {
      try
      {
        string errorMessage = string.Format("Failure Getting Categories");
        IQ result = this.GetErrorResponse("internal-server-error");
        if (error.Exception != null && error.Exception.InnerException != null)
        {
          MellaLor.Utilities.Jabber.Messages.Payload.Set<ErrorInformation>(new ErrorInformation(error.Exception.InnerException), result);
        }
        else
        {
          MellaLor.Utilities.Jabber.Messages.Payload.Set<ErrorInformation>(new ErrorInformation(ErrorInformation.ErrorTypes.Unspecified, errorMessage), result);
        }
        this.RespondToQuery(result);
        LogProcessingTime("Completed Categories Request");

        // The connection reset happens after the error reply has already been sent.
        var webServiceCallException = error.Exception.InnerException as WebServiceCallException;
        if (webServiceCallException != null)
        {
          if (webServiceCallException.Response.ConnectivityFailure == ConnectivityFailure.Retry)
          {
            Signon.ResetConnection();
          }
        }
      }
      catch (System.Exception)
      {
        // If building the error reply throws, a GeneralServiceFault reply is sent instead so the
        // query is still answered.
        IQ result = this.GetErrorResponse("internal-server-error");
        MellaLor.Utilities.Jabber.Messages.Payload.Set<ErrorInformation>(new ErrorInformation(ErrorInformation.ErrorTypes.GeneralServiceFault, "internal-server-error"), result);
        this.RespondToQuery(result);

      }
      return error;
    }
    private DeferredResult<List<DeferredResult<CategoriesDavResponse>>> SuccessCallback(DeferredResult<List<DeferredResult<CategoriesDavResponse>>> result)
    {
      try
      {
        IQ response = GetResponse();
        CategoriesDavResponse responsePayload = new CategoriesDavResponse();
        var categories = new CategoriesDavList();

        // Categories are appended in result order; for example, results holding [A, B] and [C]
        // give [A, B, C].
        result.Data.ForEach((deferredResult) => categories.AddRange(deferredResult.Data.Categories));

        responsePayload.Categories = categories;
        // The status code comes from the merged list rather than from any single provider's
        // response.
        responsePayload.StatusCode = categories.StatusCode;
        MellaLor.Utilities.Jabber.Messages.Payload.Set<CategoriesDavResponse>(responsePayload, response);
        this.RespondToQuery(response);
        LogProcessingTime("Completed Categories Request");
      }
      catch (System.Exception ex)
      {
        // An exception while merging, such as a result without data, is reported through
        // FailCallBack, and the original result is still returned.
        FailCallBack(new DeferredError<List<DeferredResult<CategoriesDavResponse>>>(ex));
      }
      return result;
    }
  }
}
