namespace MellaLor.JabberAgentService.ADC
{
    using Newtonsoft.Json.Linq;
    using MellaLor.Utilities;
    using MellaLor.Utilities.Extensions;
    using MellaLor.Utilities.Services;
    using MellaLor.Utilities.ElvoLix.FeaturesArea;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Security.Authentication;
    using System.Threading;
    using System.Web;
    using System.Xml;
    using CyvaVio.Desktop.Agent;
    using CyvaVio.Desktop.Agent.ADC;
    using CyvaVio.Desktop.Agent.OnePass;
    using System.Security.Cryptography;
    using MellaLor.Utilities.ElvoLix.Files;
    using MellaLor.Utilities.ElvoLix.TimeAndBilling;
    using System.Security.Cryptography.X509Certificates;
    using MellaLor.Utilities.Logger;

    /// <summary>
    /// Connection code for the ADC service of a particular product (Prism, IntelliFile, ICalendar)
    /// </summary>
    public partial class ADCProductConnection : IADCResourceProvider
    {
        /// <summary>
        /// The product this connection is for.
        /// </summary>
        private readonly Product _product;

        /// <summary>
        /// Registration key taken from the registration information.
        /// </summary>
        private readonly string _registrationKey;

        /// <summary>
        /// The client guid
        /// </summary>
        private readonly string _clientGuid;

        /// <summary>
        /// The HTTP cookies stored with this connection
        /// </summary>
        private CookieCollection _cookies;

        /// <summary>
        /// Whether we've already created a session
        /// </summary>
        private volatile bool _sessionCreated;

        /// <summary>
        /// The login token retrieved as part of a session
        /// </summary>
        private string _signonToken;

        /// <summary>
        /// The pending request for a new session, so multiple requests don't retrieve multiple
        /// tokens. 
        /// </summary>
        private Deferred<bool> _deferred;

        /// <summary>
        /// List of available collections
        /// </summary>
        private List<ADCCollection> _collections;

        /// <summary>
        /// List of enabled application features from the server
        /// </summary>
        private Features _featuresObject;

        private ConnectionChanged _connectionChanged;

        private TargetEnvironment _targetEnvironment;

        private AuthenticationUrls _authenticationUrls;

        /// <summary>
        /// Event fired when the connection changes, primarily used to communicate
        /// changes for Prism back to Jabber.exe
        /// </summary>
        public event ConnectionChanged OnConnectionChanged
        {
            // Lock-free add: Delegate.Combine builds a new delegate, and CompareExchange publishes
            // it only if no other thread changed the field meanwhile; otherwise the loop retries
            // with the value it saw.
            add
            {
                ConnectionChanged current = this._connectionChanged;
                ConnectionChanged snapshot;
                do
                {
                    snapshot = current;
                    ConnectionChanged updated = (ConnectionChanged)Delegate.Combine(snapshot, value);
                    // CompareExchange returns the value the field held before the call; when that
                    // differs from the snapshot, another subscriber won the race and the combine
                    // is redone on the newer list.
                    current = Interlocked.CompareExchange(ref this._connectionChanged, updated, snapshot);
                }
                while (current != snapshot);
            }
            // Same compare-and-swap loop as add, so a concurrent add and remove cannot lose each
            // other's change.
            remove
            {
                ConnectionChanged current = this._connectionChanged;
                ConnectionChanged snapshot;
                do
                {
                    snapshot = current;
                    ConnectionChanged updated = (ConnectionChanged)Delegate.Remove(snapshot, value);
                    current = Interlocked.CompareExchange(ref this._connectionChanged, updated, snapshot);
                }
                while (current != snapshot);
            }
        }



