/*
 * Deletes CalDAV entries through the provider that claims each entry's resource path, and keeps
 * the local calendar cache in step. GetPayload reads a CalDavDeleteRequest from the query, and
 * ProcessRequest deletes one CalDavFilePaths entry. After a successful delete, RequestSuccessful
 * removes that entry's file system path from the calendar cache for the entry's ClientId.
 * RequestFailed does nothing, so a failed delete leaves the cache unchanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;

using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.Providers;

using MellaLor.Utilities;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix;
using MellaLor.Utilities.ElvoLix.Calendar;

namespace CyvaVio.Desktop.Agent.InfoQuery
{
    internal class CalDavEntryDeleteInfoQueryProcessor : MultiRequestInfoQueryProcessor<CalDavFilePaths, CalDavDeleteResponse>
    {
        /// <summary>
        /// Not covered. This constructor is only a pass-thru to the base.
        /// </summary>
        /// <param name="iq"></param>
        /// <param name="channel"></param>
        /// <param name="centralSignon"></param>
        /// <param name="uiDisplayHandler"></param>
        [ExcludeFromCodeCoverage]
        public CalDavEntryDeleteInfoQueryProcessor(jabber.protocol.client.IQ iq, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
            : base (iq, channel, centralSignon, uiDisplayHandler)
        {
        }


        protected override Deferred<bool> ProcessRequest(CalDavFilePaths request)
        {
            // SingleOrDefault throws if more than one provider claims the path. No match throws a
            // translated exception instead of returning a deferred.
            var provider = Signon.Providers.SingleOrDefault(prov => prov.WillProvideResource(request.ResourcePath));
            if (provider == null)
            {
                throw new Exception(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ContactDeleteInfoQueryProcessor.ProcessRequest.Exception"));
            }

            return provider.DeleteCalDavItem(request);
        }
        protected override void RequestSuccessful(CalDavFilePaths request)
        {
            // The cache takes its input as a stream, so the path text is written into memory and
            // flushed.
            var resource = new MemoryStream();
            var writer = new StreamWriter(resource);
            writer.Write(request.FileSystemPath);
            writer.Flush();

            // The stream is rewound to the start because after writing it sits at the end, and the
            // cache would read nothing. Closing the writer afterwards also closes the stream.
            resource.Seek(0, SeekOrigin.Begin);

            Signon.CalendarCache.DeleteFromStream(request.ClientId, resource);

            writer.Close();
        }
        protected override void RequestFailed(CalDavFilePaths request)
        {
            // no action at this time
        }
        protected override MultiStepRequest<CalDavFilePaths> GetPayload()
        {
            return Payload.Get<CalDavDeleteRequest>(InfoQuery);
        }
    }
}
