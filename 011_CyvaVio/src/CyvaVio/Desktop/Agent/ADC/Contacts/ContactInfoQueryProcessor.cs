/*
 * Answers a contacts query by finding the one provider that claims the requested path, asking it
 * for contacts since the last sync date, and replying with the vCard strings. Process starts the
 * provider call; SuccessCallback or ErrorCallback then sends the reply, and an exception while
 * building the success reply is rerouted to ErrorCallback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using jabber.protocol.client;
using MellaLor.JabberAgentService.ADC;
using MellaLor.Utilities;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.Services;
using CyvaVio.Desktop.Agent.Providers;

namespace CyvaVio.Desktop.Agent.ADC.Contacts
{
    /// <summary>
    /// General info query processor for strictly ADC providers
    /// </summary>
    internal class ContactInfoQueryProcessor : InfoQuery.InfoQueryProcessor
    {
        internal ContactInfoQueryProcessor(IQ infoQuery, ElvoLixChannel channel, CentralSignon centralSignon,
            UIDisplayHandler uiDisplayHandler)
            : base(infoQuery, channel, centralSignon, uiDisplayHandler)
        {
        }

        internal override void Process()
        {
            var contactsBody = InfoQueryBody as MellaLor.Utilities.Jabber.Messages.Contacts;
            // SingleOrDefault throws if more than one provider claims the path; a null provider
            // here is answered with an error response.
            var provider = Signon.Providers.SingleOrDefault(
                prov => prov.WillProvideResource(contactsBody.Path));
            if (provider == null)
            {
                ErrorCallback(new DeferredError<ContactList>(
                    new InvalidOperationException("No provider for contacts path " + contactsBody.Path)));
                return;
            }

            // Stays at DateTime.MinValue when LastSyncedDate cannot be cast to DateTime, because
            // the exception from the cast is swallowed.
            DateTime dateValue = new DateTime();

            try
            {
                dateValue = (DateTime) contactsBody.LastSyncedDate;
            }
            catch { }
            // The request
            var request = new ContactsGetRequest
            {
                Path = contactsBody.Path,
                ContactType = contactsBody.IsPrivate,
                LastSyncedDateTime = dateValue
            };

            // The lambda carries this request into SuccessCallback, which overwrites its sync date
            // before attaching it to the reply.
            var def = provider.GetContacts(request);
            def.AddCallback(success => SuccessCallback(success, request), ErrorCallback);
        }

        /// <summary>
        /// Handles Unsuccessful retrieval of Contacts.
        /// </summary>
        private DeferredResult<ContactList> ErrorCallback(DeferredError<ContactList> error)
        {
            // Every failure gets the same internal-server-error reply with a general translated
            // message; the error is then logged and returned so the chain stays failed.
            IQ response = GetErrorResponse("internal-server-error");
            Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.GeneralError,
                                                    Context.ResourceManager.GetResourceTranslation(
                                                        "DAV.Agent.ContactInfoQueryProcessor.ErrorCallback.Exception")), response);
            RespondToQuery(response);
            Agent.Logger.Error("Unable to Donwload Contacts.", error.Exception);
            return error;
        }

        /// <summary>
        /// Handles Successful retrieval of Contacts.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="request"></param>
        /// <returns>The result object as is</returns>
        private DeferredResult<ContactList> SuccessCallback(DeferredResult<ContactList> result,
            ContactsGetRequest request)
        {

            try
            {
                // A null VCFDatas throws here and is answered through the catch below.
                Agent.Logger.InfoFormat("Successfully Downloaded {0} Contacts.", result.Data.VCFDatas.Length);
                var response = GetResponse();
                var list = new List<string>();

                foreach (VCFData data in result.Data.VCFDatas)
                {
                    list.Add(data.Data);
                }

                // The reply carries the provider's last-modified date instead of the date that was
                // asked for.
                request.LastSyncedDateTime = result.Data.LastModifiedDate;

                MellaLor.Utilities.Jabber.Messages.Contacts.Attach(response, request, list);
                RespondToQuery(response);
            }
            catch (System.Exception exception)
            {
                // An error reply is sent, yet the original successful result is still returned
                // below.
                ErrorCallback(new DeferredError<ContactList>(exception));
            }
            return result;
        }
    }
}
