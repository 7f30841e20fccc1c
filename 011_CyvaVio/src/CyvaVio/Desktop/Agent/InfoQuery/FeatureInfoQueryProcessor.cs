using System;
using jabber.protocol.client;
using MellaLor.Utilities;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.Services;
using MellaLor.Utilities.UI;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.Providers;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
    /// <summary>
    /// Answers a feature request with the features the web service reported for the given product
    /// family at session start.
    /// </summary>
    internal class FeatureInfoQueryProcessor : InfoQueryProcessor
    {
        internal FeatureInfoQueryProcessor(IQ infoQuery, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
            : base(infoQuery, channel, centralSignon, uiDisplayHandler)
        {
        }

        internal override void Process()
        {
            try
            {
                var request = Payload.Get<FeatureRequest>(InfoQuery);
                IADCResourceProvider provider;
                // TryGetProductProvider has already answered with NoProvider when it fails.
                if (!TryGetProductProvider(request.ProductFamily, out provider))
                {
                    Context.Current.Logger.Error(UserMessages.CannotRetrieveProduct);
                    return;
                }

                var iq = GetResponse();
                Payload.Set(new FeatureResponse(provider.GetFeatureInfo(), true), iq);
                RespondToQuery(iq);
            }
            catch (Exception e)
            {
                IQ iq = GetErrorResponse("internal-server-error");
                Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.NotSet, e.Message), iq);
                RespondToQuery(iq);
                Context.Current.Logger.Error(e.Message);
            }
        }
    }
}
