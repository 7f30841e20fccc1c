/*
 * Runs folder, file and contact operations against the remote service over WebDAV-style HTTP
 * calls, and starts the session connect. Most public methods map a local resource path to a URI
 * with ResourceToUri. They then wrap the work in Deferred.DoAndRetryAfterFixError with
 * RetryUnauthorizedADCRequest, and the delegate builds a fresh call, sends it and completes its
 * own deferred from the response callback. Responses are sorted into success, connectivity failure
 * (ConnectivityFailure not None) and request failure, and each reaches the caller through
 * DoCallbacks or DoErrbacks. DoConnect shares the _deferred field, so overlapping connect calls
 * join one pending result, and it fills _signonToken before creating the session.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using ICalNET = Ical.Net;
using System.Threading;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.ADC.Contacts;
using CyvaVio.Desktop.Agent.ADC.Files;
using CyvaVio.Desktop.Agent.OnePass;
using MellaLor.Utilities;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.ElvoLix.Files;
using CyvaVio.Desktop.Agent;
using MellaLor.Utilities.Services;

namespace MellaLor.JabberAgentService.ADC
{
    public partial class ADCProductConnection : IADCResourceProvider
    {
        #region IADCProductConnection Members

        /// <summary>
        /// Sends an MKCOL request that creates the folder and sets its display name, hidden flag
        /// and dates in the same request. It completes with a ResourceSet describing the new
        /// folder. A Created response succeeds outright. A PartialContent response is checked
        /// property by property, and only a rejected display name fails the deferred. Any other
        /// status becomes an errback.
        /// </summary>
        public Deferred<ResourceSet> CreateFolder(FolderCreateItem item)
        {
            // A non-empty DestinationUrl is used as given; otherwise AdcCWebPath is mapped to a
            // URI. This runs once outside the retry wrapper, so every retried attempt targets the
            // same URL.
            var destinationPath = !String.IsNullOrEmpty(item.DestinationUrl) ? item.DestinationUrl : ResourceToUri(item.AdcCWebPath).AbsoluteUri;
            return Deferred<ResourceSet>.DoAndRetryAfterFixError(() =>
            {
                // The deferred is created inside the retried delegate, so a retry after an
                // authorisation failure completes a new deferred instead of the fired one.
                var implDeferred = new Deferred<ResourceSet>();
                const String PARTIAL_CONTENT_TYPE = "application/xml,charset=utf-8";

                var parameters = new List<WebServiceRequestParameter>();

                // DateTime.MinValue marks an unset date. The last-modified and
                // original-modification properties are added together only when LastModifiedDate
                // is set, so ModificationDate is never sent on its own.
                var setLastModified = DateTime.MinValue != item.LastModifiedDate;

                // The body nests mkcol, set and prop, and optional properties stand in the list as
                // null when not wanted. In the date format, T and Z are literal characters and the
                // value is not converted to UTC. A 14:05:09 time is written as ...T14:05:09Z
                // whatever the DateTime's Kind.
                parameters.Add(new DAVRequestParameter("mkcol", new List<WebServiceRequestParameter>()
                { 
                    new DAVRequestParameter("set", new List<WebServiceRequestParameter>
                    {
                        new DAVRequestParameter("prop", new List<WebServiceRequestParameter>
                        {
                            new DAVRequestParameter("x-displayname", value: item.DisplayName),
                            (item.IsHidden?new DAVRequestParameter("x-ishidden", value:"1"):null),
                            (setLastModified? new DAVRequestParameter("x-lastmodifieddate", value:item.LastModifiedDate.ToString("yyyy-MM-ddTHH:mm:ssZ"))
                                :null),
                            (setLastModified? new DAVRequestParameter("x-originalmodificationdate", value: item.ModificationDate.ToString("yyyy-MM-ddTHH:mm:ssZ"))
                                : null)
                        })
                    })
                })
                {
                    // Binds the x prefix, used by every property name in the body, to the
                    // namespace on the mkcol element.
                    ["xmlns:x"] = "PersonalAgent:"
                });

                // The call is built directly from the shared _cookies and CookieUpdater rather
                // than through CreateWebServiceCall, which the other methods here use.
                var call = new DAVWebServiceCall(_cookies, CookieUpdater);
                call.Method = "MKCOL";
                call.Url = destinationPath;
                call.ContentType = "application/xml; charset=utf-8";
                //If We need to set attribs ~ Add Body otherwsise leave it blank. or fail 501
                if (parameters.Any()) call.RequestBody = XMLWebServiceRequest.GetRequestBody(parameters);

                call.Send(webresponse =>
                {
                    switch (webresponse.StatusCode)
                    {
                        case HttpStatusCode.Created:
                            // The set is keyed by item.LocalId and takes its dates from the
                            // X-LastModifiedDate and X-CreationDate response headers.
                            // SetResourceID then attaches the single folder resource.
                            implDeferred.DoCallbacks(SetResourceID(new ResourceSet(item.LocalId)
                            {
                                CollectionType = item.CollType,
                                LastModifiedDate = GetLastModifiedDate(webresponse),
                                CreationDate = GetCreationDate(webresponse),
                            }, destinationPath));
                            break;
                        case HttpStatusCode.PartialContent:
                            //This case is treated different because not all properties were set in the BODY part of the request
                            var contentResult = new MultiStatusWebServiceResponse();

                            //Return the multiStatus result to the callback, so we can handle each filed indvidually.
                            var _response = contentResult.GetMultiStatus(webresponse.GetResponseBodyString(), destinationPath);
                            // Parses the response a second time, looking for elements matched by
                            // //div[@class='error'] in the XHTML namespace. Each such element
                            // becomes an XPATHERROR property whose name identifies the rejected
                            // folder property.
                            var xContentResult = contentResult.ResultUsingRegex(webresponse, "http://www.w3.org/1999/xhtml", "//div[@class='error']", '/');
                            if (xContentResult.IsSuccessful)
                            {
                                var contentResource = xContentResult.GetMultiStatus(destinationPath);

                                foreach (var propertyName in contentResource.GetPropertyNames(PropertyType.XPATHERROR))
                                {
                                    var error = contentResource.GetProperty(PropertyType.XPATHERROR, propertyName).PropValue;

                                    // The property name is stripped of everything except letters
                                    // and digits and then lowercased. For example, Display-Name or
                                    // display_name both become displayname.
                                    switch (Regex.Replace(propertyName, @"[^a-zA-Z0-9]", "").ToLower())
                                    {
                                        case "displayname":
                                            // A display-name rejection is reported as a name that
                                            // already exists, with the server's error text
                                            // attached. The return leaves the whole response
                                            // callback, so the success callback below never runs
                                            // as well.
                                            implDeferred.DoErrbacks(new DeferredError<ResourceSet>(new FolderCreateFailureException<String>(FolderCreateFailure.FolderCreateFailureType.Unknown, Context.ResourceManager.GetResourceTranslation("ExceptionServer.FolderCreate.FolderNameExists"), error)));
                                            return;
                                        default:
                                            // Any other rejected property is skipped, so the
                                            // deferred still completes with the partial result.
                                            break;
                                    }

                                }
                                // The partial result carries item.LocalId, just as the Created
                                // path does through the ResourceSet constructor.
                                xContentResult.DeferredResult.DeferredData = item.LocalId;
                                implDeferred.DoCallbacks(xContentResult.DeferredResult);
                            }
                            
                            break;
                        default:
                            // A connectivity failure is reported with item.LocalId, and break
                            // keeps it from also reaching the general failure below.
                            if (webresponse.ConnectivityFailure != ConnectivityFailure.None)
                            {
                                implDeferred.DoErrbacks(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("ExceptionDAV.ADC.CreateFolderFailed.Connectivity"), webresponse, item.LocalId));
                                break;
                            }

                            // Every remaining status becomes a FolderCreateFailureException. Its
                            // message is the translated text, a period, a line break and then the
                            // raw response body.
                            implDeferred.DoErrbacks(new DeferredError<ResourceSet>(new FolderCreateFailureException<String>(FolderCreateFailure.FolderCreateFailureType.Unknown, string.Format(Context.ResourceManager.GetResourceTranslation("ExceptionDAV.ADC.CreateFolderFailed")+ ".\r\n{0}", webresponse.GetResponseBodyString()), item.LocalId)));
                            break;
                    }
                });

                // Returned before the response arrives; it completes later, when Send invokes the
                // callback above.
                return implDeferred;
            }, RetryUnauthorizedADCRequest);
        }

        /// <summary>
        /// Gives the set the created folder as its one resource, named by the folder's URI.
        /// </summary>
        private ResourceSet SetResourceID(ResourceSet resourceSet, string uri)
        {
            // UriToResource maps the URI back to a backslash-separated resource path. The parent
            // is everything before the last backslash, so A\B\C gives A\B. With no backslash,
            // LastIndexOf returns -1, Math.Max turns it into 0 and the parent is empty.
            // DisplayName is the last URI segment with its trailing slash removed and escapes
            // decoded, so .../My%20Folder/ gives My Folder.
            var resource = UriToResource(uri);
            resourceSet.Resources = new[]
            {
                new Resource
                {
                    // Looks up the collection that owns the URI and stores its UID on the
                    // resource.
                    CollectionID = GetCollectionByUri(uri).UID,
                    Uri = resource,
                    Path = resource,
                    ParentUri = resource.Substring(0, Math.Max(0, resource.LastIndexOf('\\'))),
                    ParentPath = resource.Substring(0, Math.Max(0, resource.LastIndexOf('\\'))),
                    RawUrl = uri,
                    DisplayName = Uri.UnescapeDataString(new Uri(uri).Segments.Last().TrimEnd('/')),
                    IsCollection = true,
                    Type = MetaDataTypes.Folder.ToString(),
                    Properties = new PropertyBag()
                }
            };
            return resourceSet;
        }

        /// <summary>
        /// The raw header value is handed to ADCConversions.ParseDateTime, which decides the result
        /// for a missing or malformed header.
        /// </summary>
        private static DateTime GetLastModifiedDate(WebServiceCallResponse response)
        {
            return MellaLor.Utilities.Services.Helpers.ADCConversions.ParseDateTime(response.Headers.Get("X-LastModifiedDate"));
        }

        private static DateTime GetCreationDate(WebServiceCallResponse response)
        {
            return MellaLor.Utilities.Services.Helpers.ADCConversions.ParseDateTime(response.Headers.Get("X-CreationDate"));
        }

        public Deferred<Boolean> MoveFile(String sourceHttpPath, String destinationHttpPath, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations, Boolean noPathMappingNeeded = false, String destinationUrlPath = "", String sourceURL = "", String newFileName = "")
        {
            // When noPathMappingNeeded is true, sourceURL and destinationUrlPath are used exactly
            // as passed and the path arguments are ignored. Unlike CopyFile, there is no fallback
            // to mapping when sourceURL is empty. Both URLs are fixed before the retry wrapper, so
            // every attempt moves the same pair.
            sourceHttpPath = noPathMappingNeeded ? sourceURL : ResourceToUri(sourceHttpPath).AbsoluteUri;
            destinationHttpPath = noPathMappingNeeded ? destinationUrlPath : ResourceToUri(destinationHttpPath).AbsoluteUri;
            return Deferred<Boolean>.DoAndRetryAfterFixError(() =>ADCFileMove.ADCFileMoveDeferred(sourceHttpPath, destinationHttpPath, CreateWebServiceCall, duplicateOption, keepAnnotations, newFileName), RetryUnauthorizedADCRequest);
        }

        [ExcludeFromCodeCoverage]
        public Deferred<FileRenameResponse> RenameFile(FileRenameRequest request)
        {
            // SourceFile is rewritten to an absolute URI on the object returned by Clone, not on
            // request itself.
            var webRequest = request.Clone();
            webRequest.SourceFile = ResourceToUri(webRequest.SourceFile).AbsoluteUri;
            return Deferred<FileRenameResponse>.DoAndRetryAfterFixError(delegate
            {
                // ADCFileRename receives the CreateWebServiceCall factory, so each retried attempt
                // starts a new request.
                return ADCFileRename.StartADCRequest(webRequest, CreateWebServiceCall);
            }, RetryUnauthorizedADCRequest);
        }

        public Deferred<Boolean> CopyFile(String sourceHttpPath, String destinationHttpPath, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations, Boolean noPathMappingNeeded = false, String destinationUrlPath = "", String sourceURL = "", String newFileName = "")
        { 
            // With noPathMappingNeeded, an empty sourceURL still falls back to mapping
            // sourceHttpPath, while the destination is always taken from destinationUrlPath.
            sourceHttpPath = noPathMappingNeeded && !string.IsNullOrEmpty(sourceURL) ? sourceURL : ResourceToUri(sourceHttpPath).AbsoluteUri;
            destinationHttpPath = noPathMappingNeeded ? destinationUrlPath : ResourceToUri(destinationHttpPath).AbsoluteUri;
            return Deferred<Boolean>.DoAndRetryAfterFixError(() => ADCFileCopy.ADCFileCopyDeferred(sourceHttpPath, destinationHttpPath, CreateWebServiceCall, duplicateOption, keepAnnotations, newFileName), RetryUnauthorizedADCRequest);
        }
        public Deferred<Boolean> DeleteFile(FilePaths paths)
        {
            // A non-empty SourceURI is used directly; otherwise ResourcePath is mapped to its
            // absolute URI.
            var uri = string.IsNullOrEmpty(paths.SourceURI) ? ResourceToUri(paths.ResourcePath).AbsoluteUri : paths.SourceURI;
            return Deferred<Boolean>.DoAndRetryAfterFixError(()=>ADCFileDelete.ADCFileDeleteDeferred(uri,CreateWebServiceCall), RetryUnauthorizedADCRequest);
        }

        /// <summary>
        /// Deletes the remote copy of a file whose local stub has lost its source; the service
        /// counts an already missing file as deleted.
        /// </summary>
        public Deferred<Boolean> DeleteOrphanedFile(FilePaths request)
        {
            return DeleteFile(request);
        }
        #region Contacts

        /// <summary>
        /// Sends a REPORT to the mapped contacts path with a sync-collection body built by
        /// FormulateRequest. On success the body is deserialized as a ContactList and stamped with
        /// the response's last-modified date.
        /// </summary>
        public Deferred<ContactList> GetContacts(ContactsGetRequest request)
        {
            return Deferred<ContactList>.DoAndRetryAfterFixError(() =>
            {
                var dfrdResult = new Deferred<ContactList>();
                var call = CreateWebServiceCall();
                call.Method = "REPORT";
                // Uri.ToString() gives the unescaped form of the URI, whereas the other methods in
                // this class pass AbsoluteUri.
                call.Url = ResourceToUri(request.Path).ToString();

                call.Send(webresponse =>
                {
                    if (webresponse.IsSuccessful)
                    {

                        try
                        {
                            // A body that cannot be deserialized is caught and turned into an
                            // errback, so the failure reaches the caller instead of escaping the
                            // Send callback.
                            var contactsResponse = webresponse.GetResponse<ContactList>();
                            contactsResponse.LastModifiedDate = webresponse.GetXLastModifiedDate();
                            dfrdResult.DoCallbacks(contactsResponse);
                        }
                        catch (Exception ex)
                        {
                            dfrdResult.DoErrbacks(
                                new DeferredError<ContactList>(
                                    new DeferredExecutionException(
                                        Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetContacts.ExceptionProcessing"), ex)));
                        }
                    }
                    else
                    {
                        // Connectivity Failure
                        if (webresponse.ConnectivityFailure != ConnectivityFailure.None)
                        {
                            // The return stops a connectivity failure from also reaching the
                            // request-failure errback below.
                            dfrdResult.DoErrbacks(
                                new WebServiceCallException(
                                    Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetContacts.ExceptionConnectivity"), webresponse));
                            return;
                        }

                        // Request Failure
                        var exceptionMessage =
                         string.Format(
                              Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetContacts.ExceptionRequestFailed"),
                              webresponse.StatusCode,
                              webresponse.StatusMessage);

                        dfrdResult.DoErrbacks(
                            new DeferredError<ContactList>(new WebServiceCallException(exceptionMessage, webresponse)));
                    }
                }, FormulateRequest(request.LastSyncedDateTime, request.ContactTypeString));
                return dfrdResult;
            }, RetryUnauthorizedADCRequest);

        }

        /// <summary>
        /// Builds the sync-collection body from two optional filters. A date other than
        /// default(DateTime) adds a DATE prop-filter, and a non-empty isPrivate adds a PRIVATE
        /// prop-filter. With both set, both filters are sent. With neither, only sync-token and the
        /// getetag and getcontenttype props are requested.
        /// </summary>
        private DAVContactsWebServiceRequest FormulateRequest(DateTime lastSyncedDate ,string isPrivate)
        {
            DAVContactsWebServiceRequest webrequest = null;
            // The date is written in the round-trip "o" format, which keeps fractional seconds and
            // the Kind or offset. The PRIVATE value is uppercased, so true is sent as TRUE.
            if (lastSyncedDate != default(DateTime) && isPrivate != string.Empty)
            {
                webrequest = new DAVContactsWebServiceRequest("D:sync-collection", new WebServiceRequestParameter[]
                {
                    // The Sync-Token 
                    new DAVRequestParameter("sync-token"),
                    new DAVRequestParameter("prop", new DAVRequestParameter("getetag"), new DAVRequestParameter("getcontenttype")),
                    new DAVRequestParameter("filter", new DAVRequestAttribParameter("prop-filter", attrib1: "DATE",
                        parameterItems: new DAVRequestAttribParameter("text-match", lastSyncedDate.ToString("o"))),
                        new DAVRequestAttribParameter("prop-filter", attrib1: "PRIVATE",
                        parameterItems: new DAVRequestAttribParameter("text-match", isPrivate.ToUpper())))
                });
            }
            else if (lastSyncedDate != default(DateTime))
            {
                webrequest = new DAVContactsWebServiceRequest("D:sync-collection", new WebServiceRequestParameter[]
                {
                    // The Sync-Token 
                    new DAVRequestParameter("sync-token"),
                    new DAVRequestParameter("prop", new DAVRequestParameter("getetag"), new DAVRequestParameter("getcontenttype")),
                    new DAVRequestParameter("filter", new DAVRequestAttribParameter("prop-filter", attrib1: "DATE",
                        parameterItems: new DAVRequestAttribParameter("text-match", lastSyncedDate.ToString("o"))))
                });
            }
            else if (isPrivate != string.Empty)
            {
                webrequest = new DAVContactsWebServiceRequest("D:sync-collection", new WebServiceRequestParameter[]
                {
                    // The Sync-Token 
                    new DAVRequestParameter("sync-token"),
                    new DAVRequestParameter("prop", new DAVRequestParameter("getetag"), new DAVRequestParameter("getcontenttype")),
                     new DAVRequestParameter("filter", new DAVRequestAttribParameter("prop-filter", attrib1: "PRIVATE",
                        parameterItems: new DAVRequestAttribParameter("text-match", isPrivate.ToUpper())))
                });
            }
            else
            {
                webrequest = new DAVContactsWebServiceRequest("D:sync-collection", new WebServiceRequestParameter[]
                {
                    // The Sync-Token 
                    new DAVRequestParameter("sync-token"),
                    new DAVRequestParameter("prop", new DAVRequestParameter("getetag"), new DAVRequestParameter("getcontenttype"))
                });
            }
            // Every branch assigns webrequest, so the method never returns null.
            return webrequest;
        }

        public Deferred<VCFData> DownloadContact(String path)
        {
            return Deferred<VCFData>.Failure(new NotImplementedException("ADCProductConnection:DownloadContact is not implemented."));
        }

        public Deferred<Boolean> UploadContact(ContactSendRequest request)
        {
            // The override flag is added as a query string before the retry wrapper, so it is
            // appended once however many attempts follow.
            var destinationPath = ResourceToUri(request.Destination).AbsoluteUri;
            if (request.OverrideOptionalDuplicateCheck)
            {
                destinationPath += "?overrideOptionalDuplicateCheck=true";
            }
            return Deferred<Boolean>.DoAndRetryAfterFixError(() =>
            {
                var implDeferred = new Deferred<Boolean>();
                // The file is opened inside the retried delegate, because the stream is closed
                // after each response and a retry has to reopen it.
                var fileStream = System.IO.File.OpenRead(request.Source);
                // The PUT sends the opened file as a vCard body; the stream is passed as the last
                // argument to Send.
                var call = CreateWebServiceCall();
                call.ContentType = "text/vcard; charset=UTF-8";
                call.Method = "PUT";
                call.Url = destinationPath;

                call.Send(response =>
                {
                    try
                    {
                        if (fileStream != null)
                        {
                            fileStream.Close();
                        }
                        // The source file is deleted after every response except 401 Unauthorized,
                        // which leaves it in place for the retry to reopen. After any other
                        // failure, including a connectivity failure, the local file is already
                        // gone. Errors while closing or deleting are swallowed.
                        if (response.StatusCode != HttpStatusCode.Unauthorized)
                            System.IO.File.Delete(request.Source);
                    }
                    catch
                    {
                        // Ignore if you cannot delete.
                    }

                    // The using block disposes the underlying response once handling ends, on both
                    // success and failure paths.
                    using (response.Response)
                    {
                        if (response.IsSuccessful)
                        {
                            // The server's reply body is returned to the caller through
                            // request.ResponseData, while the deferred itself only carries true.
                            request.ResponseData = response.GetResponseBodyString();
                            implDeferred.DoCallbacks(true);
                        }
                        else
                        {
                            // Connectivity Failure
                            if (response.ConnectivityFailure != ConnectivityFailure.None)
                            {
                                implDeferred.DoErrbacks(
                                    new WebServiceCallException(
                                        Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.UploadContact.ExceptionConnectivity"), response));
                                return;
                            }

                            var exceptionMessage = new StringBuilder(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.UploadContact.ExceptionGeneral"));

                            // Only a 403 response whose body contains validation, in any letter
                            // case, is searched for field details. A body that is not valid JSON
                            // leaves result null, and only the general message is reported.
                            if (response.StatusCode == HttpStatusCode.Forbidden)
                            {
                                var message = response.GetResponseBodyString();

                                if (!string.IsNullOrEmpty(message) && message.ToLower().Contains("validation"))
                                {

                                    Newtonsoft.Json.Linq.JObject result = null;
                                    try
                                    {
                                        result = Newtonsoft.Json.Linq.JObject.Parse(message);
                                    }
                                    catch (Newtonsoft.Json.JsonReaderException) { }
                                    Newtonsoft.Json.Linq.JToken messageval;

                                    // TryGetValue matches the property name Message exactly,
                                    // including case.
                                    if (result != null && result.TryGetValue("Message", out messageval))
                                    {
                                        // Message is split on both semicolons and commas, and each
                                        // key=value part is read separately. For example,
                                        // Name=Email; Message=Invalid gives the parts Name=Email
                                        // and " Message=Invalid". The name key appends the
                                        // translated field text with {field} replaced by Email.
                                        // The message key appends two spaces and Invalid. Any
                                        // other key is ignored.
                                        var messageArray = messageval.ToString().Split(';', ',');

                                        for (var i = 0; i < messageArray.Length; i++)
                                        {
                                            if (messageArray[i].Contains("="))
                                            {

                                                // Only the text between the first and second =
                                                // becomes the value, and a value containing a comma
                                                // has already been cut at the split above.
                                                var keyvalue = messageArray[i].Split(new[] { '=' });
                                                if (keyvalue.Length > 1)
                                                {

                                                    switch (keyvalue[0].ToLower().Trim())
                                                    {
                                                        case "name":
                                                            exceptionMessage.Append(" " + Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.UploadContact.ExceptionAppendToGeneral").Replace("{field}", keyvalue[1]));
                                                            break;
                                                        case "message":
                                                            exceptionMessage.Append("  " + keyvalue[1]);
                                                            break;

                                                    }
                                                }

                                            }
                                        }
                                    }
                                }
                            }
                            implDeferred.DoErrbacks( new WebServiceCallException(
                                   exceptionMessage.ToString(),
                                    response));
                        }
                    }
                }, fileStream);
                return implDeferred;
            }, RetryUnauthorizedADCRequest);

        }

        #endregion Contacts

        public Deferred<FileDownloadResponse> DownloadFile(FileDownloadRequest fileDownloadRequest)
        {
            // Runs the two-argument overload with null meta.
            return DownloadFile(fileDownloadRequest, null);
        }

        public Deferred<FileDownloadResponse> DownloadFile(FileDownloadRequest request, AdcFile meta)
        {
            // Each attempt calls FileDownloadDeferred, which builds a new GET call.
            return Deferred<FileDownloadResponse>.DoAndRetryAfterFixError(() => FileDownloadDeferred(request), RetryUnauthorizedADCRequest);
        }

        /// <summary>
        /// GETs the file and writes the body to request.Destination through DownloadFileProcessing.
        /// Connectivity failures, non-200 statuses and processing exceptions each fail the returned
        /// deferred with their own translated message.
        /// </summary>
        private Deferred<FileDownloadResponse> FileDownloadDeferred(FileDownloadRequest request)
        {
            var dfrdOpenResult = new Deferred<FileDownloadResponse>();

            try
            {
                var call = CreateWebServiceCall();
                call.Method = "GET";
                // With NoPathMappingNeeded the request's URL is used as given; otherwise Source is
                // mapped to its absolute URI.
                call.Url = request.NoPathMappingNeeded ? request.URL : ResourceToUri(request.Source).AbsoluteUri;

                // Send the request.
                call.Send(delegate(WebServiceCallResponse response)
                {
                    // Connectivity Failure
                    if (response.ConnectivityFailure != ConnectivityFailure.None)
                    {

                        dfrdOpenResult.DoErrbacks(
                            new DeferredError<FileDownloadResponse>(
                                new WebServiceCallException(
                                    Context.ResourceManager.GetResourceTranslation(
                                        "DAV.Agent.ADCProductConnection.FileDownloadDeferred.ExceptionConnectivity"), response)));
                    }
                    else if (response.StatusCode != HttpStatusCode.OK)
                    {

                        var exceptionMessage = string.Format(
                            Context.ResourceManager.GetResourceTranslation(
                                "DAV.Agent.ADCProductConnection.FileDownloadDeferred.ExceptionResponse"), request.Source,
                            response.StatusCode, response.StatusMessage);

                        dfrdOpenResult.DoErrbacks(new WebServiceCallException(exceptionMessage, response));
                    }
                    else
                    {
                        // Request was successful, process the response.
                        try
                        {
                            // IsConnected is checked when the response arrives. If the connection
                            // has dropped by then, the result is an unsuccessful response and
                            // nothing is written to disk.
                            var result = IsConnected ? DownloadFileProcessing(response, request) : new FileDownloadResponse(false);
                            dfrdOpenResult.DoCallbacks(result);
                        }
                        catch (Exception e)
                        {
                            var exceptionMessage = string.Format(
                                   Context.ResourceManager.GetResourceTranslation(
                                       "DAV.Agent.ADCProductConnection.FileDownloadDeferred.ExceptionGeneral"),
                                   request.Source);

                            dfrdOpenResult.DoErrbacks(new DeferredExecutionException(exceptionMessage, e));
                        }

                    }
                });
            }
            catch (Exception ex)
            {
                dfrdOpenResult.DoErrbacks(ex);
            }

            return dfrdOpenResult;
        }

        /// <summary>
        /// Writes the body to request.Destination, creating its directory first when missing. It
        /// then stamps the file with the service's dates. The X-Original headers are preferred,
        /// with X-LastModifiedDate and X-CreationDate used when an original header is absent. An
        /// IOException gives success false with no date. Any other exception propagates to
        /// FileDownloadDeferred, which fails the deferred.
        /// </summary>
        FileDownloadResponse DownloadFileProcessing(WebServiceCallResponse response, FileDownloadRequest request)
        {
            var success = true;
            var filePath = request.Destination;
            var dest = System.IO.Path.GetDirectoryName(filePath);
            var mod = MellaLor.Utilities.Services.Helpers.ADCConversions.ParseDateTime((response.Headers.Get("X-OriginalModificationDate") ?? response.Headers.Get("X-LastModifiedDate")));
            var create = MellaLor.Utilities.Services.Helpers.ADCConversions.ParseDateTime((response.Headers.Get("X-OriginalCreationDate") ?? response.Headers.Get("X-CreationDate")));
            if (!System.IO.Directory.Exists(dest))
            {
                System.IO.Directory.CreateDirectory(dest);
            }
            try
            {
                // Write the response to a file.
                using (var fileStream = new System.IO.FileStream(filePath, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None, 524288))
                {
                    // Set the file size to help the os clean off disk space.
                    fileStream.SetLength(response.ContentLength);

                    // Copy body to file.
                    response.CopyBodyTo(fileStream, 524288);

                    // Ensure data is written to disk before closing the stream.
                    fileStream.Flush();

                    // Set the creation and last modified times of the file to those of the ADC file.
                    MellaLor.Win32.Kernel32.SetFileTimes(fileStream.SafeFileHandle.DangerousGetHandle(), create, mod, mod);
                }
            }
            catch (System.IO.IOException ioe)
            {
                // The exception is logged and absorbed here, so the caller gets an unsuccessful
                // response rather than an errback.
                success = false;
                Context.Current.Logger.Error("IO exception occurred trying to write file in ADCProductConnection.DownloadFileProcessing. Returning as success so front end can handle.", ioe);
            }

            // The modification date is returned only on success, so a failed write yields null.
            return new FileDownloadResponse(success, success ? (DateTime?)mod : null);
        }

        #endregion


        #region Signon/Signoff

        /// <summary>
        /// Actual implementation to connect a session
        /// </summary>
        private Deferred<Boolean> DoConnect()
        {
            // Connects the session, ensuring that only one attempt runs at a time. If the signon
            // token is not yet known, it is first fetched from TokenProvider; then CreateSession
            // runs and its outcome is forwarded to the shared deferred.
            var deferredResult = new Deferred<Boolean>();

            // If the deferred object has already been set, we are in the process of connecting so do not do it again. Just return the existing Deferred object.
            var CurrentDeferred = Interlocked.CompareExchange(ref _deferred, deferredResult, null);
            // CompareExchange installs deferredResult only if _deferred is null. When another
            // connect is already pending, its deferred is returned, so every concurrent caller
            // waits on the same attempt.
            if (null != CurrentDeferred) return CurrentDeferred;

            // Create a deferred for clean up and clean up our deferred object
            (_deferred ?? deferredResult).AddBoth(delegate(DeferredResult<Boolean> result)
            {
                // Clearing _deferred when the attempt completes, whether it succeeds or fails,
                // lets the next DoConnect start a fresh attempt. The result is passed on
                // unchanged.
                Interlocked.Exchange(ref _deferred, null);
                return result;
            });

            // If we do not have a session token, go get it.
            if (null == _signonToken)
            {
                // Get the user's sign on data.
                TokenProvider.GetSignonData()
                    .AddCallback(delegate(DeferredResult<SignonToken> result)
                    {
                        // Look for our specific product connection signon token id and use that.
                        foreach (var item in result.Data.SignonList)
                        {
                            // The token is taken from the first signon entry whose RegistrationKey
                            // equals _registrationKey. If none matches, _signonToken stays null
                            // and CreateSession still runs.
                            if (item.RegistrationKey == _registrationKey)
                            {
                                _signonToken = item.SignonToken;
                                break;
                            }
                        }

                        // Attempt to create the session.
                        CreateSession().AddCallback(
                            delegate(DeferredResult<Boolean> sessionResult)
                            {
                                // The session outcome is copied onto the shared deferred, and the
                                // session result is returned so its own chain is unaffected.
                                deferredResult.DoCallbacks(sessionResult.Data);
                                return sessionResult;
                            },
                            delegate(DeferredError<Boolean> fail)
                            {
                                deferredResult.DoErrbacks(fail);
                                return fail;
                            }
                        );

                        return result;
                    },
                     delegate (DeferredError<SignonToken> fail)
                     {
                         // Failed to get the sign on data
                         deferredResult.DoErrbacks(new DeferredError<Boolean>(new Exception("Unable to get Signon Data from Token Provider.")));
                         return fail;
                     }
                );
            }
            else
            {
                // We already have a session token attempt to create the session.
                var createSession = CreateSession();
                createSession.AddCallback(
                    delegate(DeferredResult<Boolean> sessionResult)
                    {
                        deferredResult.DoCallbacks(sessionResult.Data);
                        return sessionResult;
                    },
                    delegate(DeferredError<Boolean> fail)
                    {
                        deferredResult.DoErrbacks(fail);
                        return fail;
                    }
                );
            }

            return deferredResult;
        }
    }
    #endregion
}
