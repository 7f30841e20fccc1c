/*
 * Takes a list of upload UIDs from the query and removes those items from the persistent upload
 * queue. It replies with the collection the queue returns as canceled. Any exception gives a
 * generic internal-server-error reply instead.
 */
using System;

using MellaLor.Utilities;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;

using CyvaVio.Desktop.Agent.Providers;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.ADC.Files;


namespace CyvaVio.Desktop.Agent.InfoQuery
{
    /// <summary>
    /// Processes request received from the CoSi UI to cancel the upload of files queued
    /// </summary>
    internal class FileUploadCancelInfoQueryProcessor : InfoQueryProcessor
    {
        internal FileUploadCancelInfoQueryProcessor(jabber.protocol.client.IQ infoQuery, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
            : base(infoQuery, channel, centralSignon, uiDisplayHandler)
        { }

        internal override void Process()
        {
            try
            {
                var request = Payload.Get<FileUploadCancelRequest>(InfoQuery);

                // The reply reports the collection returned here, not the requested UIDList.
                var canceledUIDs = PersistentQueue.RemoveItemsFromQueue(request.UIDList);

                var response = GetResponse();

                Payload.Set(new FileUploadCancelResponse(canceledUIDs), response);

                RespondToQuery(response);
            }
            catch (Exception)
            {
                // Every failure, whether from reading the payload or from changing the queue, is
                // answered with the same InternalError payload.
                var response = GetErrorResponse("internal-server-error");

                Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.InternalError, "internal-server-error"), response);

                RespondToQuery(response);
            }
        }
    }
}