        /// <summary>
        /// Initializes a new instance of the <see cref="ADCProductConnection"/> class.
        /// </summary>
        /// <param name="product">The product.</param>
        /// <param name="registrationInfo">The registration information.</param>
        /// <param name="tokenProvider">The token provider.</param>
        public ADCProductConnection(Product product, RegistrationInformation registrationInfo, IAccessTokenProvider tokenProvider)
        {
            this._product = product;
            this.TokenProvider = tokenProvider;
            this.Name = product.ID;
            this._registrationKey = registrationInfo.Key;
            this._signonToken = registrationInfo.SignonToken;
            // A registration without a "PrismGuid" property yields an empty client guid rather
            // than null.
            var prismProperty = registrationInfo.Properties.FirstOrDefault(prop => prop.Key == "PrismGuid");
            this._clientGuid = prismProperty == null ? string.Empty : prismProperty.Value;
            this._sessionCreated = false;
            //Retrieve TargetEnvironment settings.
            this._targetEnvironment = new TargetEnvironment(this.Name);

            this._authenticationUrls = new AuthenticationUrls();
            // OR-ing keeps whatever protocols are already enabled process-wide and adds TLS 1.2;
            // this setting is global to the AppDomain, not per connection.
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
        }

        private IAccessTokenProvider TokenProvider { get; set; }

        /// <value>
        /// Gets or sets the name of the product.
        /// </value>
        public string Name { get; set; }

        /// <value>
        /// Gets the client guid.
        /// </value>
        public string ClientGuid
        {
            get
            {
                return this._clientGuid;
            }
        }

        /// <value>
        /// Gets the product family of this connection
        /// </value>
        public PaProductFamily ProductFamily
        {
            get
            {
                return this._product.ProductFamily;
            }
        }

        /// <value>
        /// Gets or sets the type of the registration.
        /// </value>
        public int RegistrationType { get; set; }

        /// <value>
        /// True if this connection has connected to the server
        /// </value>
        public bool IsConnected
        {
            get
            {
                return this._sessionCreated;
            }
        }

        /// <value>
        /// Gets and configures collections information
        /// </value>
        public List<ADCCollection> CurrentCollections
        {
            get
            {
                return _collections;
            }
        }

        public delegate WebServiceCall WebServiceCallFactory();

        /// <summary>
        /// Creates the HTTP WebServiceCall object to make a request of server.
        /// </summary>
        /// <returns>The WebServiceCall object</returns>
        public WebServiceCall CreateWebServiceCall()
        {
            return new WebServiceCall(this._cookies, new CookieUpdate(this.CookieUpdater));
        }

        /// <summary>
        /// Updates the cookies received from a response
        /// </summary>
        /// <param name="cookieCollection">The cookie collection.</param>
        public void CookieUpdater(CookieCollection cookieCollection)
        {
            // Two threads can both see null here and each assign a new collection, so one set of
            // cookies may be dropped; the lock below only guards Add on whichever instance won.
            if (this._cookies == null)
            {
                this._cookies = new CookieCollection();
            }

            lock (this._cookies)
            {
                this._cookies.Add(cookieCollection);
            }
        }

        /// <summary>
        /// Disconnects from the current instance of Prism (deleting the session).
        /// </summary>
        /// <param name="userHasSignedOff">signedOff is True means the "Logged Off" event otherwise means the "Disconnect" event</param>
        public void Disconnect(bool? userHasSignedOff)
        {
            try
            {
                WebServiceCall ws = this.CreateWebServiceCall();
                var uriBuilder = new UriBuilder(this._targetEnvironment.AdcUrl) { Path = "/Remote/Session/v1/End" };
                ws.Url = uriBuilder.Uri.ToString();
                ws.Method = "DELETE";
                // Passing null makes the call synchronous and suppresses the connection-changed
                // event; the 401 retry path relies on this so the session ends before
                // reconnecting.
                ws.Async = userHasSignedOff != null;
                ws.Send(
                    webresponse =>
                    {
                        // Runs for any response, successful or not, so local state is always reset
                        // once the server has answered.
                        this._sessionCreated = false;
                        // Dropping the cookies makes the next CreateWebServiceCall start without
                        // the old session cookies.
                        this._cookies = null;
                        if (userHasSignedOff != null)
                        {
                            this.FireOnConnectionChanged(false);
                        }
                    });
            }
            catch (Exception e)
            {
                Agent.Logger.Error("Error at Disconnect.", e);
            }
        }

