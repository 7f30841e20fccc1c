/*
 * Answers a delete-orphaned-files info query by asking each file's resource provider to delete it,
 * then replying whether every deletion succeeded. Process accepts only a
 * DeleteOrphanedFilesRequest and answers an empty file list with true at once. Otherwise it
 * collects one deferred per file into a DeferredList whose combined result reaches Callback.
 */
namespace CyvaVio.Desktop.Agent.ADC.Files
{
    using System;
    using System.Linq;

    using CyvaVio.Desktop.Agent.InfoQuery;
    using CyvaVio.Desktop.Agent.Providers;

    using jabber.protocol.client;

    using MellaLor.Utilities;
    using MellaLor.Utilities.Jabber;
    using MellaLor.Utilities.Jabber.Handlers;
    using MellaLor.Utilities.Jabber.Messages;
    using MellaLor.Utilities.ElvoLix.Files;

    internal class FileMonitorInfoQueryProcessor : InfoQueryProcessor
    {

        internal FileMonitorInfoQueryProcessor(IQ infoQuery, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
            : base(infoQuery, channel, centralSignon, uiDisplayHandler)
        {   
        }

        internal override void Process()
        {
            var payloadType = Payload.GetPayloadType(InfoQuery);
            if (payloadType != typeof(DeleteOrphanedFilesRequest))
            {
                throw new Exception(string.Format("unknown payload type:{0}", payloadType));
            }

            var req = Payload.Get<DeleteOrphanedFilesRequest>(InfoQuery);

            // An empty file list is answered with true at once.
            if (req.Files.Count == 0)
            {
                var emptyResponse = GetResponse();
                Payload.Set<bool>(true, emptyResponse);
                RespondToQuery(emptyResponse);
                return;
            }
            
            var deferreds = new DeferredList<bool>();
            req.Files.ForEach(paths =>
                {
                    IADCResourceProvider provider;
                    // Files whose provider can't be found add no deferred, so they don't count
                    // toward the answer.
                    if (TryGetProvider(paths.ResourcePath, out provider))
                    {
                        deferreds.Add(provider.DeleteOrphanedFile(paths));
                    }
                });

            deferreds.AddBoth(Callback);
        }

        private DeferredResult<System.Collections.Generic.List<DeferredResult<bool>>> Callback(DeferredResult<System.Collections.Generic.List<DeferredResult<bool>>> deferredResult)
        {
            try
            {
                var response = GetResponse();
                // True only if every collected result is true; results true, false, true give
                // false.
                Payload.Set<bool>(deferredResult.Data.All(result => result.Data), response);

                RespondToQuery(response);
            }
            catch (Exception)
            {
                // Any exception while building or sending the reply, such as a null Data, produces
                // an internal-server-error response instead.
                RespondToQuery(GetErrorResponse("internal-server-error"));
            }

            return deferredResult;
        }
    }
}
