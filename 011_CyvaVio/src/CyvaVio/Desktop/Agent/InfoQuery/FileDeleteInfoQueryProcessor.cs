using System;
using System.Linq;
using jabber.protocol.client;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Jabber.Messages;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.Providers;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
    /// <summary>
    /// An InfoQueryProcessor to delete a number of files.
    /// </summary>
    class FileDeleteInfoQueryProcessor : MultiRequestInfoQueryProcessor<FilePaths, FileDeleteResponse>
    {
        /// <summary>
        /// An InfoQueryProcessor to delete a number of files.
        /// </summary>
        /// <param name="infoQuery"></param>
        /// <param name="channel"></param>
        /// <param name="centralSignon"></param>
        /// <param name="uiDisplayHandler"></param>
        internal FileDeleteInfoQueryProcessor(IQ infoQuery, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
            : base(infoQuery, channel, centralSignon, uiDisplayHandler)
        { }

        /// <summary>
        /// Processes each individual file delete request.  This breaks out the processing according
        /// to the native resource type.  Fires a throw in case we were unable to find an appropriate
        /// resource provider.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        protected override Deferred<bool> ProcessRequest(FilePaths request)
        {
            // SingleOrDefault throws if more than one provider claims the path; that throw is
            // reported as a failure for this request.
            var resourceProvider = Signon.Providers.SingleOrDefault(
                prov => prov.WillProvideResource(request.ResourcePath));

            // Throwing here is caught by Process, which records the item as failed with this
            // message.
            if (resourceProvider == null)
                throw new Exception(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ContactDeleteInfoQueryProcessor.ProcessRequest.Exception"));

            // The provider's deferred result decides whether the item goes into the success list
            // or the failed list.
            return resourceProvider.DeleteFile(request);
        }

        /// <summary>
        /// Upon successful request this method can be used to respond to the user
        /// that the resource was deleted properly.
        /// </summary>
        /// <param name="request"></param>
        protected override void RequestSuccessful(FilePaths request)
        {
        }

        /// <summary>
        /// Upon unsuccessful request this method can be used to respond to the user
        /// that the resource failed to be deleted properly.
        /// </summary>
        /// <param name="request"></param>
        protected override void RequestFailed(FilePaths request)
        {
        }

        /// <summary>
        /// Returns the payload of requested file deletes on the client.
        /// </summary>
        /// <returns></returns>
        protected override MultiStepRequest<FilePaths> GetPayload()
        {
            // The payload is read as a FileDeleteRequest, which is returned as a MultiStepRequest
            // of FilePaths.
            return Payload.Get<FileDeleteRequest>(InfoQuery);
        }
    }
}
