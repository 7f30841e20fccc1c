/*
 * Talks to the ADC server for one product connection: it reads folder metadata, folder trees and
 * contacts customization, deletes contacts, reads Time and Billing activities and timers, and
 * validates and starts file uploads. Most calls turn a local resource path into a server URI with
 * ResourceToUri unless the caller says no mapping is needed, build a call with
 * CreateWebServiceCall, send PROPFIND or GET, and settle a Deferred inside the response callback.
 * Many of them run inside DoAndRetryAfterFixError with RetryUnauthorizedADCRequest, and the delta
 * metadata call falls back to the full PROPFIND when it fails. The calendar metadata and feature
 * members read the shared _product, _collections and _featuresObject state.
 * MetadataTransformHelper is handed to GetResponse so that server URIs become local backslash
 * paths, display names and metadata type names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyvaVio.Desktop.Agent;
using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.ADC.Files;
using CyvaVio.Desktop.Agent.ADC.Contacts;
using MellaLor.Utilities;
using MellaLor.Utilities.UI;
using MellaLor.Utilities.Logger;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.FeaturesArea;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using MellaLor.Utilities.Services;
using System.Net;
using System.IO;
using MellaLor.Utilities.Extensions;
using MellaLor.Utilities.Helpers;
using MellaLor.Utilities.ElvoLix.Resources;
using ADCCollection = CyvaVio.Desktop.Agent.ADC.ADCCollection;
using Product = MellaLor.Utilities.Services.Product;

namespace MellaLor.JabberAgentService.ADC {
    public partial class ADCProductConnection : IADCResourceProvider
    {
        /// <summary>
        /// this is a funky cover method, that makes use of deferreds, and
        ///  internalized exceptions
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private Deferred<ResourceSet> GetFolderMetaDataDAV(FolderMetaDataRequest request)
        {
            // The request is logged once per call, before the retry wrapper, so a retried attempt
            // does not log it again.
            Agent.Logger.DebugFormat("GetFolderMetaDataDAV: {0}", request);

            // The roundtrip timer is created once, outside the retried lambda, so it measures from
            // here until the first response callback disposes it.
            var timer = new LoggableTimer(Context.Current.Logger, "Roundtrip");

            // The lambda builds and sends one PROPFIND and returns its Deferred;
            // RetryUnauthorizedADCRequest is the fix-up step the wrapper runs before retrying a
            // failed attempt.
            return Deferred<ResourceSet>.DoAndRetryAfterFixError(() =>
            {
                var deferred = new Deferred<ResourceSet>();

                // create any call headers
                var Headers = new Dictionary<string, string>();

                // tack on any depth definitions
                switch (request.Depth)
                {
                    // Zero and One each add their DEPTH header and then jump into the File case,
                    // so all three valid depths share the same send code below.
                    case FolderMetaDataRequest.DepthTypes.Zero:
                        Headers.Add("DEPTH", "0");
                        goto case FolderMetaDataRequest.DepthTypes.File;

                    case FolderMetaDataRequest.DepthTypes.One:
                        Headers.Add("DEPTH", "1");
                        goto case FolderMetaDataRequest.DepthTypes.File;

                    // Any depth other than Zero, One or File throws here, inside the retried
                    // lambda, before a call is created.
                    default:
                        throw new Exception(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderMetaData.ExceptionDepth") + request.Depth);

                    // Reached directly only for a File request, which sends no DEPTH header; the
                    // FILE header always carries SkipFolderResolving as "True" or "False".
                    case FolderMetaDataRequest.DepthTypes.File:
                        Headers.Add("FILE", request.SkipFolderResolving.ToString());

                        // contact server, gather details
                        var call = CreateWebServiceCall();

                        // With NoPathMappingNeeded the caller's MatterURL is used as given;
                        // otherwise the local path is mapped to a server URI.
                        call.Url = request.NoPathMappingNeeded ? request.MatterURL : ResourceToUri(request.Path).ToString();
                        call.Method = "PROPFIND";
                        call.ContentType = "text/xml";
                        call.Headers = Headers;
                        // The second argument is the request body, a WebDAV propfind that asks for
                        // allprop; the callback below is where the Deferred returned at the end
                        // gets settled.
                        call.Send(webresponse =>
                        {
                            // The empty using block only disposes the roundtrip timer, which stops
                            // and logs it the moment the response arrives and before the transform
                            // starts.
                            using (timer)
                            {
                            }

                            // Each branch below ends in exactly one DoCallbacks or DoErrbacks on
                            // the Deferred.
                            using (new LoggableTimer(Context.Current.Logger, "Transform"))
                            {
                                if (webresponse.IsSuccessful)
                                {
                                    try
                                    {
                                        // start transforming info from call into XML and back
                                        var collection = GetCollectionByUri(webresponse.ResponseUri.AbsoluteUri);
                                        // The collection is found from the response URI, not the
                                        // request URL, and the helper uses it to turn server URIs
                                        // into local paths while the ResourceSet is parsed.
                                        var result = new DeferredResult<ResourceSet>(webresponse.GetResponse<ResourceSet>(new MetadataTransformHelper(collection, webresponse)));

                                        // full sync
                                        result.Data.IsDelta = false;
                                        // A full listing records the server's X-LastModifiedDate
                                        // both as the data's last-modified date and as the date of
                                        // the latest full request, which later delta calls can
                                        // start from.
                                        result.Data.LatestFullRequestDate = result.Data.LastModifiedDate = webresponse.GetXLastModifiedDate();

                                        // make callbacks
                                        deferred.DoCallbacks(result);
                                    }
                                    catch (Exception e)
                                    {
                                        var ex = new DeferredExecutionException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderMetaData.ExceptionResourceSet"), e);
                                        deferred.DoErrbacks(e);
                                    }
                                }
                                else
                                {
                                    // A network-level failure gets the connectivity message; any
                                    // other unsuccessful response gets a message formatted with
                                    // the HTTP status code and status text.
                                    if (webresponse.ConnectivityFailure != ConnectivityFailure.None)
                                    {
                                        deferred.DoErrbacks(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderMetaData.ExceptionConnectivity"), webresponse));
                                    }
                                    else
                                    {
                                        deferred.DoErrbacks(new WebServiceCallException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderMetaData.ExceptionRequestFailed"), webresponse.StatusCode, webresponse.StatusMessage), webresponse));
                                    }
                                }
                            }
                        }, new DAVWebServiceRequest("propfind", new WebServiceRequestParameter[] { new DAVRequestParameter("allprop", null) }));

                        // return deferred
                        return deferred;
                }
            }, RetryUnauthorizedADCRequest);
        }

        /// <summary>
        /// This is a cover method for the deferreds function
        /// </summary>
        /// <param name="request">The request parameters for the *metadata* api</param>
        /// <returns></returns>
        private Deferred<ResourceSet> GetFolderMetaDataDelta(FolderMetaDataRequest request)
        {
            Agent.Logger.DebugFormat("GetFolderMetaDataDelta: {0}", request);

            // A delta request needs a cached date to send to the server; without one the method
            // throws synchronously before any Deferred exists.
            if (!request.LastModifiedDate.HasValue)
            {
                throw new ArgumentNullException("request.CachedDate");
            }

            // The error handler given as the second argument answers a failed delta call by
            // issuing the full PROPFIND below instead of retrying the delta.
            return Deferred<ResourceSet>.FixErrorWithoutRetry(() =>
            {
                var deferred = new Deferred<ResourceSet>();

                // create any call headers
                var Headers = new Dictionary<string, string>();

                // X-DeltaScope BOTH and X-LastModifiedDate together ask the server for changes
                // since the cached date.
                Headers.Add("X-DeltaScope", "BOTH");
                // The date is converted to UTC and written with the "r" (RFC 1123) pattern, which
                // always ends in "GMT".
                Headers.Add("X-LastModifiedDate", request.LastModifiedDate.Value.ToUniversalTime().ToString("r"));

                var call = CreateWebServiceCall();

                // An already-resolved matter URL has its WebDAV collection part swapped for the
                // WebDAVDelta one through ReplaceUri; a local path is mapped straight to the delta
                // collection.
                call.Url = request.NoPathMappingNeeded ? ReplaceUri(request.MatterURL, ADCCollection.ADCCollectionType.WebDAV, ADCCollection.ADCCollectionType.WebDAVDelta) : ResourceToUri(request.Path, ADCCollection.ADCCollectionType.WebDAVDelta).ToString();
                call.Method = "PROPFIND";
                call.ContentType = "text/xml";
                call.Headers = Headers;
                call.Send(webresponse =>
                {
                    using (new LoggableTimer(Context.Current.Logger, "Transform"))
                    {
                        if (webresponse.IsSuccessful)
                        {
                            try
                            {
                                // start transforming info from call into XML and back
                                var collection = GetCollectionByType(ADCCollection.ADCCollectionType.WebDAV);
                                // Paths in the delta result are mapped against the plain WebDAV
                                // collection rather than the delta one, so they come out in the
                                // same local form as a full listing.
                                var result = new DeferredResult<ResourceSet>(webresponse.GetResponse<ResourceSet>(new MetadataTransformHelper(collection, webresponse)));

                                // this is a delta sync 
                                result.Data.IsDelta = true;
                                // Only LastModifiedDate is set here; LatestFullRequestDate is not
                                // touched by this method, since a delta is not a full sync.
                                result.Data.LastModifiedDate = webresponse.GetXLastModifiedDate();

                                // make callbacks
                                deferred.DoCallbacks(result);
                            }
                            catch (Exception e)
                            {
                                var ex = new DeferredExecutionException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderMetaData.ExceptionResourceSet"), e);
                                deferred.DoErrbacks(e);
                            }
                        }
                        else
                        {
                            if (webresponse.ConnectivityFailure != ConnectivityFailure.None)
                            {
                                deferred.DoErrbacks(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderMetaData.ExceptionConnectivity"), webresponse));
                            }
                            else
                            {
                                deferred.DoErrbacks(new WebServiceCallException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderMetaData.ExceptionRequestFailed"), webresponse.StatusCode, webresponse.StatusMessage), webresponse));
                            }
                        }
                    }
                }, new DAVWebServiceRequest("propfind", new WebServiceRequestParameter[] { new DAVRequestParameter("allprop", null) }));

                return deferred;
            }, error =>
            {
                // send webdav json response
                Agent.Logger.Warn("DeltaDAV request was failed. Sending WebDAV request instead.");
                // The fallback reuses the same request, so the full call honours its Depth and
                // NoPathMappingNeeded settings; a Depth outside Zero, One and File makes that call
                // throw.
                return GetFolderMetaDataDAV(request);
            });
        }

        /// <summary>
        /// Provides the calendar provider metadata for the CalDav collection.
        /// </summary>
        /// <returns>The data.</returns>
        public ProviderMetadata GetCalDavProviderMetadata()
        {
            // Without a loaded product no metadata can be built, so the method throws rather than
            // returning an empty result.
            if (_product == null)
            {
                throw new NullReferenceException(UserMessages.CannotRetrieveProduct);
            }

            // convert information
            var data = new ProviderMetadata(_product);

            // set values
            if (_product.CalendarInstalled)
            {
                // if there is a caldav collection, show it, otherwise don't
                if (_collections.Any(col => col.CollectionType == ADCCollection.ADCCollectionType.CalDav))
                {
                    // One folder entry stands for the whole connection: it carries this
                    // connection's ClientGuid and Name and is added only when the calendar is
                    // installed and a CalDav collection exists.
                    data.Calendar.Folders.Add(new FolderProps
                    {
                        ID = ClientGuid,
                        ClientName = Name,
                        CurrentProduct = _product
                     });
                }
            }

            return data;
        }

        /// <summary>
        /// Works like GetCalDavProviderMetadata but checks for a CalendarEvents collection;
        /// otherwise the returned metadata has no calendar folder added.
        /// </summary>
        public ProviderMetadata GetCalendarEventsProviderMetadata()
        {
            if (_product == null)
            {
                throw new NullReferenceException(UserMessages.CannotRetrieveProduct);
            }

            // convert information
            var data = new ProviderMetadata(_product);

            // set values
            if (_product.CalendarInstalled)
            {
                // if there is a calendar events collection, show it, otherwise don't
                if (_collections.Any(col => col.CollectionType == ADCCollection.ADCCollectionType.CalendarEvents))
                {
                    data.Calendar.Folders.Add(new FolderProps
                    {
                        ID = ClientGuid,
                        ClientName = Name,
                        CurrentProduct = _product
                    });
                }
            }

            return data;
        }

        /// <summary>
        /// retuns feature info about this client
        /// </summary>
        /// <returns></returns>
        public Features GetFeatureInfo()
        {
            // Feature info is expected to be loaded already; a missing object throws, so
            // DeltaDAVEnabled and IsErrorApiEnabled throw in that case too.
            if (_featuresObject == null)
            {
                throw new NullReferenceException(UserMessages.CannotRetrieveProduct);
            }

            return _featuresObject;
        }

        public bool DeltaDAVEnabled
        {
            get
            {
                // True only when the WebdavConfiguration feature exists and grants the
                // DesktopDeltaEnhancementsEnabled permission; a missing feature reads as false.
                var baseAccessControl = GetFeatureInfo().GetFeature(FeatureType.WebdavConfiguration);

                return baseAccessControl != null && baseAccessControl.IsPermissioned("DesktopDeltaEnhancementsEnabled");
            }
        }

        private bool IsErrorApiEnabled
        {
            get
            {
                var baseAccessControl = GetFeatureInfo().GetFeature(FeatureType.WebdavConfiguration);
                // Same check as DeltaDAVEnabled against the DesktopErrorApiEnabled permission; a
                // missing feature reads as false.
                return baseAccessControl != null && baseAccessControl.IsPermissioned("DesktopErrorApiEnabled");
            }
        }
        /// <summary>
        /// gets a listing of the folder structure, according to the ADC provider
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Deferred<ResourceTree> GetFolderStructure(FolderTreeRequest request)
        {
            // Each attempt rebuilds its headers, URL and call, so a retry after
            // RetryUnauthorizedADCRequest sends a fresh request.
            return Deferred<ResourceTree>.DoAndRetryAfterFixError(() =>
            {
                var deferred = new Deferred<ResourceTree>();

                // add any call headers
                var Headers = new Dictionary<string, string>();

                string url;
                // The FoldersOnly header is added only on the mapped-path branch; a request that
                // carries a MatterUrl never sends it, even when FoldersOnly is set.
                if (string.IsNullOrEmpty(request.MatterUrl))
                {
                    // if we're only requesting folders
                    if (request.FoldersOnly)
                    {
                        Headers.Add("FoldersOnly", "true");
                    }

                    // Example: an empty MatterUrl with FoldersOnly set sends the mapped path plus
                    // FoldersOnly: true.
                    url = ResourceToUri(request.Path).ToString();
                }
                else
                {
                    url = request.MatterUrl;
                }

                var call = CreateWebServiceCall();

                call.Method = "PROPFIND";
                call.ContentType = "text/xml";
                call.Url = url;
                call.Headers = Headers;
                call.Send(webresponse =>
                {
                    if (webresponse.IsSuccessful)
                    {
                        try
                        {
                            // start transforming info from call into XML and back
                           var collection = GetCollectionByUri(url);
                            // Only the Resources of the parsed set are copied into the tree; the
                            // collection used for parsing was looked up from the request URL
                            // rather than the response URI.
                            var resourceTree = new ResourceTree
                            {
                                Resources = webresponse.GetResponse<ResourceSet>(new MetadataTransformHelper(collection, webresponse)).Resources
                            };
                            var result = new DeferredResult<ResourceTree>(resourceTree);
                            deferred.DoCallbacks(result);
                        }
                        catch (Exception e)
                        {
                            var ex = new DeferredExecutionException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderStructure.ExceptionResourceTree"), e);
                            deferred.DoErrbacks(e);
                        }
                    }
                    else
                    {
                        if (webresponse.ConnectivityFailure != ConnectivityFailure.None)
                        {
                            deferred.DoErrbacks(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderStructure.ExceptionConnectivity"), webresponse));
                        }
                        else
                        {
                            deferred.DoErrbacks(new WebServiceCallException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetFolderStructure.ExceptionRequestFailed"), webresponse.StatusCode, webresponse.StatusMessage), webresponse));
                        }
                    }
                }, new DAVWebServiceRequest("propfind", new WebServiceRequestParameter[] { new DAVRequestParameter("allprop", null) }));

                // send back deferred
                return deferred;
            }, RetryUnauthorizedADCRequest);
        }

        /// <summary>
        /// Attempts to delete the calling contact on the server
        /// </summary>
        /// <param name="destinationHttpPath"></param>
        /// <returns></returns>
        public Deferred<bool> DeleteContact(string destinationHttpPath)
        {
            // The path is mapped once, outside the retried lambda, so every attempt deletes the
            // same server URI.
            destinationHttpPath = ResourceToUri(destinationHttpPath).AbsoluteUri;

            // The delete itself is done by ADCFileDelete, which gets CreateWebServiceCall as a
            // factory so each attempt gets its own call.
            return Deferred<bool>.DoAndRetryAfterFixError(() => ADCFileDelete.ADCFileDeleteDeferred(destinationHttpPath, CreateWebServiceCall), RetryUnauthorizedADCRequest);
        }

        public Deferred<ContactsCustomizationResponse> GetContactsCustomization(string path)
        {
            var destinationHttpPath = ResourceToUri(path).AbsoluteUri;

            // Same pattern as DeleteContact: the path is mapped once and ADCContactCustomization
            // builds a call per attempt through the factory.
            return Deferred<ContactsCustomizationResponse>.DoAndRetryAfterFixError(() => ADCContactCustomization.ADCContactCustomizationDeferred(destinationHttpPath, CreateWebServiceCall), RetryUnauthorizedADCRequest);
        }

        /// <summary>
        /// gets all the TnB Activities from the server
        /// </summary>
        /// <returns></returns>
        public Deferred<ActivitiesGetResponse> GetActivities(string path)
        {
            // this value is returned to the caller
            var deferred = new Deferred<ActivitiesGetResponse>();

            // Not wrapped in the retry helper: an exception thrown while building or sending the
            // call is caught below and turned into an errback.
            try
            {
                // get all Activities
                var call = CreateWebServiceCall();

                call.Method = "GET";
                call.Url = ResourceToUri(path).AbsoluteUri;
                call.Send(response =>
                {
                    // A network failure or any status other than 200 OK counts as an error; only
                    // 401 Unauthorized reaches the caller as an errback.
                    if (response.ConnectivityFailure != ConnectivityFailure.None || response.StatusCode != HttpStatusCode.OK)
                    {
                        // error detected
                        Agent.Logger.ErrorFormat("Error getting TnB activity list: {0}", response.StatusMessage);

                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            deferred.DoErrbacks(new DeferredError<ActivitiesGetResponse>(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetActivities.ExceptionRequestFailed"), response)));
                            return;
                        }

                        // send back happy, but empty deferred
                        deferred.DoCallbacks(new DeferredResult<ActivitiesGetResponse>(new ActivitiesGetResponse()));
                        // Other failures, for example 404 or a connectivity failure, resolve
                        // successfully with an empty ActivitiesGetResponse, so callers see an
                        // empty list instead of an error.
                        return;
                    }

                    // no error, try and process
                    try
                    {
                        // transform from server structure to client structure
                        var activityList = response.GetResponse<ActivityList>();
                        // convert to a datum we can communicate outside of Jabber
                        var activitiesResponse = new ActivitiesGetResponse
                        {
                            List = activityList.Activities
                        };
                        
                        // send back good news
                        deferred.DoCallbacks(new DeferredResult<ActivitiesGetResponse>(activitiesResponse));
                    }
                    catch (Exception ex)
                    {
                        Agent.Logger.Error("Error getting TnB activity list.", ex);

                        // send back happy, but empty deferred
                        deferred.DoCallbacks(new DeferredResult<ActivitiesGetResponse>(new ActivitiesGetResponse()));
                    }
                });
            }
            catch (Exception ex)
            {
                // Reached only for exceptions raised synchronously before or during Send; a parse
                // failure inside the callback instead resolves with an empty response.
                Agent.Logger.Error("Error getting TnB activity list.", ex);

                // send back deferred error state
                deferred.DoErrbacks(new DeferredError<ActivitiesGetResponse>(ex));
            }

            return deferred;
        }
        
        

        /// <summary>
        /// Gets all timers with the same error policy as GetActivities: 401 and synchronous
        /// exceptions become errbacks, while other failures and parse errors resolve with an empty
        /// TimersGetResponse.
        /// </summary>
        public Deferred<TimersGetResponse> GetAllTimers(string path)
        {
            // this value is returned to the caller
            var deferred = new Deferred<TimersGetResponse>();

            try
            {
                // get all Timers
                var call = CreateWebServiceCall();

                call.Method = "GET";
                call.Url = ResourceToUri(path).AbsoluteUri;
                call.Send(response =>
                {
                    // Any status other than 200 OK, or a connectivity failure, takes the error
                    // path even when the body could be parsed.
                    if (response.ConnectivityFailure != ConnectivityFailure.None || response.StatusCode != HttpStatusCode.OK)
                    {
                        // error detected
                        Agent.Logger.ErrorFormat("Error getting all timers: {0}", response.StatusMessage);

                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            deferred.DoErrbacks(new DeferredError<TimersGetResponse>(new WebServiceCallException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetTimers.ExceptionRequestFailed"), response)));
                            return;
                        }

                        // send back happy, but empty deferred
                        deferred.DoCallbacks(new DeferredResult<TimersGetResponse>(new TimersGetResponse()));
                        return;
                    }

                    // no error, try and process
                    try
                    {
                        // transform from server structure to client structure
                        var timerDataList = response.GetResponse<CreateNewTimerDataList>();
                        // convert to a datum we can communicate outside of Jabber
                        var timers = new TimerDataList(response.StatusCode);
                        // Each server timer entry is converted through CreateNewTimer into a fresh
                        // TimerData seeded with the response status code, so the list order
                        // follows the server's order.
                        foreach (var item in timerDataList.CreateNewTimerData)
                        {
                            // Because the loop sits inside the try, one bad entry makes the whole
                            // reply resolve as an empty response.
                            timers.Add(CreateNewTimer(item, new TimerData(response.StatusCode)));
                        }

                        var timersResponse = new TimersGetResponse
                        {
                            List = timers
                        };

                        // send back good news
                        deferred.DoCallbacks(new DeferredResult<TimersGetResponse>(timersResponse));
                    }
                    catch (Exception ex)
                    {
                        Agent.Logger.Error("Error getting all timers.", ex);

                        // send back happy, but empty deferred
                        deferred.DoCallbacks(new DeferredResult<TimersGetResponse>(new TimersGetResponse()));
                    }
                });
            }
            catch (Exception ex)
            {
                Agent.Logger.Error("Error getting all timers.", ex);

                // send back deferred error state
                deferred.DoErrbacks(new DeferredError<TimersGetResponse>(ex));
            }

            return deferred;
        }

        public Deferred<bool> ValidateFileUpload(string filename, string sourceFile, long filesize, FileAction fileAction, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations, bool noPathMappingNeeded = false, string destinationUrlPath = "", string sourceUrl = "", string newName = "")
        {
            // With noPathMappingNeeded the caller's destination URL is used unchanged and
            // sourceUrl is also passed through as the last argument to StartValidation.
            if (noPathMappingNeeded)
            {
                var filenameUri = destinationUrlPath;                                                                
                // For CopyFile the source stays the given sourceFile; for any other action the
                // source becomes sourceUrl.
                sourceFile = fileAction == FileAction.CopyFile ? sourceFile : sourceUrl;

                return Deferred<bool>.DoAndRetryAfterFixError(() => ADCUploadValidation.StartValidation(filenameUri, sourceFile, filesize, fileAction, duplicateOption, keepAnnotations, CreateWebServiceCall, sourceUrl), RetryUnauthorizedADCRequest);
            }
            else
            {
                var filenameUri = ResourceToUri(filename).AbsoluteUri;                                                                
                // For CopyFile the source is left as given; for any other action it is mapped to a
                // server URI like the destination, and the last argument is empty.
                sourceFile = fileAction == FileAction.CopyFile ? sourceFile : ResourceToUri(sourceFile).AbsoluteUri;

                // Example: a non-copy action with filename "A\b.doc" sends both filename and
                // source as mapped absolute URIs, and no source URL.
                return Deferred<bool>.DoAndRetryAfterFixError(() => ADCUploadValidation.StartValidation(filenameUri, sourceFile, filesize, fileAction, duplicateOption, keepAnnotations, CreateWebServiceCall, ""), RetryUnauthorizedADCRequest);
            }
        }

        /// <summary>
        /// initiates a file upload to the ADC provider
        /// </summary>
        /// <param name="localPath"></param>
        /// <param name="sourcePath"></param>
        /// <param name="destinationPath"></param>
        /// <param name="unreadMsg"></param>
        /// <param name="creationDate"></param>
        /// <param name="lastModifiedDate"></param>
        /// <param name="duplicateOption"></param>
        /// <param name="noPathMappingNeeded"></param>
        /// <param name="destinationUrlPath"></param>
        /// <returns></returns>
        public Deferred<bool> UploadFile(string localPath, string sourcePath, string destinationPath, string unreadMsg, DateTime creationDate, DateTime lastModifiedDate, DuplicacteFileOption duplicateOption,
            bool noPathMappingNeeded = false, string destinationUrlPath = "")
        {
            // The destination is resolved once, before the retry wrapper, so every attempt uploads
            // to the same URI; localPath is not passed to the upload.
            destinationPath = noPathMappingNeeded ? destinationUrlPath : ResourceToUri(destinationPath).AbsoluteUri;

            // ADCUploadFile gets CreateWebServiceCall as a factory so each retried attempt builds
            // its own call.
            var result = Deferred<bool>.DoAndRetryAfterFixError(() => ADCUploadFile.StartUploadFile(sourcePath, destinationPath, unreadMsg, duplicateOption, creationDate, lastModifiedDate, CreateWebServiceCall), RetryUnauthorizedADCRequest);

            return result;
        }

        /// <summary>
        /// Handed to GetResponse together with a response; holds the collection used to turn server
        /// URIs into local paths and the response whose headers give the expiration.
        /// </summary>
        internal class MetadataTransformHelper
        {
            private readonly ADCCollection _collection;
            private readonly WebServiceCallResponse _response;

            internal MetadataTransformHelper(ADCCollection collection, WebServiceCallResponse response)
            {
                _collection = collection;
                _response = response;
            }

            /// <summary>
            /// Returns the gap between the Expires and Date headers as a TimeSpan string, or five
            /// minutes when either header is missing or cannot be parsed.
            /// </summary>
            public string GetRequestExpiration()
            {
                var expires = _response.Headers[HttpResponseHeader.Expires];
                var date = _response.Headers[HttpResponseHeader.Date];

                DateTime result;
                DateTime expire;
                TimeSpan expiTime;
                // Example: a Date of 10:00:00 GMT and an Expires of 10:30:00 GMT on the same day
                // give "00:30:00"; an Expires earlier than Date gives a negative value such as
                // "-00:10:00".
                if (DateTime.TryParse(expires, out result) && DateTime.TryParse(date, out expire))
                {
                    expiTime = (result - expire);
                }
                else
                {
                    // Five minutes is used when a header is absent or unparseable, which yields
                    // "00:05:00".
                    expiTime = new TimeSpan(0, 5, 0);
                }
                return expiTime.ToString();
            }

            /// <summary>
            /// The URI argument is ignored; every resource is reported under the single
            /// collection's UID.
            /// </summary>
            public string GetCollectionID(string uri)
            {
                return _collection.UID;
            }

            /// <summary>
            /// Gives the parent of the local backslash path that GetUri produces, or an empty
            /// string when that path has no separator.
            /// </summary>
            public string GetParentUri(string uri)
            {
                var rsc_uri = GetUri(uri);
                // Example: "UID\A\b.doc" splits into three parts and drops the last, giving
                // "UID\A"; a trailing backslash leaves an empty last part, so "UID\A\" also gives
                // "UID\A".
                var parts = rsc_uri.Split('\\').ToList();
                // A single segment, such as the collection root, has no parent and yields an empty
                // string.
                if (parts.Count < 2) return "";

                // Only the last segment is dropped; the remaining parts are joined back with
                // backslashes.
                parts.RemoveAt(parts.Count - 1);
                var parent_path = string.Join("\\", parts);
            
                return parent_path;
            }

            /// <summary>
            /// Turns a server URI into a local path based on the collection, using backslash
            /// separators.
            /// </summary>
            public string GetPath(string uri)
            {
                var builder = new UriBuilder(uri);
                // UriBuilder accepts the string whether or not it is absolute; LocalPath returns
                // only the path part, unescaped, with no host or query.
                string itemUri = builder.Uri.LocalPath;

                // The local path goes through ReplaceStart with the collection's Uri and UID, then
                // every forward slash becomes a backslash, so "/x/y" becomes "\x\y".
                var path = itemUri.ReplaceStart(_collection.Uri, _collection.UID).Replace("/", "\\");

                return path;
            }

            /// <summary>
            /// Delegates to GetPath, so the URI and the path of a resource are the same backslash
            /// string.
            /// </summary>
            public string GetUri(string uri)
            {
                return GetPath(uri);
            }

            /// <summary>
            /// The item whose id is "root", in any letter case, is shown as the collection UID;
            /// every other name goes through WindowsOSHelper.CleanName.
            /// </summary>
            public string GetDisplayName(string displayName, string itemId)
            {
                //do not CleanName at root, expecting collection UID
                return !itemId.Equals("root", StringComparison.InvariantCultureIgnoreCase)
                    ? WindowsOSHelper.CleanName(displayName)
                    : _collection.UID;
            }

            /// <summary>
            /// Picks the metadata type name from the item's cleaned display name, its collection
            /// flag and the server's type name.
            /// </summary>
            public string MetadataTypeFromPath(string displayName, bool isCollection, string typeName)
            {
                var ext = string.Empty;
                
                try
                {
                    // Path.GetExtension returns the extension with its leading dot, or an empty
                    // string when the name has none.
                    ext = Path.GetExtension(WindowsOSHelper.CleanName(displayName));
                }
                catch
                {
                    // names that cannot be cleaned are treated as having no extension
                }

                // Items with no extension, and every collection whatever its name, take their type
                // from typeName when it parses as a MetaDataTypes value.
                if (string.IsNullOrEmpty(ext) || isCollection)
                {
                    MetaDataTypes parentType;
                    // Enum.TryParse is case-sensitive here and fails on null or an unknown name,
                    // which falls through to Folder.
                    if (Enum.TryParse(typeName, out parentType))
                    {
                        return parentType.ToString();
                    }

                    return MetaDataTypes.Folder.ToString();
                }

                // The ".msg" test is case-sensitive: "Mail.msg" gives Email, while "Mail.MSG" or
                // "Report.docx" gives Document.
                return (ext == ".msg" ? MetaDataTypes.Email : MetaDataTypes.Document).ToString();
            }

        }
    }
}