        /// <summary>
        /// Connects to the adc agent with a specified username and password or using the previously saved session.
        /// </summary>
        /// <returns>
        /// Returns a Deferred boolean that is True on success, False on authentication error, and an Exception on all other errors.
        /// </returns>
        public Deferred<bool> Connect(IAccessTokenProvider tokenProvider)
        {
            // Returns at once with true while a session exists; the token provider argument is
            // used only on the DoConnect path, not here.
            if (this.IsConnected)
            {
                // We're already connected. 
                return Deferred<bool>.Success(true);
            }
            else
            {
                return DoConnect();
            }
        }

        /// <summary>
        /// Fires the on connection changed event (and appropriately disconnects from Prism if it's the host)
        /// </summary>
        /// <param name="isConnected">if set to <c>true</c> [is connected].</param>
        protected void FireOnConnectionChanged(bool isConnected)
        {
            // Only Prism connections touch the error API configuration; other product families
            // just raise the event.
            if (this._product.ProductFamily == PaProductFamily.Prism)
            {
                if (isConnected)
                {
                    this.UpdateErrorApiConfig();
                }
                else
                {
                    this.CleanupErrorApiConfig();
                }
            }

            // Reading the field once and invoking it would avoid a race with a concurrent remove;
            // here the field is read twice.
            if (this._connectionChanged != null)
            {
                this._connectionChanged(isConnected, this);
            }
        }

        /// <summary>
        /// Make a decision as to whether or not the resourceHandler will handle the given URI.
        /// </summary>
        /// <param name="resource">Full client-side URI to consider</param>
        /// <returns>True if the resourceHandler will handle it. False otherwise.</returns>
        public bool WillProvideResource(string resource)
        {
            Uri uriResult;
            // First test: the resource is a local path that begins with some collection UID.
            bool isResourceProvider = this._collections != null && this._collections.Any((collection) => resource.StartsWith(collection.UID));
            // Second test applies only to absolute http or https addresses; anything else can
            // match only through the UID test above.
            bool isUriInFormat = Uri.TryCreate(resource, UriKind.Absolute, out uriResult)
            && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);

            if (isUriInFormat && !isResourceProvider && this._collections != null)
            {
                // Sorting longest-first does not change the result of Any, but keeps the order
                // consistent with prefix matching.
                var matchingCollections = from u in (from u in this._collections orderby u.Uri.Length descending select u) select u.Uri;
                isResourceProvider = matchingCollections != null && matchingCollections.Any(url => uriResult.AbsolutePath.StartsWith(url)); ;
            }
            return isResourceProvider;
        }

        /// <summary>
        /// Will provide a resource for a particular product family (Prism, IntelliFile, ICalendar)
        /// </summary>
        /// <param name="productFamily">A product to resource provider for</param>
        /// <returns>
        /// A bool if an ResourceHandler will handle the product else False
        /// </returns>
        public bool WillProvideProductResource(PaProductFamily productFamily)
        {
            return productFamily == this.ProductFamily;
        }

