/*
 * Presents several account connections, each an IADCResourceProvider, as one provider. Add
 * subscribes to each connection's OnConnectionChanged. The handler then keeps _connections
 * (Provider wrappers carrying each account's culled collections) and _collections (at most one
 * aggregator-level collection per type) up to date, and raises this object's own event. Most calls
 * pick one connection from the resource path, a URL or a client id, strip the account-name segment
 * with RemoveProviderName and forward the call; matters, recent matters, categories and folder
 * structure go to all connections and merge the results. DoesAggregate, recomputed on each read,
 * decides whether account names are stripped from and injected into paths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using MellaLor.JabberAgentService.ADC;
using MellaLor.Utilities;
using MellaLor.Utilities.Extensions;
using MellaLor.Utilities.ElvoLix;
using MellaLor.Utilities.ElvoLix.Calendar;
using MellaLor.Utilities.ElvoLix.Contacts;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.ElvoLix.FeaturesArea;
using MellaLor.Utilities.ElvoLix.Resources;
using MellaLor.Utilities.ElvoLix.TimeAndBilling;
using MellaLor.Utilities.Registry;
using MellaLor.Utilities.Services;
using MellaLor.Utilities.UI;
    using CyvaVio.Desktop.Agent.ADC;
using CyvaVio.Desktop.Agent.ADC.Files;
using CyvaVio.Desktop.Agent.OnePass;

namespace CyvaVio.Desktop.Agent.ADC
{
    /// <summary>
    /// Each account is reached through the path segment that carries its Name, so names must stay
    /// unique among registered connections; the connect handler enforces this by adding numeric
    /// suffixes.
    /// </summary>
    internal class ADCProductConnectionAggregator : IADCResourceProvider
    {
        #region Connections

        /// <summary>
        /// Pairs a connection with the collections the aggregator keeps for it. Name, ClientGuid
        /// and ProductFamily read through to the wrapped instance on every access, so a rename done
        /// on the instance shows here at once.
        /// </summary>
        internal class Provider
        {
            public IADCResourceProvider Instance { get; private set; }
            /// <summary>
            /// Set by the connect handler: null when the instance reported no collections,
            /// otherwise its collections without Calendar, CardDAV and Unknown entries.
            /// </summary>
            public ADCCollection[] Collections { get; set; }

            public string Name
            {
                get { return Instance.Name; }
            }

            public string ClientGuid
            {
                get { return Instance.ClientGuid; }
            }

            public PaProductFamily ProductFamily
            {
                get { return Instance.ProductFamily; }
            }

            internal Provider(IADCResourceProvider provider)
            {
                Instance = provider;
            }
        }

        /// <summary>
        /// Holds at most one Provider per instance, compared by reference. List order matters: the
        /// non-aggregating lookups take the first entry, and GetFolderStructure pairs results with
        /// connections by index.
        /// </summary>
        private readonly List<Provider> _connections;

        public List<ADCCollection> CurrentCollections
        {
            get
            {
                // Returns null, not an empty list, both when nothing is registered and when no
                // connection has collections left after culling.
                if (_connections == null || _connections.Count < 1)
                {
                    return null;
                }
                var providers = _connections.FindAll(prov => prov.Collections != null && prov.Collections.Length > 0);

                if (providers.Count < 1)
                {
                    return null;
                }
                var allCollections = new List<ADCCollection>();
                // Builds a new list on each read, concatenating collections in connection order;
                // two accounts with the same collection type both contribute an entry.
                providers.ForEach(prov => allCollections.AddRange(prov.Collections.ToList()));

                return allCollections;
            }
        }

        #endregion Connections

        /// <summary>
        /// Aggregator-level collections used for resource-to-path matching. AddCollections adds at
        /// most one per CollectionType and nothing in this class removes them, so collection types
        /// from a disconnected account stay.
        /// </summary>
        private readonly List<ADCCollection> _collections;

        /// <summary>
        /// True from the start of Connect until its combined result arrives; while set, IsConnected
        /// reports false and the handler does not raise OnConnectionChanged.
        /// </summary>
        private bool _connecting;

        /// <summary>
        /// Name doubles as the product family text parsed by ProductFamily and is passed to
        /// ADCCollection.Create for every aggregator collection.
        /// </summary>
        public ADCProductConnectionAggregator(string name)
        {
            _connections = new List<Provider>();
            _collections = new List<ADCCollection>();

            Name = name;
        }

        /// <summary>
        /// If the account is already connected, the handler runs once before subscribing, so its
        /// collections and name are taken in straight away, and it registers the account.
        /// </summary>
        public void Add(IADCResourceProvider connection)
        {
            // The handler may add the Provider and then drop it again if the instance has no
            // collections, so the check below re-adds it. For example, a connected account with an
            // empty collection list ends up registered with null Collections. An account that is
            // not yet connected is registered now and gets its collections on its first connect
            // event.
            if (connection.IsConnected)
            {
                OnOnConnectionChanged(true, connection);
            }
            connection.OnConnectionChanged += OnOnConnectionChanged;
            if (!_connections.Any(prov => prov.Instance == connection))
                _connections.Add(new Provider(connection));
        }

        // We need to inject client names in paths for multiple clients
        // If there is more than one connection, or any connection has a Company registration type,
        // then it needs injecting of paths for the providers
        private bool DoesAggregate
        {
            get
            {
                // Examples: one Individual account gives false, so paths pass through unchanged;
                // two accounts of any type, or one account of Company registration type, give
                // true. The value is read anew each time, so it can change between routing a
                // request and handling its callback if connections come or go.
                var aggregateInvoking =
                    _connections.Count > 1 || _connections.Exists(item => item.Instance.RegistrationType == (int)ADCConstants.RegistrationType.Company);
                return aggregateInvoking;
            }
        }

        public int RegistrationType
        {
            // Reports Individual whatever is assigned; the setter discards the value.
            get { return (int) ADCConstants.RegistrationType.Individual; }
            set { }
        }

        // Only update collections if they don't already exist for this type
        private void AddCollections(ADCCollection[] collections)
        {
            // Only the type is taken from each incoming collection: the new entry is made by
            // ADCCollection.Create from the aggregator's Name. For example, with a Files entry
            // already present, incoming Files and CalDav collections add only a CalDav entry.
            foreach (var collection in collections)
            {
                if (!_collections.Exists(item => item.CollectionType == collection.CollectionType))
                {
                    _collections.Add(ADCCollection.Create(Name, "", collection.CollectionType));
                }
            }
        }

        // Remove Calendar, CardDAV and Unknown collections from our aggregator
        // This is what allows use to differentiate calendar collections per provider
        private List<ADCCollection> CullCollections(List<ADCCollection> collections)
        {
            // Walks from the end so that removing an element does not shift the ones not yet
            // visited. It removes from the list object it receives and returns that same object,
            // so callers get the culled list back rather than a new one.
            var collectionCount = collections.Count - 1;

            for (var i = collectionCount; i >= 0; i--)
            {
                if (collections[i].CollectionType == ADCCollection.ADCCollectionType.Calendar ||
                    collections[i].CollectionType == ADCCollection.ADCCollectionType.CardDAV ||
                    collections[i].CollectionType == ADCCollection.ADCCollectionType.Unknown)
                {
                    collections.Remove(collections[i]);
                }
            }
            return collections;
        }

        // Track the connection changed events
        // When it is connected add a new ADCProductConnectionAggregator.Provider for that provider, get a list of collections and cull it
        // and append to ours
        private void OnOnConnectionChanged(bool connectionStatus, IADCResourceProvider provider)
        {
            // On connect the steps run in order: register the instance, make its Name unique,
            // store its culled collections on its Provider, merge new collection types into
            // _collections, then remove every connection, not only this one, whose instance
            // currently reports null or no collections. On disconnect only this instance's
            // Provider is removed, and _collections is left as is. Either way the combined state
            // is then forwarded unless Connect is in progress.
            if (connectionStatus)
            {
                if (!_connections.Any(prov => prov.Instance == provider))
                {
                    _connections.Add(new Provider(provider));
                }
                // Renames until no other registered connection shares the name, keeping the base
                // name so suffixes do not pile up. For example, if "Acme" and "Acme (1)" are
                // registered and another "Acme" connects, it tries "Acme (1)", finds a clash, and
                // ends as "Acme (2)". The count includes the provider itself, hence the test for
                // more than one.
                int i = 1;
                string name = provider.Name;
                while (_connections.FindAll(item => provider.Name == item.Name).Count > 1)
                {
                    provider.Name = string.Format("{0} ({1})", name, i);
                    i += 1;
                }
                // Update our connection to point to the correct collections
                foreach (var conn in _connections)
                {
                    if (conn.Instance == provider)
                    {
                        // A null CurrentCollections leaves the Provider with null Collections; the
                        // property is read twice, once for the test and once for culling.
                        conn.Collections = provider.CurrentCollections == null
                                               ? null
                                               : CullCollections(provider.CurrentCollections).ToArray();
                        break;
                    }
                }

                // Add the new collection to our aggregator
                if (provider.CurrentCollections != null &&
                    provider.CurrentCollections.Count > 0)
                {
                    // Only collection types not already held by the aggregator are added.
                    AddCollections(CullCollections(provider.CurrentCollections).ToArray());
                }
                //Ensure that the connections are registered and have collections
                _connections.RemoveAll(conn => conn.Instance.CurrentCollections == null ||
                                                !conn.Instance.CurrentCollections.Any());
            }
            else
            {
                // Breaking right after Remove keeps the foreach from continuing over the modified
                // list.
                foreach (var conn in _connections)
                {
                    if (conn.Instance == provider)
                    {
                        _connections.Remove(conn);
                        break;
                    }
                }
            }
            // Passes the aggregate IsConnected rather than connectionStatus, and this object as
            // the provider, so listeners see one combined connection. During Connect, child events
            // still update state but are not forwarded.
            if (OnConnectionChanged != null && !_connecting)
            {
                OnConnectionChanged(IsConnected, this);
            }
        }
        // Helper Methods

        private string PathFromResource(string resource)
        {
            // Might be registered but disconnected
            var orderResults = _collections.OrderByDescending(c => c.UID.Length);
            // Tries the longest UIDs first so the most specific collection wins; for example, with
            // UIDs "X" and "X/Y", resource "X/Y/z" matches "X/Y" and yields "/z".
            var collection = orderResults.FirstOrDefault(item => resource.StartsWith(item.UID));

            // Gives an empty string both when the resource equals a UID and when no UID matches,
            // so callers cannot tell those cases apart from the result.
            return collection != null ? resource.Substring(collection.UID.Length) : "";
        }

        private IADCResourceProvider ProviderFromURL(string resource)
        {
            // When aggregating, looks for the account name as a whole backslash-delimited segment
            // anywhere in the URL and takes the first connection in list order that matches;
            // otherwise the first connection is used.
            Provider provider = DoesAggregate
                                    ? _connections.FirstOrDefault(item => resource.IndexOf("\\" + item.Name + "\\") > -1)
                                    : _connections.FirstOrDefault();

            // If we're trying to select a provider from the completed url for something like a folder meta data request
            // then find the correct one here. If we don't do it, provider remains the first and we get the files instead
            // of the folders (as it does the forst match in ProviderFromResource
            // Added for an agent requiring registration, but should not break other connection types
            if (provider == null)
            {
                // Second attempt, for URLs where the account name follows " - " rather than a
                // backslash. When not aggregating this again yields the first connection, which is
                // null only when none are registered.
                provider = !DoesAggregate ? _connections.FirstOrDefault() : _connections.FirstOrDefault(item => resource.IndexOf(" - " + item.Name + "\\") > -1);
            }

            return provider == null ? null : provider.Instance;
        }

        private IADCResourceProvider ProviderFromResource(string resource)
        {
            // The path is what follows the longest matching collection UID, or empty when none
            // matches.
            var path = PathFromResource(resource);

            if (path == null)
            {
                return null;
            }

            // Leading separators of either kind are dropped so that the first segment is the
            // account name.
            path = path.TrimStart(new[] {'\\', '/'});

            // A path that is just a collection root names no account when aggregating;
            // GetFolderMetaData answers that case itself with the list of accounts.
            if (path.Length == 0 && DoesAggregate)
            {
                return null;
            }

            // Trace: UID "U" and resource "U\Acme\Docs\a.pdf" give path "\Acme\Docs\a.pdf",
            // trimmed to "Acme\Docs\a.pdf", so name is "Acme" and the connection named exactly
            // "Acme" is chosen. Without a backslash, the whole remaining path is taken as the
            // name.
            string name = path;

            if (path.Contains("\\"))
            {
                name = path.Substring(0, path.IndexOf('\\'));
            }

            // The name comparison is exact and case-sensitive, unlike RemoveProviderName, which
            // ignores case.
            var provider = DoesAggregate
                               ? _connections.FirstOrDefault(item => item.Name == name)
                               : _connections.FirstOrDefault();

            // if we're not aggregating and their is only 1 connection, return the provider
            if (provider == null && _connections.Count == 1)
            {
                // Covers a single Company-type connection, where DoesAggregate is true but the
                // path may not carry a matching name.
                provider = _connections.FirstOrDefault();
            }

            return provider == null ? null : provider.Instance;
        }

        // path should not include the client
        private IADCResourceProvider ProviderFromFolderClientId(string clientId)
        {
            // Null or empty ids give null even when only one connection exists, so the
            // single-connection fallback below never applies to them.
            if (string.IsNullOrEmpty(clientId)) 
                return null;

            // ClientGuid is compared with string equality, exactly and case-sensitively. When not
            // aggregating, the id is not checked and the first connection is returned.
            var provider = DoesAggregate
                               ? _connections.FirstOrDefault(item => item.ClientGuid == clientId) : _connections.FirstOrDefault();

            // if we're not aggregating and their is only 1 connection, return the provider
            if (provider == null && _connections.Count == 1)
            {
                provider = _connections.FirstOrDefault();
            }

            return provider == null ? null : provider.Instance;
        }

        #region Implementation of IADCResourceProvider

        public bool WillProvideResource(string resource)
        {
            // First test: the resource starts with an aggregator collection UID.
            var result = _collections != null &&
                         _collections.Any(collection => resource.StartsWith(collection.UID));

            // if it's not a local file, but it is a URL, then its from one hosting company
            Uri uriResult;
            // Only absolute http and https URIs get the second test; any other string that matched
            // no UID is refused.
            var isUrl = Uri.TryCreate(resource, UriKind.Absolute, out uriResult)
                        && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);

            if (isUrl && !result)
            {
                var urls = _collections.OrderByDescending(u => u.Uri.Length).Select(u => u.Uri);

                // Compares only the URL's path part, not its host or query, as a prefix against
                // each collection's Uri.
                result = urls != null && urls.Any(url => uriResult.AbsolutePath.StartsWith(url));
            }

            return result;
        }

        public bool WillProvideProductResource(PaProductFamily productFamily)
        {
            // ProductFamily comes from the aggregator's Name, so a Name that parses to nothing
            // answers true only for None.
            return productFamily == ProductFamily;
        }

        public bool IsConnected
        {
            get
            {
                // False while Connect runs and false with no connections; true only when every
                // registered connection reports connected. For example, two accounts with one down
                // give false.
                var result = !_connecting && _connections.Any() && _connections.All(item => item.Instance.IsConnected);
                return result;
            }
        }

        public string Name { get; set; }

        public string ClientGuid
        {
            // The aggregator has no client of its own; client-specific calls use the child
            // ClientGuid values through ProviderFromFolderClientId.
            get { return string.Empty; }
        }

        public PaProductFamily ProductFamily
        {
            get
            {
                PaProductFamily result;

                // Name is parsed case-insensitively against the enum's member names. Enum.TryParse
                // also accepts a numeric string, and any text that does not parse gives None.
                if (!Enum.TryParse(Name, true, out result))
                {
                    return PaProductFamily.None;
                }

                return result;
            }
        }

        /// <summary>
        /// Raised from the connect handler with the combined IsConnected and this aggregator as the
        /// provider.
        /// </summary>
        public event ConnectionChanged OnConnectionChanged;

        public void Disconnect(bool? userHasSignedOff)
        {
            // Takes a snapshot first, then clears, so that disconnect events raised by the
            // children find nothing to remove and IsConnected already reads false. After this,
            // Connect has no connections to work on, so accounts must be registered again through
            // Add.
            var conns = new Provider[_connections.Count];
            _connections.CopyTo(conns);

            _connections.Clear();

            foreach (Provider aggregatedConnection in conns)
            {
                aggregatedConnection.Instance.Disconnect(userHasSignedOff);
            }
        }

        public Deferred<bool> Connect(IAccessTokenProvider tokenProvider)
        {
            // Starts every child Connect at once and returns a Deferred that resolves when the
            // combined list completes.
            var finished = new Deferred<bool>();
            var list = new DeferredList<bool>();

            // Set before any child connects, so that events raised during connection neither reach
            // listeners nor make IsConnected report true early.
            this._connecting = true;

            foreach (var provider in _connections)
            {
                list.Add(provider.Instance.Connect(tokenProvider));
            }

            list.AddBoth(
                deferredResult =>
                {
                    this._connecting = false;
                    // Succeeds if any child connected; for example, child results false, true,
                    // false resolve finished with true. _connecting is cleared first, so callbacks
                    // on finished see the real IsConnected.
                    finished.DoCallbacks(deferredResult.Data.Any(item => item.Data));
                    return deferredResult;
                });

            return finished;
        }
        
        public Deferred<bool> UploadFile(string localPath, string sourcePath, string destinationPath, string unreadMsg, DateTime creationDate, DateTime lastModifiedDate, DuplicacteFileOption duplicateOption, bool noPathMappingNeeded = false, string destinationURlPath = "")
        {
            // Only the destination decides the account; localPath and sourcePath are forwarded
            // unchanged.
            var connection = ProviderFromResource(destinationPath);
            if (connection == null)
            {
                // Same failure pattern as the other routed calls: the localized message is
                // formatted with the path that could not be resolved, and no child is called.
                return Deferred<bool>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), destinationPath)));
            }

            // For some reason you can't seem to pass the full url of the destination file with the desktop product.
            return connection.UploadFile(localPath, sourcePath, RemoveProviderName(connection.Name, destinationPath), unreadMsg, creationDate, lastModifiedDate, duplicateOption, noPathMappingNeeded, destinationURlPath);
        }

        public Deferred<ResourceSet> CreateFolder(FolderCreateItem item)
        {
            var connection = ProviderFromResource(item.WebPath);
            if (connection == null)
            {
                return
                   Deferred<ResourceSet>.Failure(
                        new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), item.WebPath)));
            }

            // The item is forwarded as given, so its WebPath keeps the account segment.
            return connection.CreateFolder(item);
        }

        public Deferred<FileDownloadResponse> DownloadFile(FileDownloadRequest fileDownloadRequest)
        {
            // Forwards with no metadata; the two-argument overload does the routing.
            return DownloadFile(fileDownloadRequest, null);
        }

        public Deferred<FileDownloadResponse> DownloadFile(FileDownloadRequest request, AdcFile meta)
        {
            var connection = ProviderFromResource(request.Source);
            if (connection == null)
            {
                return Deferred<FileDownloadResponse>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), request.Source)));
            }

            // Rewrites the caller's request object in place, so after the call its Source no
            // longer carries the account segment.
            request.Source = RemoveProviderName(connection.Name, request.Source);
            return connection.DownloadFile(request);
        }
        
        public Deferred<bool> ValidateFileUpload(string filename, string sourceFile, long filesize,FileAction fileAction, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations, bool noPathMappingNeeded = false, string destinationURlPath = "",string sourceUrl = "",string newName = "")
        {
            // The account is chosen from filename alone; sourceFile and newName are stripped using
            // that same account's name.
            var connection = ProviderFromResource(filename);
            if (connection == null)
            {
                return Deferred<bool>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), filename)));
            }

            return connection.ValidateFileUpload(RemoveProviderName(connection.Name, filename), RemoveProviderName(connection.Name, sourceFile),filesize, fileAction,duplicateOption,
                                                 keepAnnotations, noPathMappingNeeded, destinationURlPath,sourceUrl,RemoveProviderName(connection.Name,newName));
        }

        public Deferred<bool> MoveFile(string sourceHttpPath, string destinationHttpPath, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations, bool noPathMappingNeeded = false, string destinationURlPath = "",string sourceURL = "",string newFileName = "")
        {
            var connectionFrom = ProviderFromResource(sourceHttpPath);
            if (connectionFrom == null)
            {
                return Deferred<bool>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), sourceHttpPath)));
            }

            var connectionTo = ProviderFromResource(destinationHttpPath);
            if (connectionTo == null)
            {
                return Deferred<bool>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), destinationHttpPath)));
            }

            // Instances are compared by reference, so a move between two accounts is refused with
            // its own message rather than forwarded.
            if (connectionTo != connectionFrom)
            {
                return Deferred<bool>.Failure(new DeferredExecutionException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.MoveFile.ExceptionRegistration")));
            }

            //For some reason you can't seem to pass the full url of the destination file with the desktop product.
            return connectionFrom.MoveFile(RemoveProviderName(connectionFrom.Name, sourceHttpPath), RemoveProviderName(connectionTo.Name, destinationHttpPath), duplicateOption, keepAnnotations, noPathMappingNeeded, destinationURlPath,sourceURL,
                newFileName);
        }

        public Deferred<FileRenameResponse> RenameFile(FileRenameRequest request)
        {
            var connection = ProviderFromResource(request.SourceFile);
            if (connection == null)
            {
                return Deferred<FileRenameResponse>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), request.SourceFile)));
            }

            // Only SourceFile is stripped, and the caller's request is changed in place.
            request.SourceFile = RemoveProviderName(connection.Name, request.SourceFile);

            return connection.RenameFile(request);
        }

        public Deferred<bool> CopyFile(string sourceHttpPath, string destinationHttpPath, DuplicacteFileOption duplicateOption, KeepAnnotationsType keepAnnotations, bool noPathMappingNeeded = false, string destinationURlPath = "",string sourceURL = "",string newFileName = "")
        {
            var connectionFrom = ProviderFromResource(sourceHttpPath);
            if (connectionFrom == null)
            {
                return Deferred<bool>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), sourceHttpPath)));
            }

            var connectionTo = ProviderFromResource(destinationHttpPath);
            if (connectionTo == null)
            {
                return Deferred<bool>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), destinationHttpPath)));
            }

            // As in MoveFile, copying across accounts is refused.
            if (connectionTo != connectionFrom)
            {
                return Deferred<bool>.Failure(new DeferredExecutionException(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CopyFile.ExceptionRegistration")));
            }

            //For some reason you can't seem to pass the full url of the destination file with the desktop product.
            return connectionFrom.CopyFile(RemoveProviderName(connectionFrom.Name, sourceHttpPath), RemoveProviderName(connectionTo.Name, destinationHttpPath), duplicateOption, keepAnnotations, noPathMappingNeeded, destinationURlPath,sourceURL,newFileName);
        }

        public Deferred<bool> DeleteFile(FilePaths paths)
        {
            var connection = ProviderFromResource(paths.ResourcePath);

            if (connection == null)
            {
                return Deferred<bool>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), paths.ResourcePath )));
            }

            // A new FilePaths is built, so the caller's object keeps its account segment;
            // FileSystemPath and SourceURI pass through unchanged.
            return connection.DeleteFile(new FilePaths(RemoveProviderName(connection.Name, paths.ResourcePath),paths.FileSystemPath) {SourceURI = paths.SourceURI});
        }

        public Deferred<bool> DeleteOrphanedFile(FilePaths request)
        {
            var connection = ProviderFromResource(request.ResourcePath);
            
            if (connection == null)
            {
                // An unresolved path counts as nothing to delete: the result is success with
                // false, not a failure. The request is forwarded without stripping the account
                // segment.
                return Deferred<bool>.Success(false);
            }

            return connection.DeleteOrphanedFile(request);
        }

        public Features GetFeatureInfo()
        {
            // Returns a default Features; no child is asked.
            return new Features();
        }

        public Deferred<ADCCollection[]> GetCollections(ADCCollection.ADCCollectionType type)
        {
            // Answers from the aggregator's own collections, so the array holds zero or one entry
            // whatever the number of accounts.
            var collection = _collections.FirstOrDefault(item => item.CollectionType == type);

            var collections = collection == null ? new ADCCollection[0] : new[] { collection };

            return Deferred<ADCCollection[]>.Success(collections);
        }

        public Deferred<MattersResponse> GetMatters(MattersRequest request)
        {
            var aggregatedRequest = new DeferredList<MattersResponse>();
            var finished = new Deferred<MattersResponse>();
            var matersList = new MatterList();

            // If they are passing a client Id, then only use that or else use all the connections
            if (!string.IsNullOrEmpty(request.ClientId))
            {
                // With a ClientId, only the account with that ClientGuid is asked, and the
                // caller's request gets that account's name in Client.
                var invokingConnection = ProviderFromFolderClientId(request.ClientId);
                if (invokingConnection == null)
                {
                    return Deferred<MattersResponse>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), request.ResourcePath + " ; " + request.ClientId)));
                }
                request.Client = invokingConnection.Name;
                aggregatedRequest.Add(invokingConnection.GetMatters(request));
            }
            else
            {
                foreach (var provider in _connections)
                {
                    // Each account gets its own clone with Client set to its name, so the caller's
                    // request is not changed.
                    var clonedRequest = request.Clone();
                    clonedRequest.Client = provider.Name;
                    // Appending "//" and the name lets ProviderFromResource find the account: with
                    // ResourcePath equal to a collection UID "U", "U//Acme" leaves "//Acme", which
                    // is trimmed to "Acme".
                    var connection = ProviderFromResource(request.ResourcePath + "//" + provider.Name);
                    aggregatedRequest.Add(connection.GetMatters(clonedRequest));
                }
            }

            aggregatedRequest.AddCallback((resultList) =>
            {
                // Errored child results are skipped; the rest are concatenated in connection
                // order.
                foreach (var result in resultList.Data)
                {
                    if (!result.IsError)
                    {
                        matersList.AddRange(result.Data.Matters);
                    }
                }
               
                // Reports OK with DoesAggregate set even when some children failed; the list is
                // empty if every child result is an error.
                finished.DoCallbacks(new DeferredResult<MattersResponse>(new MattersResponse { Matters = matersList, StatusCode = HttpStatusCode.OK, DoesAggregate = true }));
                return resultList;
            }, errorback: null).AddErrorback((error) =>
            {
                // Errors of the combined list are passed on wrapped in a new Exception that keeps
                // the original as its inner exception.
                finished.DoErrbacks(new Exception(error.Exception.Message, error.Exception));
                return error;
            });

            return finished;
        }

        public Deferred<MattersResponse> GetRecentMatters(RecentMattersRequest request)
        {
           var aggregatedRequest = new DeferredList<MattersResponse>();
            var finished = new Deferred<MattersResponse>();
            var matersList = new MatterList();

            // Same fan-out as GetMatters without the ClientId branch: every account is asked.
            foreach (var provider in _connections)
            {
                RecentMattersRequest clonedRequest = request.Clone();
                clonedRequest.Client = provider.Name;
                // Uses the same "//" plus name form as GetMatters to reach each account.
                var connection = ProviderFromResource(request.ResourcePath + "//" + provider.Name);
                aggregatedRequest.Add(connection.GetRecentMatters(clonedRequest));
            }

            aggregatedRequest.AddCallback((resultList) =>
            {
                foreach (var result in resultList.Data)
                {
                    if (!result.IsError)
                    {
                        matersList.AddRange(result.Data.Matters);
                    }
                }

                // Merged from non-error results only, with OK status regardless of partial
                // failures.
                finished.DoCallbacks(new DeferredResult<MattersResponse>(new MattersResponse { Matters = matersList, StatusCode = HttpStatusCode.OK, DoesAggregate = true }));
                return resultList;
            }, errorback: null).AddErrorback((error) =>
            {
                finished.DoErrbacks(new Exception(error.Exception.Message, error.Exception));
                return error;
            });

            return finished;
        }

        public Deferred<CategoriesDavResponse> GetCategories(CategoriesDavRequest request)
        {
            var aggregatedRequest = new DeferredList<CategoriesDavResponse>();
            var finished = new Deferred<CategoriesDavResponse>();
            var categoriesList = new CategoriesDavList();

            foreach (var provider in _connections)
            {
                // Clones are not given a Client; each account is reached only through the path
                // built below.
                var clonedRequest = request.Clone();
                var connection = ProviderFromResource(request.ResourcePath + "//" + provider.Name );
                aggregatedRequest.Add(connection.GetCategories(clonedRequest));
            }

            aggregatedRequest.AddCallback((resultList) =>
            {
                foreach (var result in resultList.Data)
                {
                    if (!result.IsError)
                    {
                        categoriesList.AddRange(result.Data.Categories);
                    }
                }

                // Categories from successful children are concatenated in connection order.
                finished.DoCallbacks(new DeferredResult<CategoriesDavResponse>(new CategoriesDavResponse() { StatusCode = HttpStatusCode.OK, Categories = categoriesList }));
                return resultList;
            }, errorback: null).AddErrorback((error) =>
            {
                finished.DoErrbacks(new Exception(error.Exception.Message, error.Exception));
                return error;
            });

            return finished;
        }

        public Deferred<FileTypesResponse> GetFileTypes(FileTypesRequest request)
        {
            // Routed by client id only; ResourcePath is used just for the failure message, which
            // joins it and the id with " ; ".
            var invokingConnection = ProviderFromFolderClientId(request.ClientId);

            if (invokingConnection == null)
            {
                return
                    Deferred<FileTypesResponse>.Failure(
                        new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"),
                            request.ResourcePath + " ; " + request.ClientId)));
            }

            return invokingConnection.GetFileTypes(request);
        }

        public Deferred<CalDavSendResponse> UploadCalDavItem(CalDavSendRequest request)
        {
            var invokingConnection = ProviderFromFolderClientId(request.ClientId);

            if (invokingConnection == null)
            {
                return
                    Deferred<CalDavSendResponse>.Failure(
                        new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"),
                            request.ResourcePath + " ; " + request.ClientId)));
            }

            // The request is forwarded unchanged; calls routed by client id get no path stripping.
            return invokingConnection.UploadCalDavItem(request);
        }

        public Deferred<bool> DeleteCalDavItem(CalDavFilePaths request)
        {
            var invokingConnection = ProviderFromFolderClientId(request.ClientId);

            if (invokingConnection == null)
            {
                return
                    Deferred<bool>.Failure(
                        new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"),
                            request.ResourcePath + " ; " + request.ClientId)));
            }

            // Same client-id routing; the deletion paths pass through untouched.
            return invokingConnection.DeleteCalDavItem(request);
        }

        public Deferred<CalDavGetResponse> GetCalendarItems(CalDavGetRequest request)
        {
            var invokingConnection = ProviderFromFolderClientId(request.ClientId);

            if (invokingConnection == null)
            {
                return
                    Deferred<CalDavGetResponse>.Failure(
                        new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"),
                            request.ResourcePath + " ; " + request.ClientId)));
            }

            // Same client-id routing as the other calendar calls.
            return invokingConnection.GetCalendarItems(request);
        }

        public Deferred<CalDavDownloadAttachmentResponse> DownloadCalendarAttachment(CalDavDownloadAttachmentRequest request)
        {
            var invokingConnection = ProviderFromFolderClientId(request.ClientId);

            if (invokingConnection == null)
            {
                return Deferred<CalDavDownloadAttachmentResponse>.Failure(
                        new DeferredExecutionException(string.Format(
                            Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"),
                            request.ResourcePath + " ; " + request.ClientId)));
            }

            // Same client-id routing; the request reaches the chosen account unchanged.
            return invokingConnection.DownloadCalendarAttachment(request);
        }

        public Deferred<ResourceTree> GetFolderStructure(FolderTreeRequest request)
        {
            var aggregatedRequest = new DeferredList<ResourceTree>();
            var finished = new Deferred<ResourceTree>();

            // Filter only the connections which need aggregating
            var connectionsInContext = _connections;

            // If we pass a client name, then only query for that one
            if (!string.IsNullOrEmpty(request.Client))
            {
                // Matches Client against account names exactly. The filtered list is a new list,
                // while the unfiltered case uses _connections itself.
                connectionsInContext = _connections.Where(c => c.Name == request.Client).ToList();
            }

            foreach (var provider in connectionsInContext)
            {
                var clonedRequest = request.Clone();
                // Each clone's Path loses the segment for its own account only.
                clonedRequest.Path = RemoveProviderName(provider.Instance.Name, clonedRequest.Path);
                aggregatedRequest.Add(provider.Instance.GetFolderStructure(clonedRequest));
            }

            aggregatedRequest.AddCallback(res =>
                                          {
                                              var trees = new List<Resource>();

                                              // When aggregating, a collection entry for the
                                              // requested path is put first as the root of the
                                              // tree.
                                              if (DoesAggregate)
                                              {
                                                  trees.Add(new Resource()
                                                  {
                                                      CollectionID = request.Path,
                                                      Uri = request.Path,
                                                      Path = request.Path,
                                                      DisplayName = "",
                                                      IsCollection = true,
                                                      PathPrefix = "",
                                                      Properties = new PropertyBag()
                                                  });
                                              }

                                              // Assumes result i belongs to
                                              // connectionsInContext[i], so the list must keep the
                                              // count and order it had when the requests were
                                              // added.
                                              for (int i = 0; i < connectionsInContext.Count; i++)
                                              {
                                                  // we can get null results
                                                  if (res.Data[i].Data != null)
                                                  {
                                                      // InjectProvider rewrites the child's resources in
                                                      // place before they join the tree.
                                                      InjectProvider(connectionsInContext[i].Name, res.Data[i].Data.Resources);
                                                      trees.AddRange(res.Data[i].Data.Resources);
                                                  }
                                              }

                                              finished.DoCallbacks(new ResourceTree() { Resources = trees.ToArray() });
                                              
                                              return res;
                                          },
                                          errorback: null);

            return finished;
        }

        public Deferred<ResourceSet> GetFolderMetaData(FolderMetaDataRequest request)
        {
            // NoPathMappingNeeded marks a full URL, which is routed by searching for the account
            // name in it; other paths go through the collection UIDs.
            var connection = request.NoPathMappingNeeded ? ProviderFromURL(request.Path) : ProviderFromResource(request.Path);

            // A path that resolved to no account while aggregating may be the root above all
            // accounts; that case is answered here without calling any child.
            if (connection == null && DoesAggregate)
            {
                var path = PathFromResource(request.Path);

                // Empty covers both the collection root itself and a path that matches no UID.
                if (path == "\\" || path == "")
                {
                    var resourcetree = new ResourceSet();

                    // One slot for the root plus one per registered account. Trace: accounts Acme
                    // and Beta give three resources: the root, then Client entries whose Path and
                    // Uri are the request path ending in a backslash, followed by Acme or Beta.
                    resourcetree.Resources = new Resource[_connections.Count + 1];
                    resourcetree.Resources[0] = new Resource()
                    {
                        DisplayName = request.Path.TrimStart("\\").TrimEnd("\\"),
                        CollectionID = request.Path,
                        IsCollection = true,
                        Path = request.Path,
                        Uri = request.Path
                    };

                    int i = 1;
                    foreach (var conn in _connections)
                    {
                        var catRes = new Resource()
                                     {
                                         DisplayName = conn.Name,
                                         IsCollection = true,
                                         PathPrefix = conn.Name,
                                         CollectionID = request.Path,
                                         Path = request.Path.EnsureEndsWith("\\") + conn.Name,
                                         ParentPath = request.Path,
                                         Uri = request.Path.EnsureEndsWith("\\") + conn.Name,
                                         ParentUri = request.Path,
                                         Properties = new PropertyBag(),
                                         Type = "Client"
                                     };
                        resourcetree.Resources[i++] = catRes;
                        // A registered but disconnected account stays listed so the tree keeps its
                        // shape. It is marked ClientDisconnected and shown as "Client
                        // Unavailable", while Path and Uri keep its real name.
                        if (!conn.Instance.IsConnected)
                        {
                            catRes.Properties.Add("ClientDisconnected", "true");
                            catRes.DisplayName = "Client Unavailable";
                            catRes.PathPrefix = "Client Unavailable";

                        }
                    }

                    return Deferred<ResourceSet>.Success(resourcetree);
                }
            }

            // Any other path without an account, aggregating or not, is answered with a failure.
            if (connection == null)
            {
                return Deferred<ResourceSet>.Failure(
                    new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), request.Path)));
            }

            // Cloned so the caller's request keeps the full path after the account segment is
            // stripped.
            var clonedRequest = request.Clone();
            clonedRequest.Path = RemoveProviderName(connection.Name, clonedRequest.Path);
            var response = connection.GetFolderMetaData(clonedRequest);

            response.AddCallback(success =>
                {
                    if (DoesAggregate)
                    {
                        // Puts the account name back into the returned paths, using the Name at
                        // callback time, so later requests built from them route to the same
                        // account.
                        InjectProvider(connection.Name, success.Data.Resources);
                    }
                    return success;
                }, null);

            return response;
        }

        public ProviderMetadata GetCalDavProviderMetadata()
        {
            // Looks up the installed product for this aggregator's ProductFamily, which comes from
            // Name.
            var _currentProduct = PaProducts.GetInstalledProducts()[ProductFamily];

            if (_currentProduct == null)
            {
                // Thrown synchronously, unlike the Deferred failures of the routed calls.
                throw new NullReferenceException(UserMessages.CannotRetrieveProduct);
            }

            var metaDataProvider = new ProviderMetadata(_currentProduct);

            if (_currentProduct.CalendarInstalled)
            {
                foreach (var provider in _connections)
                {
                    // Uses the culled Provider.Collections; CalDav entries survive culling, which
                    // removes only Calendar, CardDAV and Unknown.
                    if (provider.Collections != null && provider.Collections.Any(coll => coll.CollectionType == ADCCollection.ADCCollectionType.CalDav))
                    {
                        // The folder ID is the account's ClientGuid, the value later matched by
                        // ProviderFromFolderClientId when calendar requests pass it as ClientId.
                        metaDataProvider.Calendar.Folders.Add(new FolderProps
                                                                  {
                                                                      ID = provider.Instance.ClientGuid,
                                                                      ClientName = provider.Instance.Name,
                                                                      CurrentProduct = _currentProduct
                                                                  });
                    }
                }
            }

            return metaDataProvider;
        }

        public ProviderMetadata GetCalendarEventsProviderMetadata()
        {
            var _currentProduct = PaProducts.GetInstalledProducts()[ProductFamily];

            if (_currentProduct == null)
            {
                throw new NullReferenceException(UserMessages.CannotRetrieveProduct);
            }

            var metaDataProvider = new ProviderMetadata(_currentProduct);

            if (_currentProduct.CalendarInstalled)
            {
                foreach (var provider in _connections)
                {
                    // Same as GetCalDavProviderMetadata, but selects accounts that have a
                    // CalendarEvents collection.
                    if (provider.Collections != null && provider.Collections.Any(coll => coll.CollectionType == ADCCollection.ADCCollectionType.CalendarEvents))
                    {
                        metaDataProvider.Calendar.Folders.Add(new FolderProps
                        {
                            ID = provider.Instance.ClientGuid,
                            ClientName = provider.Instance.Name,
                            CurrentProduct = _currentProduct
                        });
                    }
                }
            }

            return metaDataProvider;
        }

        /// <summary>
        /// removes the providorname out of uri if it exists
        /// </summary>
        /// <param name="providerName"></param>
        /// <param name="uri"></param>
        /// <returns></returns>
        private string RemoveProviderName(string providerName, string uri)
        {
            // Returns an empty string for null or empty input, so callers can forward the result
            // directly.
            if (string.IsNullOrEmpty(uri))
            {
                return string.Empty;
            }

            // Paths pass through unchanged unless aggregating, matching AddProviderName.
            if (!DoesAggregate)
            {
                return uri;
            }

            List<string> segments = uri.Split(new char[]{'\\'}).ToList();

            // The account name is expected as the third backslash-separated segment, where
            // AddProviderName puts it, and is compared ignoring case. Trace: "A\B\Acme\Docs" with
            // Acme splits into A, B, Acme, Docs and joins back as "A\B\Docs"; "A\B\Docs" is left
            // unchanged. Forward slashes are not split on.
            if (segments.Count() > 2 && segments[2].Equals(providerName,StringComparison.InvariantCultureIgnoreCase))
            {
                segments.RemoveAt(2);
            }

            return String.Join("\\", segments);
        }

        /// <summary>
        /// adds the providorname in the resources' uris if not exists
        /// </summary>
        /// <param name="providerName"></param>
        /// <param name="resources"></param>
        private void InjectProvider(string providerName, Resource[] resources)
        {
            // Does nothing unless aggregating; otherwise each resource is rewritten in place.
            if (!DoesAggregate)
            {
                return;
            }

            foreach (var res in resources)
            {
                // A resource without a parent is the account's own top node: its parent becomes
                // its Uri as it was before injection, and it is shown under the account name.
                if (string.IsNullOrWhiteSpace(res.ParentUri))
                {
                    res.ParentUri = res.Uri;
                    res.ParentPath = res.Uri;
                    res.DisplayName = providerName;
                }
                else
                {
                    // Nested resources get the name inserted into the parent, and ParentPath is
                    // set to that same value.
                    res.ParentUri = AddProviderName(providerName, res.ParentUri);
                    res.ParentPath = res.ParentUri;
                }

                // Path and Uri are rewritten last, after the top node's parent was taken from the
                // old Uri.
                res.PathPrefix = providerName;
                res.Path = AddProviderName(providerName, res.Path);
                res.Uri = AddProviderName(providerName, res.Uri);
            }
        }

        /// <summary>
        /// adds the providorname in uri if not exists
        /// </summary>
        /// <param name="providerName"></param>
        /// <param name="uri"></param>
        private string AddProviderName(string providerName, string uri)
        {
            if (!DoesAggregate)
            {
                return uri;
            }

            List<string> segments = uri.Split(new char[] { '\\' }).ToList();

            // Inserts the name as the third segment unless it is already there, ignoring case.
            // Trace: "A\B\Docs" with Acme becomes "A\B\Acme\Docs". "A\B" has two segments, so the
            // name is appended as "A\B\Acme". A uri with no backslash has one segment, and
            // List.Insert at index 2 then throws ArgumentOutOfRangeException.
            if (segments.Count() < 3 || !segments[2].Equals(providerName, StringComparison.InvariantCultureIgnoreCase))
            {
                segments.Insert(2, providerName);
            }

            return String.Join("\\", segments);
        }

        public Deferred<CalDavEventsByDateResponse> GetCalendarEventsByDate(CalDavEventsByDateRequest request)
        {
            // Routed by client id like the other calendar calls; the failure message names both
            // the resource path and the id.
            var invokingConnection = ProviderFromFolderClientId(request.ClientId);

            if (invokingConnection == null)
            {
                return
                    Deferred<CalDavEventsByDateResponse>.Failure(
                        new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"),
                            request.ResourcePath + " ; " + request.ClientId)));
            }

            return invokingConnection.GetCalendarEventsByDate(request);
        }

        public Deferred<CalDavEventsDeltaResponse> GetCalendarEventsDelta(CalDavEventsDeltaRequest request)
        {
            // Same client-id routing as GetCalendarEventsByDate; the request is forwarded
            // unchanged.
            var invokingConnection = ProviderFromFolderClientId(request.ClientId);

            if (invokingConnection == null)
            {
                return
                    Deferred<CalDavEventsDeltaResponse>.Failure(
                        new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"),
                            request.ResourcePath + " ; " + request.ClientId)));
            }

            return invokingConnection.GetCalendarEventsDelta(request);
        }
        public Deferred<ContactList> GetContacts(ContactsGetRequest request)
        {
            var connection = ProviderFromResource(request.Path);
            if (connection == null)
            {
                return Deferred<ContactList>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), request.Path)));
            }

            // The caller's request has its Path rewritten in place.
            request.Path = RemoveProviderName(connection.Name, request.Path);
            return connection.GetContacts(request);
        }

        public Deferred<VCFData> DownloadContact(string path)
        {
            var connection = ProviderFromResource(path);
            if (connection == null)
            {
                return Deferred<VCFData>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), path)));
            }
            // The stripped path is passed on; the caller's string is unaffected.
            return connection.DownloadContact(RemoveProviderName(connection.Name, path));
        }

        public Deferred<bool> UploadContact(ContactSendRequest request)
        {
            var connection = ProviderFromResource(request.Destination);
            if (connection == null)
            {
                return Deferred<bool>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), request.Destination)));
            }

            // Destination is rewritten in place on the caller's request.
            request.Destination = RemoveProviderName(connection.Name, request.Destination);
            return connection.UploadContact(request);
        }

        public Deferred<bool> DeleteContact(string destinationHttpPath)
        {
            var connection = ProviderFromResource(destinationHttpPath);
            if (connection == null)
            {
                return Deferred<bool>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), destinationHttpPath)));
            }
            return connection.DeleteContact(RemoveProviderName(connection.Name, destinationHttpPath));
        }

        public Deferred<ContactsCustomizationResponse> GetContactsCustomization(string path)
        {
            var connection = ProviderFromResource(path);
            if (connection == null)
            {
                return Deferred<ContactsCustomizationResponse>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), path)));
            }
            // Path-routed like the other contact calls; the account segment is removed before
            // forwarding.
            return connection.GetContactsCustomization(RemoveProviderName(connection.Name, path));
        }

        public Deferred<ActivitiesGetResponse> GetActivities(string path)
        {
            var connection = ProviderFromResource(path);
            if (connection == null)
            {
                return Deferred<ActivitiesGetResponse>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), path)));
            }
            // Path-routed; the chosen account receives the path without its own name segment.
            return connection.GetActivities(RemoveProviderName(connection.Name, path));
        }

        public Deferred<TimersGetResponse> GetAllTimers(string path)
        {
            var connection = ProviderFromResource(path);
            if (connection == null)
            {
                return Deferred<TimersGetResponse>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), path)));
            }
            // Same routing as GetActivities: resolve by path, then strip the account segment.
            return connection.GetAllTimers(RemoveProviderName(connection.Name, path));
        }

        public Deferred<TaskCodesResponse> GetTaskCodes(TaskCodesRequest request)
        {
            var connection = ProviderFromResource(request.ResourcePath);
            if (connection == null)
            {
                return Deferred<TaskCodesResponse>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), request.ResourcePath)));
            }

            // The task code and timer requests below have their ResourcePath rewritten in place on
            // the caller's object.
            request.ResourcePath = RemoveProviderName(connection.Name, request.ResourcePath);
            return connection.GetTaskCodes(request);
        }

        public Deferred<CreateNewTimerResponse> CreateNewTimer(CreateNewTimerRequest request)
        {
            var connection = ProviderFromResource(request.ResourcePath);
            if (connection == null)
            {
                return Deferred<CreateNewTimerResponse>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), request.ResourcePath)));
            }

            request.ResourcePath = RemoveProviderName(connection.Name, request.ResourcePath);
            return connection.CreateNewTimer(request);
        }

        public Deferred<UpdateTimersResponse> UpdateTimers(UpdateTimersRequest request)
        {
            var connection = ProviderFromResource(request.ResourcePath);
            if (connection == null)
            {
                return Deferred<UpdateTimersResponse>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), request.ResourcePath)));
            }

            request.ResourcePath = RemoveProviderName(connection.Name, request.ResourcePath);
            return connection.UpdateTimers(request);
        }

        public Deferred<DeleteTimerResponse> DeleteTimer(DeleteTimerRequest request)
        {
            var connection = ProviderFromResource(request.ResourcePath);
            if (connection == null)
            {
                return Deferred<DeleteTimerResponse>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), request.ResourcePath)));
            }

            // Deletion goes to the single account named in the path; no other account is asked.
            request.ResourcePath = RemoveProviderName(connection.Name, request.ResourcePath);
            return connection.DeleteTimer(request);
        }

        public Deferred<RateGetResponse> GetRate(RateGetRequest request)
        {
            var connection = ProviderFromResource(request.ResourcePath);
            if (connection == null)
            {
                return Deferred<RateGetResponse>.Failure(new DeferredExecutionException(string.Format(Context.ResourceManager.GetResourceTranslation("DAV.Agent.ADCProductConnectionAggregator.CommonException"), request.ResourcePath)));
            }

            // Same routing and in-place rewrite as the timer calls.
            request.ResourcePath = RemoveProviderName(connection.Name, request.ResourcePath);
            return connection.GetRate(request);
        }

        #endregion Implementation of IADCResourceProvider

    }
}
