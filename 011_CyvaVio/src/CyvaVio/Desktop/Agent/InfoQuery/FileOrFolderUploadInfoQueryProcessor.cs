/*
 * Handles an upload query. It reads the FileOrFolderUploadRequest payload, starts the file queue
 * loader, queues the move requests and replies with an empty FileOrFolderUploadResponse. The reply
 * means the uploads were queued, not that they finished. If queuing or replying throws, an
 * internal-server-error IQ with ErrorInformation is sent instead; failures while reading the
 * payload or starting the loader happen outside that handler and propagate.
 */
using System;
using System.Collections.Generic;
using MellaLor.Utilities.ElvoLix.Files;
using CyvaVio.Desktop.Agent.ADC.Files;
using CyvaVio.Desktop.Agent.Providers;
using jabber.protocol.client;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.Services;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
    internal class FileOrFolderUploadInfoQueryProcessor : InfoQueryProcessor
    {
        private List<FileMoveRequest> _moveRequests;

        internal FileOrFolderUploadInfoQueryProcessor(IQ infoQuery, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
            : base(infoQuery, channel, centralSignon, uiDisplayHandler)
        {
        }

        internal override void Process()
        {
            var fileMoveRequests = Payload.Get<FileOrFolderUploadRequest>(InfoQuery);
            _moveRequests = fileMoveRequests.MoveRequests;
            FileQueueLoader.Start();
            HandleFileUploads();
        }

        /// <summary>
        /// Relies on Process having set _moveRequests first.
        /// </summary>
        private void HandleFileUploads()
        {
            try
            {
                FileQueueLoader.QueueFileUploads(_moveRequests);
                var iq = GetResponse();
                Payload.Set(new FileOrFolderUploadResponse(), iq);
                RespondToQuery(iq);
            }
            catch (Exception)
            {
                var errorIQ = GetErrorResponse("internal-server-error");
                Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.NoregistratedProviders, "internal-server-error"), errorIQ);
                RespondToQuery(errorIQ);
            }
        }
    }
}
