using System;
using System.Collections.Generic;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.ResourceMapping;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.UI;
using jabber.protocol.client;
using System.Text;
using System.IO;

namespace MellaLor.Utilities.ElvoLix.Contacts
{
    /// <summary>
    /// Class to handle fetching and putting Contacts.
    /// </summary>
    public class ContactsHandler : ElvoLixHandler
    {
        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="channel">The Channel to use throughout the handler.</param>
        public ContactsHandler(ElvoLixChannel channel) : base(channel, "http://cyvavio.com/wsf/contacts")
        {

        }

        #endregion // Constructors

        #region Public Methods

        /// <summary>
        /// Getting the contacts.
        /// </summary>
        /// <param name="request">Request to send.</param>
        /// <param name="callback">Function to be called when a response is received.</param>
        public void GetContacts(ContactsGetRequest request, QueryCallback callback)
        {
            // The query is built and its payload attached before Send; the response goes to the
            // callback asynchronously.
            IQ iq = CreateQuery();
            MellaLor.Utilities.Jabber.Messages.Contacts.Attach(iq, request, null);
            Send(iq, callback, this);
        }

        /// <summary>
        /// Putting the contacts.
        /// </summary>
        /// <param name="sendRequests">Request to send.</param>
        /// <param name="callback">Function to be called when a response is received.</param>
        /// <param name="errorCallback">Function to be called when an error response is received.</param>
        public void SendContacts(List<ContactSendRequest> sendRequests, QueryCallback callback, QueryCallback errorCallback)
        {
            IQ iq = CreateQuery();
            ContactUpload.Attach(iq, sendRequests);
            // Unlike GetContacts, errors are routed to a separate errorCallback.
            Send(iq, callback, errorCallback, this);
        }

        /// <summary>
        /// Gets all of the contact resource mappers.
        /// </summary>
        /// <returns>List of ResourcePrefix mappings.</returns>
        public List<ResourceMapper> GetContactResourceMappers()
        {
            // SendPayload runs synchronously and its Mappers may be null; a null response would
            // throw here.
            List<ResourceMapper> mappers = SendPayload<ResourceMappingRequest, ResourceMappingResponse>(
                new ResourceMappingRequest(ResourceMapper.Types.Contacts)).Mappers;

            Context.Current.Logger.Info("Got contact collection contents.");
            // Returns an empty list rather than null so callers can enumerate without checking.
            return mappers ?? new List<ResourceMapper>();
        }

        /// <summary>
        /// Sends a request to delete contacts.
        /// </summary>
        /// <param name="deleteRequests">List of files to delete.</param>
        /// <returns>ContactDeleteResponse object.</returns>
        public ContactDeleteResponse DeleteContacts(List<string> deleteRequests)
        {
            // A null response is returned unchanged with no message shown.
            ContactDeleteResponse response = SendPayload<ContactDeleteRequest, ContactDeleteResponse>(
                new ContactDeleteRequest {Requests = deleteRequests});

            // Shows one error dialog listing every failed request with its file name and reason,
            // then still returns the response.
            if (response != null && !response.Success)
            {
                const string fmt = "{0} -- {1}";
                var sb = new StringBuilder(ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.ContactsHandler.DeleteContacts.ExceptionBaseMessage") + Environment.NewLine);
                sb.AppendLine(string.Format(fmt, ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.DeleteExceptionBaseName"), ResourceMessagesManager.Instance().GetResourceTranslation("DAV.Utilities.DeleteExceptionBaseReason")));
                // Only the file name part of each request path is shown, e.g. "a/b/c.vcf" displays
                // as "c.vcf".
                response.FailedRequests.ForEach(f => sb.AppendLine(string.Format(fmt, Path.GetFileName(f.Request), f.ErrorMessage)));

                PaMessageBox.ShowError(sb.ToString());
            }
            return response;
        }

        /// <summary>
        /// Gets the theme and configuration parameters for a specified customization path.
        /// </summary>
        /// <param name="path">The customization path.</param>
        /// <returns>Returns array of values.</returns>
        public ContactsCustomizationResponse GetContactsCustomization(string path)
        {
            ContactsCustomizationResponse response = SendPayload<ContactsCustomizationRequest, ContactsCustomizationResponse>(
                new ContactsCustomizationRequest { Path = path });

            return response;
        }

        #endregion Public Methods
    }
}
