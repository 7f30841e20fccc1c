/*
 * Handles a contact upload query: each send request in the query body is uploaded through the
 * provider for its destination, and the query is answered later from that upload's callbacks.
 * Success attaches the request to a normal response; failure builds an error response whose
 * ErrorInformation depends on the HTTP status and, for a conflict, on whether the response body
 * marks it overridable. A request with no matching provider gets no reply from here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jabber.protocol.client;
using MellaLor.Utilities;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.Jabber;
using MellaLor.Utilities.Jabber.Handlers;
using MellaLor.Utilities.Jabber.Messages;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;
using CyvaVio.Desktop.Agent.Providers;
using System.Net;

namespace CyvaVio.Desktop.Agent.ADC.Contacts
{
    internal class ContactUploadInfoQueryProcessor : InfoQuery.InfoQueryProcessor
    {
        internal ContactUploadInfoQueryProcessor(IQ infoQuery, ElvoLixChannel channel, CentralSignon centralSignon, UIDisplayHandler uiDisplayHandler)
            : base(infoQuery, channel, centralSignon, uiDisplayHandler)
        {
        }

        internal override void Process()
        {
            var contactUpload = InfoQueryBody as MellaLor.Utilities.Jabber.Messages.ContactUpload;
            // Each request is handled on its own, so a query with several requests can produce
            // several replies.
            contactUpload.SendRequests.ForEach(ProcessContactUpload);
        }

        protected void ProcessContactUpload(ContactSendRequest request)
        {
            IADCResourceProvider provider;
            // When no provider matches the destination, the request is skipped without any reply.
            if (!TryGetProvider(request.Destination, out provider))
            {
                return;
            }

            var deferred = provider.UploadContact(request);

            // The success lambda captures the request so the reply can carry its data;
            // ErrorCallback receives only the error.
            deferred.AddCallback(result => SuccessCallback(result, request), ErrorCallback);
        }

        private DeferredResult<bool> ErrorCallback(DeferredError<bool> error)
        {
            IQ response;
            try
            {
                // Only the Forbidden case replaces this response; Conflict and every other status
                // keep it and differ only in the attached ErrorInformation.
                response = GetErrorResponse("internal-server-error");
                var failException = error.Exception.InnerException as WebServiceCallException;
                // Any exception in this block, such as when the inner exception is not a
                // WebServiceCallException, goes to the catch below, which still replies with a
                // generic upload failure.
                Agent.Logger.ErrorFormat("Contact upload failed with ADCResponseCode - {0}.", failException.Response.StatusCode);

                switch (failException.Response.StatusCode)
                {
                    case HttpStatusCode.Forbidden:
                        response = GetErrorResponse("forbidden");
                        Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.ContactUploadForbidden, ":" + failException.Message), response);
                        break;

                    case HttpStatusCode.Conflict:
                        string duplicateGuid;
                        ErrorInformation errorInformation;
                        if (IsOverridableConflict(failException, out duplicateGuid))
                        {
                            errorInformation = new ErrorInformation(ErrorInformation.ErrorTypes.ContactOverridableConflict,
                                string.IsNullOrEmpty(duplicateGuid) ? string.Empty : ":" + duplicateGuid);
                        }
                        else
                        {
                            errorInformation = new ErrorInformation(ErrorInformation.ErrorTypes.ContactDuplicate,
                                ":Unable to upload contact because the email address of this contact already exists in the Firm Central Contacts folder.");
                        }
                        Payload.Set(errorInformation, response);
                        break;

                    default:
                        Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.ContactUploadFail, ":" + failException.Message), response);
                        break;
                }

                RespondToQuery(response);
            }
            catch (Exception)
            {
                response = GetErrorResponse("internal-server-error");
                Payload.Set(new ErrorInformation(ErrorInformation.ErrorTypes.ContactUploadFail, "internal-server-error"), response);

                RespondToQuery(response);
            }
            // The received error is passed on unchanged to the rest of the deferred chain.
            return error;
        }

        private DeferredResult<bool> SuccessCallback(DeferredResult<bool> result, ContactSendRequest request)
        {
            try
            {
                Agent.Logger.InfoFormat("Contact Upload Successful to {0}.", request.Destination);

                var requestSendList = new List<ContactSendRequest> { request };

                Agent.Logger.InfoFormat("Contact Upload Attach {0}.", request.ResponseData);

                var response = GetResponse();
                MellaLor.Utilities.Jabber.Messages.ContactUpload.Attach(response, requestSendList);

                RespondToQuery(response);
            }
            catch (Exception exception)
            {
                // A failure while building the success reply is routed through ErrorCallback so
                // the query still gets an error reply.
                ErrorCallback(new DeferredError<bool>(exception));
            }

            return result;
        }

        /// <summary>
        /// Scans the raw body text instead of parsing it: it finds the quoted key, skips it and one
        /// separator character, and checks that the value starts with lowercase "true". For a body
        /// holding "IsOverridableConflict":true the value index is the key's index plus 23 plus 1,
        /// landing on the t; a space after the colon would give false. Only when true is the
        /// duplicate id looked up.
        /// </summary>
        private static bool IsOverridableConflict(WebServiceCallException failException, out string dupGuid)
        {
            dupGuid = string.Empty;

            var response = failException.Response;
            if (response == null)
            {
                return false;
            }

            var body = response.GetResponseBodyString();
            if (string.IsNullOrEmpty(body))
            {
                return false;
            }

            const string conflictKey = "\"IsOverridableConflict\"";
            var keyIndex = body.IndexOf(conflictKey, StringComparison.Ordinal);
            if (keyIndex == -1)
            {
                return false;
            }

            // skip the key and the separator that follows it
            var valueIndex = keyIndex + conflictKey.Length + 1;
            var isOverridable = body.Substring(valueIndex).StartsWith("true");
            if (isOverridable)
            {
                dupGuid = GetConflictContactGuid(body);
            }

            return isOverridable;
        }

        /// <summary>
        /// Splits the body on every colon and comma, finds a part containing "duplicate contact id"
        /// in any case, and takes the next part with spaces, backslashes, quotes and braces
        /// trimmed. A candidate of 30 characters or fewer is skipped and the search goes on; with
        /// no match the result is empty, which ErrorCallback turns into an empty detail with no ":"
        /// prefix.
        /// </summary>
        private static string GetConflictContactGuid(string responseBody)
        {
            if (string.IsNullOrEmpty(responseBody))
            {
                return string.Empty;
            }

            var parts = responseBody.Split(':', ',');
            for (var index = 0; index < parts.Length; index++)
            {
                if (!parts[index].ToLower().Contains("duplicate contact id"))
                {
                    continue;
                }

                var contactGuid = parts[index + 1].Trim(' ', '\\', '"', '{', '}');
                if (contactGuid.Length > 30)
                {
                    return contactGuid;
                }
            }

            return string.Empty;
        }
    }
}