        /// <summary>
        /// Gets the collection whose path the URI argument lies in
        /// </summary>
        /// <param name="uri">The URI to look up</param>
        /// <returns>The matching collection</returns>
        public ADCCollection GetCollectionByUri(string uri)
        {
            using (LoggableTimer timer = new LoggableTimer(MellaLor.Utilities.Context.Current.Logger))
            {
                // Collections are null until they have been fetched from the server; every lookup
                // fails with the same translated message in that state.
                if (this._collections == null)
                {
                    throw new Exception(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.UriToResource.Exception"));
                }

                UriBuilder uriBuilder = new UriBuilder(uri);
                string path = uriBuilder.Uri.LocalPath;
                // First prefix match wins, in list order, so a collection whose Uri is a prefix of
                // another's can shadow it.
                foreach (var collection in this._collections)
                {
                    if (path.StartsWith(collection.Uri))
                    {
                        return collection;
                    }
                }

                throw new Exception(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.UriToResource.Exception"));
            }
        }

        /// <summary>
        /// Gets the collection by type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns>ADCCollection</returns>
        public ADCCollection GetCollectionByType(ADCCollection.ADCCollectionType type)
        {
            using (LoggableTimer timer = new LoggableTimer(MellaLor.Utilities.Context.Current.Logger))
            {
                if (this._collections == null)
                {
                    throw new Exception(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.UriToResource.Exception"));
                }

                ADCCollection collection = this._collections.FirstOrDefault(col => col.CollectionType == type);
                if (collection == null)
                {
                    throw new Exception(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.UriToResource.Exception"));
                }

                return collection;
            }
        }

        /// <summary>
        /// Unlike GetCollectionByType, a missing type returns null instead of throwing; only a null
        /// collection list throws.
        /// </summary>
        public string GetCollectionUriByType(ADCCollection.ADCCollectionType type)
        {
            using (LoggableTimer timer = new LoggableTimer(MellaLor.Utilities.Context.Current.Logger))
            {
                if (this._collections == null)
                {
                    throw new Exception(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.UriToResource.Exception"));
                }

                ADCCollection collection = this._collections.FirstOrDefault(col => col.CollectionType == type);
                return collection?.Uri;
            }
        }

        /// <summary>
        /// Converts the URI argument to a server-side Jabber resource
        /// </summary>
        /// <param name="uri">The URI to be converted</param>
        /// <returns>The server-side URI</returns>
        public string UriToResource(string uri)
        {
            if (this._collections == null)
            {
                throw new Exception(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.UriToResource.Exception"));
            }

            UriBuilder uriBuilder = new UriBuilder(uri);
            string path = uriBuilder.Uri.LocalPath;
            foreach (var collection in this._collections)
            {
                if (path.StartsWith(collection.Uri))
                {
                    // Example: UID "\Shares\g" with Name "P1" gives base "\Shares\g\P1", so
                    // "/Collections/c/a/b.doc" with collection Uri "/Collections/c" becomes
                    // "\Shares\g\P1\a\b.doc".
                    string baseFolderUri = collection.UID.EnsureEndsWith("\\") + this.Name;
                    // Only the leading collection Uri is swapped; forward slashes in the rest are
                    // then turned into backslashes.
                    string resourceString = path.ReplaceStart(collection.Uri, baseFolderUri).Replace("/", "\\");
                    return resourceString;
                }
            }

            throw new Exception(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.UriToResource.Exception"));
        }

        /// <summary>
        /// Provides resource conversion from the source to target collection.
        /// </summary>
        /// <param name="uri">Url of the resource in the source collection.</param>
        /// <param name="source">The source collection.</param>
        /// <param name="target">The target collection.</param>
        /// <returns>Returns equivalent resource url in the target collection</returns>
        internal string ReplaceUri(string uri, ADCCollection.ADCCollectionType source, ADCCollection.ADCCollectionType target)
        {
            if (this._collections == null)
            {
                throw new Exception(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.UriToResource.Exception"));
            }

            var sourceCollection = this._collections.FirstOrDefault((col) => col.CollectionType == source);
            var targetCollection = this._collections.FirstOrDefault((col) => col.CollectionType == target);
            // If either type is absent the URI is returned unchanged instead of failing.
            if (sourceCollection != null && targetCollection != null)
            {
                var converterUriBuilder = new UriBuilder(uri);
                // Only the path changes; scheme, host and query of the input are kept.
                converterUriBuilder.Path = converterUriBuilder.Path.ReplaceStart(sourceCollection.Uri, targetCollection.Uri);
                return converterUriBuilder.Uri.ToString();
            }
            return uri;
        }

        /// <summary>
        /// Converts the client-side URI to an absolute URI, including this app's domain
        /// </summary>
        /// <param name="resource">The client-side URI</param>
        /// <returns>An absolute URI for this client-side URI, including this app's domain</returns>
        public Uri ResourceToUri(string resource, ADCCollection.ADCCollectionType? preferredCollectionType = null)
        {
            if (this._collections == null)
            {
                throw new Exception(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.UriToResource.Exception"));
            }

            // Appending a backslash to both sides makes the match end on a path separator, so
            // "\Shares\g" does not match "\Shares\g2", while a resource equal to the UID itself
            // still matches.
            var collections = this._collections.Where(col => ((resource + "\\").StartsWith(col.UID.EnsureEndsWith("\\"))));
            ADCCollection targetCollection;
            // The preferred type is applied only when several collections share the prefix; if
            // none of them has that type, the result is null and an exception follows.
            if (preferredCollectionType != null && collections.Count() > 1)
            {
                targetCollection = collections.FirstOrDefault((col) => col.CollectionType == preferredCollectionType);
            }
            else
            {
                targetCollection = collections.FirstOrDefault();
            }

            if (targetCollection == null)
            {
                throw new Exception(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.UriToResource.Exception"));
            }

            var baseFolderResource = targetCollection.UID.EnsureEndsWith("\\") + this.Name;
            string pathString;
            // Resources under the product-named subfolder drop that folder as well, the reverse of
            // UriToResource.
            if (resource.StartsWith(baseFolderResource))
            {
                // replace the first part of the path from "\Shares\{guid}\<Product.Name>\" to "\Collections\{name_of_collection}\"
                pathString = resource.Replace(baseFolderResource, targetCollection.Uri);
            }
            else
            {
                // replace the first part of the path from "\Shares\{guid}\" to "\Collections\{name_of_collection}\"
                pathString = resource.Replace(targetCollection.UID, targetCollection.Uri);
            }

            // Setting Path replaces any path in AdcUrl, so the result is always rooted at the
            // server's host.
            var uriBuilder = new UriBuilder(this._targetEnvironment.AdcUrl) { Path = pathString };
            return uriBuilder.Uri;
        }

        /// <summary>
        /// Allows for retrieving a collection for a particular type.
        /// </summary>
        /// <param name="type">Type of the ADC collection array to retrieve.</param>
        /// <returns>The ADC Collections Asynchronously</returns>
        public Deferred<ADCCollection[]> GetCollections(ADCCollection.ADCCollectionType type)
        {
            using (new LoggableTimer(MellaLor.Utilities.Context.Current.Logger))
            {
                Deferred<ADCCollection[]>.Implementation collectionImplementation =
                delegate
                {
                    if (this._collections != null)
                    {
                        return Deferred<ADCCollection[]>.Success(this._collections.FindAll(item => item.CollectionType == type).ToArray());
                    }
                    else
                    {
                        var exception = new FieldAccessException(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetCollections.Exception"));
                        return Deferred<ADCCollection[]>.Failure(exception);
                    }
                };

                // On failure the error goes to RetryUnauthorizedADCRequest; a 401 triggers a
                // reconnect and then the lookup runs once more.
                return Deferred<ADCCollection[]>.DoAndRetryAfterFixError(collectionImplementation, this.RetryUnauthorizedADCRequest<ADCCollection[]>);
            }
        }

        /// <summary>
        /// Gets the ADC collections.
        /// </summary>
        /// <returns>Array of ADC collections if successful.</returns>
        private Deferred<ADCCollection[]> GetADCCollections()
        {
            // The timer is disposed inside the response callback, so it measures the whole round
            // trip, not just sending.
            LoggableTimer timer = new LoggableTimer(MellaLor.Utilities.Context.Current.Logger);
            var collectedCollections = new Deferred<ADCCollection[]>();
            System.UriBuilder builderURI = new UriBuilder(this._targetEnvironment.AdcUrl) { Path = string.Format("/remote/dav/{0}/", this._targetEnvironment.AdcVersion) };
            WebServiceCall webService = this.CreateWebServiceCall();
            webService.Method = "OPTIONS";
            webService.Url = builderURI.Uri.ToString();
            webService.Send(
                response =>
                {
                    using (timer)
                    {
                        if (!response.IsSuccessful)
                        {
                            string message;
                            // Connectivity failures are wrapped in WebServiceCallException so a
                            // 401 reaches the retry handler; server errors are reported as plain
                            // execution failures.
                            if (!response.IsServerError)
                            {
                                message = MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetADCCollections.Exception1");
                                collectedCollections.DoErrbacks(new WebServiceCallException(message, response));
                            }
                            else
                            {
                                message = string.Format(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.GetADCCollections.Exception2"), response.StatusCode, response.StatusMessage);
                                collectedCollections.DoErrbacks(new DeferredError<ADCCollection[]>(new DeferredExecutionException(message)));
                            }

                            return;
                        }

                        try
                        {
                            var responseADC = new List<ADCCollection>();
                            XmlDocument resultEnpoints = new XmlDocument();
                            resultEnpoints.Load(response.GetResponseBodyStream());
                            // Element name "enpoints" is matched as written; the server response
                            // must use this exact name.
                            var adcCollectionNodes = resultEnpoints.SelectNodes("//enpoints");

                            foreach (XmlNode elementNode in adcCollectionNodes)
                            {
                                try
                                {
                                    // A node lacking a "url" attribute throws
                                    // NullReferenceException here, which the general catch below
                                    // logs and skips.
                                    if (!string.IsNullOrEmpty(elementNode.Attributes["url"].Value))
                                    {
                                        // If an unknown ADC type appears, Create() throws an exception, and the collection isn't added
                                        var collection = ADCCollection.Create(this._product.ID, elementNode.Attributes["url"].Value.ToString(), elementNode.Attributes["type"].Value.ToString());
                                        // Contains relies on ADCCollection equality to drop
                                        // duplicate endpoints.
                                        if (collection != null && !responseADC.Contains(collection))
                                        {
                                            responseADC.Add(collection);
                                        }
                                    }
                                }
                                catch (System.ArgumentException)
                                {
                                    // If the bad node also lacks a "type" attribute, this logging
                                    // line throws out of the loop and the outer catch fails the
                                    // whole request.
                                    Agent.Logger.ErrorFormat("Unknown collection type encountered: {0}", elementNode.Attributes["type"].Value.ToString());
                                }
                                catch (Exception e)
                                {
                                    Agent.Logger.Error("Unknown exception encountered.", e);
                                }
                            }

                            // An empty list is still a success, giving an empty array rather than
                            // an error.
                            collectedCollections.DoCallbacks(new DeferredResult<ADCCollection[]>(responseADC.ToArray()));
                        }
                        catch (Exception ex)
                        {
                            collectedCollections.DoErrbacks(new DeferredError<ADCCollection[]>(ex));
                        }
                    }
                });

            return collectedCollections;
        }

        private Deferred<T> RetryUnauthorizedADCRequest<T>(DeferredError<T> error)
        {
            LoggableTimer timer = new LoggableTimer(MellaLor.Utilities.Context.Current.Logger);
            // Only an inner WebServiceCallException carries the HTTP response; any other error is
            // passed on without retry.
            var wsException = error.Exception.InnerException as WebServiceCallException;
            if (wsException == null)
            {
                return Deferred<T>.Failure(error);
            }

            WebServiceCallResponse response = wsException.Response;
            if (response.StatusCode != HttpStatusCode.Unauthorized)
            {
                // Not a 401 so no point in retrying
                return Deferred<T>.Failure(error);
            }

            // Ending the old session synchronously first so its cookies and flag are cleared
            // before DoConnect starts a new one.
            if (this._sessionCreated)
            {
                Disconnect(null);
                this._sessionCreated = false;
            }

            // Clearing the stored token forces DoConnect to obtain a fresh one instead of reusing
            // the refused token.
            this._signonToken = null;

            return DeferredBridge<T, bool>.Bridge(
                DoConnect(),
                    delegate(DeferredResult<bool> item)
                    {
                        using (timer)
                        {
                            if (!item.IsError && (bool)item)
                            {
                                // A successful reconnect yields a default value; the retry
                                // mechanism is expected to rerun the original request rather than
                                // use this result.
                                return new DeferredResult<T>(default(T));
                            }
                            else
                            {
                                // A failed reconnect is reported to listeners as a disconnect, and
                                // the caller gets an AuthenticationException.
                                FireOnConnectionChanged(false);
                                return new DeferredError<T>(new AuthenticationException(MellaLor.Utilities.Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnection.RetryUnauthorizedADCRequest.Exception")));
                            }
                        }
                    });
        }

        /// <summary>
        /// Request folder's metadata from Jabber or PRT-D
        /// </summary>
        /// <param name="request">The folder metadata request</param>
        public Deferred<ResourceSet> GetFolderMetaData(FolderMetaDataRequest request)
        {
            // Delta requests need a previous modification date, the delta feature enabled, and a
            // non-root folder; all other cases use the full DAV listing.
            if (request.LastModifiedDate != null && DeltaDAVEnabled && !request.IsRoot)
            {
                return GetFolderMetaDataDelta(request);
            }
            return GetFolderMetaDataDAV(request);
        }
    }
}
