/*
 * Exposes WebDAV-style operations over the product connection: creating folders, moving, copying,
 * renaming and deleting items, fetching and uploading contacts, downloading files, and reading
 * matters and supported file types. Every method builds a WebServiceCall through
 * CreateWebServiceCall, or hands that factory to a helper class. It then sends the call and
 * returns a Deferred at once; the send callback later resolves it through DoCallbacks or
 * DoErrbacks. Responses fall into success, connectivity failure and other failure paths, each
 * mapped to its own translated exception. The matters and file-types reads turn most failures into
 * empty results rather than errors, except for Unauthorized.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO;
using Microsoft.Win32;
using MellaLor.Win32;
using ADC = CyvaVio.Desktop.Agent.ADC;
using Agent = CyvaVio.Desktop.Agent;
using Tabs = MellaLor.Utilities.Tabs;
using PATabs = MellaLor.Utilities.Tabs;
using MellaLor.Utilities;
using System.Net;
using Ical.Net;
using Ical.Net.Interfaces.DataTypes;
using Ical.Net.Interfaces.Components;
using Ical.Net.Serialization;
using Ical.Net.Serialization.iCalendar.Serializers.DataTypes;
using Ical.Net.DataTypes;
using DCI = MellaLor.Utilities.Data.Calendar;
using PA = MellaLor.Utilities.ElvoLix;
using Prm = MellaLor.Utilities.Prm;
using Newtonsoft.Json;
using MellaLor.Utilities.ElvoLix.Files;
using CyvaVio.Desktop.Agent.ADC.Files;
using System.Net.Http;
using NodaTime;
using Newtonsoft.Json.Linq;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.ResourceDescriptions;
using Application = System.Windows.Forms.Application;
using Thread = System.Threading.Thread;
using ISI = CyvaVio.DesktopCosi;
using CyvaVio.Desktop.Agent.ADC;

namespace MellaLor.JabberAgentService.ADC
{
    public partial class ADCProductConnection : IADCResourceProvider
    {
        #region PATH MANIPULATION

        /// <summary>
        /// Creates a collection with a body-less MKCOL request to destinationPath. On success it
        /// parses the response into a ResourceSet for the created folder. On failure it errbacks
        /// with either a connectivity exception or a validation failure derived from the HTTP
        /// status.
        /// </summary>
        public new Deferred<ResourceSet> DavCreateFolder(string destinationPath)
        {
            var implDeferred = new Deferred<ResourceSet>();
            WebServiceCall wscMkcol = CreateWebServiceCall();
            wscMkcol.Method = "MKCOL";
            wscMkcol.ContentType = "text/xml; charset=UTF-8";
            wscMkcol.Url = destinationPath;
            // No body is passed to Send, so the declared length must be zero for the MKCOL request
            // to be well formed.
            wscMkcol.ContentLength = 0;
            wscMkcol.Send(
                delegate(WebServiceCallResponse response)
                {
                    // Disposes the underlying response on every branch, including after an
                    // exception in the success path.
                    using (var _ = response.Response)
                    {
                        if (response.IsSuccessful)
                        {
                            try
                            {
                                // The target collection is resolved from the response's own URI,
                                // not from destinationPath, and is then handed to the metadata
                                // transform used to build the resource set.
                                var destinationCollection = GetCollectionByUri(response.ResponseUri.AbsoluteUri);
                                var resSet = response.GetResponse<ResourceItem>(
                                    new MetadataTransformHelper(destinationCollection, response));
                                var result = new DeferredResult<ResourceSet>(resSet);
                                implDeferred.DoCallbacks(result);
                            }
                            catch (Exception ex)
                            {
                                new DeferredExecutionException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCCreateFolder.StartUpload.ExceptionResourceSet"), ex);
                                // The errback receives the raw exception that was caught while
                                // resolving or parsing the result.
                                implDeferred.DoErrbacks(ex);
                            }
                        }
                        else if (response.ConnectivityFailure != ConnectivityCheckResults.NoFailure)
                        {
                            implDeferred.DoErrbacks(
                                new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCCreateFolder.StartUpload.ExceptionConnectivity"), response));
                        }
                        else
                        {
                            // The status code is mapped to a folder-specific validation failure,
                            // and its message becomes the text of the inner
                            // WebServiceCallException.
                            FileValidationFailure vf = FileValidationFailure.GetValidationFailure(response.StatusCode, FileValidationFailure.ItemType.Folder);
                            implDeferred.DoErrbacks(new DeferredError<ResourceSet>(new DeferredValidationException(vf, new WebServiceCallException(vf.Message, response))));
                        }
                    }
                });
            return implDeferred;
        }

        public new Deferred<bool> DavMoveItem(string sourceHttpPath, string destinationHttpPath, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations, string newFileName)
        {
            // Passes CreateWebServiceCall as the factory, so the move helper issues its requests
            // with this connection's call setup; duplicate handling, annotation keeping and
            // renaming are left to the helper.
            return ADCFileMove.ADCFileMoveDeferred(sourceHttpPath, destinationHttpPath, CreateWebServiceCall, duplicateOption, keepAnnotations, newFileName);
        }

        public new Deferred<FileRenameResponse> DavRenameFile(FileRenameRequest webRequest)
        {
            // Rename is delegated entirely to the helper, which builds its calls through this
            // connection's CreateWebServiceCall.
            return ADCFileRename.StartADCRequest(webRequest, CreateWebServiceCall);
        }

        public new Deferred<bool> DavCopyItem(string sourceHttpPath, string destinationHttpPath, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations, string newFileName)
        {
            // Same delegation pattern as DavMoveItem, but routed to the copy helper.
            return ADCFileCopy.ADCFileCopyDeferred(sourceHttpPath, destinationHttpPath, CreateWebServiceCall, duplicateOption, keepAnnotations, newFileName);
        }

        public new Deferred<bool> DavDeleteItem(string uri)
        {
            // Deletion of the item at uri is delegated to the helper and resolves to a bool.
            return ADCFileDelete.ADCFileDeleteDeferred(uri, CreateWebServiceCall);
        }
        #endregion PATH MANIPULATION

        #region CONTACTS
        /// <summary>
        /// Issues a REPORT against the contacts path converted by ResourceToUri. The request body
        /// from FormulateRequest is built from the last sync time and the contact type string. On
        /// success it resolves with the parsed ContactList.
        /// </summary>
        public new Deferred<ContactList> GetContacts(ContactsGetRequest request)
        {
            var deferred = new Deferred<ContactList>();
            var request1 = CreateWebServiceCall();
            request1.Method = "REPORT";
            request1.Url = ResourceToUri(request.Path).ToString();
            request1.Send((Agent.WebServiceCallResponse webresponse) =>
            {

                if (webresponse.IsSuccessful)
                {
                    try
                    {
                        var contacts = webresponse.GetResponse<ContactList>();
                        // Stamps the list with the value from GetXLastModifiedDate, so the caller
                        // can use it for its next LastSyncedDateTime.
                        contacts.LastModifiedDate = webresponse.GetXLastModifiedDate();
                        deferred.DoCallbacks(contacts);
                    }
                    catch (Exception ex)
                    {
                        // Parse failures are wrapped in a translated execution exception, not
                        // passed through raw.
                        deferred.DoErrbacks(new DeferredError<ContactList>(new DeferredExecutionException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetContacts.ExceptionProcessing"), ex)));
                    }
                }
                else
                {
                    // A connectivity failure returns after this errback, so it does not also get
                    // the "request failed" errback below.
                    if (webresponse.ConnectivityFailure != ConnectivityCheckResults.NoFailure)
                    {
                        deferred.DoErrbacks(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetContacts.ExceptionConnectivity"), webresponse));
                        return;
                    }

                    // The translated template receives the HTTP status code as {0} and the status
                    // message as {1}.
                    string message = string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetContacts.ExceptionRequestFailed"),
                        webresponse.StatusCode, webresponse.StatusMessage);

                    deferred.DoErrbacks(new DeferredError<ContactList>(new Agent.WebServiceCallException(message, webresponse)));
                }
            }, FormulateRequest(request.LastSyncedDateTime, request.ContactTypeString));

            return deferred;
        }

        /// <summary>
        /// Uploads a vCard file from request.Source with PUT and deletes that file once the
        /// response arrives, whatever the outcome. The caller must therefore treat Source as
        /// consumed.
        /// </summary>
        public new Deferred<bool> ContactSend(ContactSendRequest request)
        {
            var deferred = new Deferred<bool>();
            // The stream opened here is the request body and is closed only inside the response
            // callback.
            var fileStream = File.OpenRead(request.Source);

            var send = CreateWebServiceCall();
            send.ContentType = "text/vcard; charset=UTF-8";
            send.Method = "PUT";

            var destinationPath = MetadataCalendarAndContactUrlEncode(request.Destination);
            // Destinations containing "externalMail" get the non-blank HintUrl appended as one
            // more path segment. For example, a destination ending in /externalMail with HintUrl
            // "x" becomes /externalMail/x.
            if (destinationPath.Contains("externalMail") && !string.IsNullOrWhiteSpace(request.HintUrl))
            {
                destinationPath += "/" + request.HintUrl;
            }
            send.Url = destinationPath;
            send.Send((response) =>
            {
                try
                {
                    // Closing must happen before File.Delete, because the open read handle would
                    // block deletion. Failures of either step are swallowed so they cannot stop
                    // the deferred from resolving.
                    fileStream.Close();
                    File.Delete(request.Source);
                }
                catch { }
                using (var _ = response.Response)
                {
                    if (response.IsSuccessful)
                    {
                        // The server's response body is kept on the request object, so callers can
                        // read it after the true callback.
                        request.ResponseData = response.GetResponseBodyString();
                        deferred.DoCallbacks(true);
                    }
                    else
                    {
                        // A connectivity failure returns after this errback, so it does not also
                        // get the general errback below.
                        if (response.ConnectivityFailure != ConnectivityCheckResults.NoFailure)
                        {
                            deferred.DoErrbacks(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.UploadContact.ExceptionConnectivity"), response));
                            return;
                        }
                        // Starts from the translated general message; only a Forbidden response
                        // can add detail to it.
                        var exceptionMessage = new StringBuilder(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.UploadContact.ExceptionGeneral"));
                        if (response.StatusCode == HttpStatusCode.Forbidden)
                        {
                            var responseBody = response.GetResponseBodyString();
                            // The body is treated as a validation report only when it contains
                            // "validation" in any letter case. A body that is not valid JSON is
                            // ignored by the empty catch below, which leaves just the general
                            // message.
                            if (!string.IsNullOrEmpty(responseBody) && responseBody.ToLower().Contains("validation"))
                            {
                                JObject contactError = null;
                                try
                                {
                                    contactError = JObject.Parse(responseBody);
                                }
                                catch (JsonReaderException) { }
                                JToken message;
                                if (contactError != null && contactError.TryGetValue("Message", out message))
                                {
                                    // The Message value is split on both ';' and ','. So
                                    // "Name=FN;Message=required" yields "Name=FN" and
                                    // "Message=required", and any comma inside a value also cuts
                                    // it into separate pieces.
                                    var vcardParseErrors = message.ToString().Split(new char[] { ';', ',' });
                                    //vcard API returns semi-colon delimited list of  message fields; may also include commas
                                    for (int i = 0; i < vcardParseErrors.Length; i++)
                                    {
                                        if (vcardParseErrors[i].Contains("="))
                                        {
                                            // Only the text between the first and second '=' is
                                            // used as the value, and pieces without '=' are
                                            // skipped.
                                            var m = vcardParseErrors[i].Split(new char[] { '=' });
                                            if (m.Length > 1)
                                            {
                                                // Keys are compared trimmed and lower-cased. "name"
                                                // appends the translated field text with {field}
                                                // replaced by the value, and "message" appends the
                                                // value after two spaces. Any other key adds
                                                // nothing.
                                                switch (m[0].ToLower().Trim())
                                                {
                                                    case "name":
                                                        exceptionMessage.Append((String.Concat(" ", Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.UploadContact.ExceptionAppendToGeneral").Replace("{field}", m[1]))));
                                                        break;
                                                    case "message":
                                                        exceptionMessage.Append(String.Concat("  ", m[1]));
                                                        break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        // Every non-connectivity failure, parsed or not, ends in this single
                        // errback carrying the accumulated message.
                        deferred.DoErrbacks(new WebServiceCallException(exceptionMessage.ToString(), response));
                    }
                }
            }, fileStream);
            return deferred;
        }
        #endregion CONTACTS

        #region Downloading
        public new Deferred<FileDownloadResponse> FileDownload(FileDownloadRequest request)
        {
            // Downloading is handed off to FileDownloadDeferred unchanged.
            return FileDownloadDeferred(request);
        }
        #endregion Downloading

        #region  Calendar
        /// <summary>
        /// GETs the matter list for request.ResourcePath. Only an Unauthorized response, or an
        /// exception thrown before the send completes, ends in an errback. Every other failure
        /// yields an empty MatterList carrying the response status code, so callers tell failure
        /// from "no matters" by StatusCode.
        /// </summary>
        public new Deferred<MattersResponse> GetMatters(MattersRequest request)
        {
            var m_deferred = new Deferred<MattersResponse>();
            try
            {
                var call = this.CreateWebServiceCall();
                call.Method = "GET";

                call.Url = this.ResourceToUri(request.ResourcePath).AbsoluteUri;
                // Optional filters become path suffixes in a fixed order: with both flags set, the
                // URL ends in /includeClosed/writableOnly.
                if (request.IncludeClosedMatters)
                {
                    call.Url += "/includeClosed";

                }
                if (request.WritableOnly)
                {
                    call.Url += "/writableOnly";
                }
                call.Send((response) =>
                {
                    // Any status other than exactly 200 counts as failure here, including other
                    // 2xx codes, as does any connectivity failure even if the status reads OK.
                    if (response.ConnectivityFailure != ConnectivityCheckResults.NoFailure ||
                        response.StatusCode != HttpStatusCode.OK)
                    {
                        Agent.Agent.Logger.ErrorFormat("Error getting Matters: {0}",
                            response.StatusMessage);
                        var emptyList = new MatterList
                        {
                            StatusCode = response.StatusCode
                        };
                        // Unauthorized is surfaced as an error so the caller can react to
                        // authentication problems rather than receiving an empty list.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            m_deferred.DoErrbacks(new DeferredError<MattersResponse>(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetMatters.Exception"), response)));
                        }
                        else
                        {
                            m_deferred.DoCallbacks(new DeferredResult<MattersResponse>(new MattersResponse
                            {
                                Matters = emptyList,
                                StatusCode = response.StatusCode
                            }));
                        }
                    }
                    else
                    {
                        try
                        {
                            // MatterProcessing receives request.Client along with the response;
                            // any exception it throws is logged and downgraded to the same
                            // empty-list result.
                            var matterList = MatterProcessing(response, request.Client);
                            m_deferred.DoCallbacks(new DeferredResult<MattersResponse>(matterList));
                        }
                        catch (Exception ex)
                        {
                            Agent.Agent.Logger.Error("Error getting Matters.", ex);
                            var emptyList = new MatterList
                            {
                                StatusCode = response.StatusCode
                            };
                            m_deferred.DoCallbacks(new DeferredResult<MattersResponse>(new MattersResponse
                            {
                                Matters = emptyList,
                                StatusCode = response.StatusCode
                            }));
                        }
                    }
                });
            }
            catch (Exception e)
            {
                Agent.Agent.Logger.Error("Error getting Matters.", e);
                m_deferred.DoErrbacks(new DeferredError<MattersResponse>(e));
            }
            return m_deferred;
        }

        /// <summary>
        /// GETs the supported file types for request.ResourcePath, using the same error policy as
        /// GetMatters: Unauthorized and send-time exceptions errback, while other failures resolve
        /// with an empty FileTypesList tagged with the status code.
        /// </summary>
        public new Deferred<FileTypesResponse> GetSupportedFileTypes(FileTypesRequest request)
        {
            var m_deferred = new Deferred<FileTypesResponse>();
            try
            {
                var call = this.CreateWebServiceCall();
                call.Method = "GET";
                call.Url = this.ResourceToUri(request.ResourcePath).AbsoluteUri;
                call.Send((response) =>
                {
                    if (response.ConnectivityFailure != ConnectivityCheckResults.NoFailure ||
                            response.StatusCode != HttpStatusCode.OK)
                    {
                        Agent.Agent.Logger.ErrorFormat("Error getting supported file types: {0}",
                            response.StatusMessage);
                        var emptyList = new FileTypesList
                        {
                            StatusCode = response.StatusCode
                        };
                        // As with matters, only 401 is promoted to an error; every other failure
                        // status quietly yields an empty list.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            m_deferred.DoErrbacks(new DeferredError<FileTypesResponse>(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFileTypes.Exception"), response)));
                        }
                        else
                        {
                            m_deferred.DoCallbacks(new DeferredResult<FileTypesResponse>(new FileTypesResponse
                            {
                                FileTypes = emptyList,
                                StatusCode = response.StatusCode
                            }));
                        }
                    }
                    else
                    {
                        try
                        {
                            // FileTypesProcessing builds the response from the raw reply; if it
                            // throws, the error is logged and an empty list is returned instead.
                            var fileTypesList = FileTypesProcessing(response);
                            m_deferred.DoCallbacks(new DeferredResult<FileTypesResponse>(fileTypesList));
                        }
                        catch (Exception ex)
                        {
                            Agent.Agent.Logger.Error("Error getting supported file types.", ex);
                            var emptyList = new FileTypesList
                            {
                                StatusCode = response.StatusCode
                            };
                            m_deferred.DoCallbacks(new DeferredResult<FileTypesResponse>(new FileTypesResponse
                            {
                                FileTypes = emptyList,
                                StatusCode = response.StatusCode
                            }));
                        }
                    }

                });
            }
            catch (Exception e)
            {
                // Exceptions raised before the response callback runs are logged and passed to the
                // errback unchanged.
                Agent.Agent.Logger.Error("Error getting supported file types.", e);
                m_deferred.DoErrbacks(new DeferredError<FileTypesResponse>(e));
            }
            return m_deferred;
        }
        #endregion
    }
}
