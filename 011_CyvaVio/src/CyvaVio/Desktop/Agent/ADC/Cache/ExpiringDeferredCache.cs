/*
 * Caches folder metadata results per request and gives callers Deferred objects. A deferred
 * completes from the cache, from a request already in flight, or from a new request built by the
 * supplied factory. GetDeferred and RefreshItem choose under one shared lock whether to reuse a
 * cached entry, join a waiting list or call InternalGetDeferred. When the last full load is recent
 * enough, InternalGetDeferred asks only for changes since the cached LastModifiedDate. Its
 * completion callbacks merge delta results into the cached set, send copies to each waiter and
 * start one follow-up request for refreshes queued meanwhile. When persistence is on, the
 * dictionary is loaded from and saved to a per-user, per-client file.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using MellaLor.JabberAgentService.ADC;
using MellaLor.Utilities;
using MellaLor.Utilities.Caching;
using MellaLor.Utilities.ElvoLix.Files;
using MellaLor.Utilities.Services;

namespace CyvaVio.Desktop.Agent.ADC.Cache
{
    public class ExpiringDeferredCache
    {
        /// <summary>
        /// Guards the check-then-act steps in GetDeferred, InternalGetDeferred, RefreshItem and the
        /// completion callbacks; a ConcurrentDictionary alone makes only single operations atomic.
        /// It is a Monitor lock, so the same thread may enter it again.
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// Finished results, matched through the supplied comparer; not readonly because
        /// LoadFromCache can swap in a dictionary read from disk.
        /// </summary>
        private ConcurrentDictionary<FolderMetaDataRequest, ExpiringContainer<ResourceSet>> _cacheDictionary;

        private readonly bool _persistCache;

        private readonly FactoryMethod _factory;
        /// <summary>
        /// Requests now running. Index 0 of each list is the deferred returned by the factory;
        /// entries from index 1 on are callers that joined later and get a cloned result when it
        /// completes.
        /// </summary>
        private readonly ConcurrentDictionary<FolderMetaDataRequest, List<Deferred<ResourceSet>>> _inProcessDeferreds;
        /// <summary>
        /// Callers from RefreshItem that arrived while a request for the same key was running. When
        /// that request ends, this list becomes the in-process list of one new request, so these
        /// callers get fresh data rather than the result already on its way.
        /// </summary>
        private readonly ConcurrentDictionary<FolderMetaDataRequest, List<Deferred<ResourceSet>>> _pendingDeferreds;
        private readonly CacheSerializer<ConcurrentDictionary<FolderMetaDataRequest, ExpiringContainer<ResourceSet>>> _serializer;

        /// <summary>
        /// Starts the real fetch for a request; the cache attaches its merge and fan-out callbacks
        /// to the deferred this returns.
        /// </summary>
        public delegate Deferred<ResourceSet> FactoryMethod(FolderMetaDataRequest key);

        public ExpiringDeferredCache(FactoryMethod factoryMethod, IEqualityComparer<FolderMetaDataRequest> comparer, 
            string userProfileName, string clientGuid, bool persistCache)
        {
            if (factoryMethod == null)
            {
                throw new ArgumentNullException("factoryMethod");
            }
            if (comparer == null)
            {
                throw new ArgumentNullException("comparer");
            }
            // Empty strings are refused as well as null, because both strings build the cache file
            // path, and they are checked even when persistCache is false.
            if (string.IsNullOrEmpty(userProfileName))
            {
                throw new ArgumentNullException("userProfileName");
            }
            if (string.IsNullOrEmpty(clientGuid))
            {
                throw new ArgumentNullException("clientGuid");
            }

            _factory = factoryMethod;
            _persistCache = persistCache;
            if (_persistCache)
            {
                // The file is named after clientGuid with a .dat extension, inside an
                // ExpiringDeferredCache folder under the user profile folder in AppData, so each
                // client keeps its own cache.
                _serializer = new CacheSerializer<ConcurrentDictionary<FolderMetaDataRequest, ExpiringContainer<ResourceSet>>>(Path.Combine(
                    FolderLocations.AppDataFolder,
                    userProfileName,
                    "ExpiringDeferredCache"), string.Format("{0}.dat", clientGuid));
            }

            // A null from Load counts as no saved cache and falls through to a new empty
            // dictionary. Both waiting-list dictionaries always start empty.
            _cacheDictionary = _persistCache ? _serializer.Load() : null;
            if (_cacheDictionary == null)
            {
                _cacheDictionary = new ConcurrentDictionary<FolderMetaDataRequest, ExpiringContainer<ResourceSet>>(comparer);
            }
            _inProcessDeferreds = new ConcurrentDictionary<FolderMetaDataRequest, List<Deferred<ResourceSet>>>(comparer);
            _pendingDeferreds = new ConcurrentDictionary<FolderMetaDataRequest, List<Deferred<ResourceSet>>>(comparer);
        }

        /// <summary>
        /// For unit test, used to inject a mock serializer
        /// </summary>
        internal ExpiringDeferredCache(FactoryMethod factoryMethod, IEqualityComparer<FolderMetaDataRequest> comparer, 
            string userProfileName, string clientGuid, bool persistCache, 
            CacheSerializer<ConcurrentDictionary<FolderMetaDataRequest, ExpiringContainer<ResourceSet>>> serializer)
            : this(factoryMethod, comparer, userProfileName, clientGuid, persistCache)
        {
            // Runs after the chained constructor, so with persistCache true the first load has
            // already used the serializer that constructor built; the injected one serves only
            // later Save and Load calls.
            _serializer = serializer;
        }

        /// <summary>
        /// Uses ADCResourceCache.FolderRequestComparer to decide when two requests share one entry.
        /// </summary>
        public ExpiringDeferredCache(FactoryMethod factoryMethod, string userProfileName, string clientGuid, bool persistCache)
            : this(factoryMethod, new ADCResourceCache.FolderRequestComparer(), userProfileName, clientGuid, persistCache)
        {
        }

        /// <summary>
        /// Checks in order: background-load cache hit, queued refresh, running request, unexpired
        /// cache hit with CacheUsage Cache, and finally a new request. A caller joins a pending
        /// refresh before a running request, so it gets the newer data. Example: with an unexpired
        /// entry and CacheUsage Cache the factory is not called. With an expired entry the factory
        /// is called, and that entry is the base for a delta.
        /// </summary>
        public Deferred<ResourceSet> GetDeferred(FolderMetaDataRequest key)
        {
            List<Deferred<ResourceSet>> deferreds = null;
            Deferred<ResourceSet> deferred = null;
            ExpiringContainer<ResourceSet> container = null;
            var useImmediateCallback = false;

            lock (_lockObject)
            {
                // Background-load callers get cached data at once even when it has expired. An
                // expired entry also triggers a refresh whose result only updates the cache.
                if (key.UseBackgroundLoad && _cacheDictionary.TryGetValue(key, out container))
                {
                    deferred = new Deferred<ResourceSet>();
                    deferred.DoCallbacks(container.Data);
                    Context.Current.Logger.DebugFormat("ExpiringDeferredCache:GetDeferred returning cache: {0}, IsExpired: {1}", key, container.IsExpired);
                    if (container.IsExpired)
                    {
                        Context.Current.Logger.DebugFormat("ExpiringDeferredCache:GetDeferred background metadata request: {0}", key);
                        // With UseBackgroundLoad off, the clone goes through the ordinary
                        // branches, so it joins a running request instead of starting a second
                        // one. The nested call enters the lock again on the same thread, and its
                        // returned deferred is dropped.
                        var metaDataRequest = key.Clone();
                        metaDataRequest.UseBackgroundLoad = false;
                        GetDeferred(metaDataRequest);
                    }
                    return deferred;
                }
                if (_pendingDeferreds.TryGetValue(key, out deferreds))
                {
                    Context.Current.Logger.DebugFormat("ExpiringDeferredCache:GetDeferred returning Pending: {0}", key);
                    deferred = new Deferred<ResourceSet>();
                    deferreds.Add(deferred);
                }
                else if (_inProcessDeferreds.TryGetValue(key, out deferreds))
                {
                    Context.Current.Logger.DebugFormat("ExpiringDeferredCache:GetDeferred returning inprocess: {0}", key);
                    deferred = new Deferred<ResourceSet>();
                    deferreds.Add(deferred);
                }
                else if (_cacheDictionary.TryGetValue(key, out container) && !container.IsExpired && key.CacheUsage == FolderMetaDataRequest.CacheUsageOptions.Cache)
                {
                    deferred = new Deferred<ResourceSet>();
                    useImmediateCallback = true;
                    Context.Current.Logger.DebugFormat("ExpiringDeferredCache:GetDeferred returning cache: {0}", key);
                }
                else
                {
                    deferred = InternalGetDeferred(key, container);
                }

            }
            // do this outside the lock because it could cause a webservice call to happen, and we want other queries to continue
            if (useImmediateCallback)
            {
                // The deferred is called back here once with the cached data.
                deferred.DoCallbacks(container.Data);
            }

            return deferred;
        }

        /// <summary>
        /// Calls the factory before taking the lock, then registers the request as in-process and
        /// attaches callbacks that update the cache and wake waiters. TryAdd does not overwrite an
        /// existing list; when pending callers restart a request, they overwrite the registration
        /// themselves afterwards.
        /// </summary>
        private Deferred<ResourceSet> InternalGetDeferred(FolderMetaDataRequest key, ExpiringContainer<ResourceSet> container = null)
        {
            List<Deferred<ResourceSet>> deferreds = new List<Deferred<ResourceSet>>();
            // The factory gets a clone, so the delta date can change without altering key, which
            // stays the dictionary key.
            FolderMetaDataRequest deltaAwareRequest = key.Clone();

            if (null != container && null != container.Data)
            {
                Context.Current.Logger.Debug("ExpiringDeferredCache.InternalGetDeferred: container != null");
                // Asks only for changes since the cached set was last modified.
                deltaAwareRequest.LastModifiedDate = container.Data.LastModifiedDate;

                // need to re-request whole resource set if the latest request was FullRefresh and it 
                // was performed long time ago to present infinite list to the user
                TimeSpan timeSpan = DateTime.UtcNow - container.Data.LatestFullRequestDate;
                // Falls back to a full request when the last full load is older than
                // DeltaRefreshTime minutes or lies in the future (negative span). Example: with
                // DeltaRefreshTime 30 and a full load 45 minutes ago, 45 > 30, so LastModifiedDate
                // is cleared.
                if (timeSpan.TotalMinutes < 0 || timeSpan.TotalMinutes > DeltaRefreshTime)
                {
                    Context.Current.Logger.DebugFormat("Latest WebDAV request for {0} was performed {1} minutes ago ({2}), re-requesting full metadata folder content again.", key.Path, timeSpan.TotalMinutes, container.Data.LatestFullRequestDate);
                    deltaAwareRequest.LastModifiedDate = null;
                }
            }

            var deferred = _factory(deltaAwareRequest);
            deferreds.Add(deferred);

            lock (_lockObject)
            {
                _inProcessDeferreds.TryAdd(key, deferreds);
                deferred.AddCallback(result =>
                {
                    lock (_lockObject)
                    {
                        var expiringResource = result.Data;
                        // A null Data leaves expiresIn null and, further down, leaves the cache
                        // entry for key untouched.
                        TimeSpan? expiresIn = expiringResource != null ? expiringResource.ExpiresIn : null;

                        // Result.Data may be null, in which case there are no resources to compare.
                        foreach (var resource in expiringResource != null ? expiringResource.Resources : Enumerable.Empty<Resource>())
                        {
                            // Only child entries are checked; an entry whose Uri equals key.Path
                            // is the folder itself.
                            if (resource.Uri != key.Path)
                            {
                                // for infinite scrolling when uri of the folder has been changed (displayName property has been changed)
                                // remove from the meta data cache corresponding FolderMetaDataRequest so next time we need to request new resoruce set
                                ICollection<FolderMetaDataRequest> request = _cacheDictionary.Keys;
                                var folderMetaDataRequest = request.FirstOrDefault(r => r.Path == resource.Uri);
                                if (null != folderMetaDataRequest)
                                {
                                    ExpiringContainer<ResourceSet> ec;
                                    if (_cacheDictionary.TryGetValue(folderMetaDataRequest, out ec))
                                    {
                                        var oldResource = ec.Data.Resources.FirstOrDefault(resource1 => resource1.Uri == resource.Uri);
                                        // Only a changed DisplayName drops the child folder's
                                        // cached entry; other differences keep it.
                                        if (null != oldResource && oldResource.DisplayName != resource.DisplayName)
                                        {
                                            _cacheDictionary.TryRemove(folderMetaDataRequest, out ec);
                                        }
                                    }
                                }
                            }
                        }

                        // only if returned resource set is Delta we need to check if we already have resource set in the cache
                        // because we need to insert Delta-resource if it is not contained in the cached record.
                        // If resource is deleted, new resource set does not contain it, and we need to remove from the cache
                        if (expiringResource != null && expiringResource.IsDelta)
                        {
                            var latestResourceSet = _cacheDictionary[key].Data;
                            // clone resource set to operate with it, because otherwise right in the middle of enumerating it from the cache,
                            // we can delete them or insert new ones
                            var res = new List<Resource>(latestResourceSet.Resources);

                            // Merges by Uri: a delta entry replaces the cached entry with the same
                            // Uri and moves to the end. Example: cached A, B, C with delta B', D
                            // gives A, C, B', D.
                            foreach (var resource in result.Data.Resources)
                            {
                                var rsc = res.FirstOrDefault(r => r.Uri == resource.Uri);
                                if (null != rsc)
                                {
                                    res.Remove(rsc);
                                }
                                res.Add(resource);
                            }

                            // assign new set to the result set
                            result.Data.Resources = res.ToArray();

                            // for Delta-request we don't get updated FullRefreshDate but we show view with it so it would be nice to keep FullRefreshDate from the cached resource set
                            result.Data.LatestFullRequestDate = latestResourceSet.LatestFullRequestDate;
                        }

                        // replace old resource set
                        if (expiringResource != null)
                        {
                            // Stores the merged set in a new container built with the reply's
                            // ExpiresIn.
                            _cacheDictionary[key] = new ExpiringContainer<ResourceSet>(result.Data, expiresIn);
                        }
                        if (_persistCache)
                        {
                            // Saves the whole dictionary while the lock is held, after each
                            // successful completion, including one where Data was null.
                            _serializer.Save(_cacheDictionary);
                        }

                        List<Deferred<ResourceSet>> inProcessDeferreds;
                        if (_inProcessDeferreds.TryRemove(key, out inProcessDeferreds))
                        {
                            // Starts at 1 because index 0 is the factory deferred whose callback
                            // chain is running now. Each joiner gets its own clone, so callers
                            // cannot change each other's data or the cached set.
                            for (int i = 1; i < inProcessDeferreds.Count; i++)
                            {
                                var inProcessDeferred = inProcessDeferreds[i];
                                var inProcessResourceSet = result.Data != null ? (ResourceSet)result.Data.Clone() : null;
                                inProcessDeferred.DoCallbacks(inProcessResourceSet);
                            }
                        }

                        List<Deferred<ResourceSet>> pendingDeferreds;
                        if (_pendingDeferreds.TryRemove(key, out pendingDeferreds))
                        {
                            // Queued refreshes become one new request. InternalGetDeferred
                            // registers it, then the pending list, with the new factory deferred
                            // at index 0, replaces that registration, so the joiners are served
                            // when the new request finishes. The container is the one this call
                            // was started with, captured by the lambda.
                            pendingDeferreds.Insert(0, InternalGetDeferred(key, container));
                            _inProcessDeferreds[key] = pendingDeferreds;
                        }
                        return result;
                    }
                }, result =>
                {
                    // On failure the cached entry for key is dropped, so the next call cannot be
                    // served from cache. Waiters get DoCallbacks, not an errback, with a clone of
                    // the error result's Data or null.
                    lock (_lockObject)
                    {
                        ExpiringContainer<ResourceSet> expiringContainer;
                        _cacheDictionary.TryRemove(key, out expiringContainer);

                        List<Deferred<ResourceSet>> inProcessDeferreds;
                        if (_inProcessDeferreds.TryRemove(key, out inProcessDeferreds))
                        {
                            for (int i = 1; i < inProcessDeferreds.Count; i++)
                            {
                                var inProcessDeferred = inProcessDeferreds[i];
                                ResourceSet inProcessResourceSet = null;
                                if (result.Data != null)
                                {
                                    inProcessResourceSet = (ResourceSet)result.Data.Clone();
                                }
                                inProcessDeferred.DoCallbacks(inProcessResourceSet);
                            }
                        }

                        List<Deferred<ResourceSet>> pendingDeferreds;
                        if (_pendingDeferreds.TryRemove(key, out pendingDeferreds))
                        {
                            // The follow-up request after a failure is a full load, because no
                            // container is passed.
                            pendingDeferreds.Insert(0, InternalGetDeferred(key));
                            _inProcessDeferreds[key] = pendingDeferreds;
                        }

                        return result;
                    }
                });
            }

            return deferred;
        }


        /// <summary>
        /// Removes only the cached result; a request already running for key still writes its
        /// result back when it completes.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public bool TryRemove(FolderMetaDataRequest key, out ExpiringContainer<ResourceSet> value)
        {
            return _cacheDictionary.TryRemove(key, out value);
        }

        /// <summary>
        /// Forces a new fetch unless one is running. If one is, the caller is queued in
        /// _pendingDeferreds and served by the follow-up request started when the current one
        /// completes, not by the result already in flight. With CacheUsage other than RefreshCache,
        /// a cached entry becomes the base for a delta request; RefreshCache forces a full request.
        /// </summary>
        public Deferred<ResourceSet> RefreshItem(FolderMetaDataRequest key)
        {
            var deferred = new Deferred<ResourceSet>();
            List<Deferred<ResourceSet>> deferreds;
            ExpiringContainer<ResourceSet> container;

            lock (_lockObject)
            {
                if (_inProcessDeferreds.TryGetValue(key, out deferreds))
                {
                    List<Deferred<ResourceSet>> deferredList;
                    if (!_pendingDeferreds.TryGetValue(key, out deferredList))
                    {
                        _pendingDeferreds[key] = new List<Deferred<ResourceSet>> { deferred };
                    }
                    else
                    {
                        deferredList.Add(deferred);
                    }
                }
                else if (key.CacheUsage != FolderMetaDataRequest.CacheUsageOptions.RefreshCache &&
                         _cacheDictionary.TryGetValue(key, out container))
                {
                    deferred = InternalGetDeferred(key, container);
                }
                else
                {
                    deferred = InternalGetDeferred(key);
                }
            }
            

            return deferred;
        }
       
        [ExcludeFromCodeCoverage]
        public List<FolderMetaDataRequest> Keys {
            get { return _cacheDictionary.Keys.ToList(); }
        }

        /// <summary>
        /// Read and parsed on each access using the current culture. A missing or non-numeric
        /// MetadataDeltaRefreshTime makes double.Parse throw; this surfaces from
        /// InternalGetDeferred only when a cached set with data exists.
        /// </summary>
        public static double DeltaRefreshTime
        {
            get { return double.Parse(ConfigurationManager.AppSettings["MetadataDeltaRefreshTime"]); }
        }

        [ExcludeFromCodeCoverage]
        public void Clear()
        {
            // The save runs before the clear, so the file keeps the entries and only memory is
            // emptied. Callers that joined a cleared list are not called back.
            if (_persistCache)
            {
                _serializer.Save(_cacheDictionary);
            }
            _cacheDictionary.Clear();
            _inProcessDeferreds.Clear();
            _pendingDeferreds.Clear();
        }

        /// <summary>
        /// Replaces the in-memory dictionary only when persistence is on and Load returns non-null;
        /// otherwise the current entries stay.
        /// </summary>
        public void LoadFromCache()
        {
            if (_persistCache)
            {
                var loadedCacheDictionary = _serializer.Load();
                if (loadedCacheDictionary != null)
                {
                    _cacheDictionary = loadedCacheDictionary;
                }
            }
        }
    }
}
