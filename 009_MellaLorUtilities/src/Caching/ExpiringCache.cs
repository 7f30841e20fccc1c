using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MellaLor.Utilities.ElvoLix.Files;

namespace MellaLor.Utilities.Caching
{
    /// <summary>
    /// Caches the children of folders by folder path. Children are loaded through the factory when
    /// a folder is first asked for, after its entry expired, or on RefreshChildren. Loads of the
    /// same folder are not run twice at once: a second caller waits for the running load.
    /// </summary>
    public class ExpiringCache<T>
    {
        public delegate Dictionary<string, T> ChildrenFactory(string path, FolderMetaDataRequest.CacheUsageOptions cacheUsage, bool waitServerRefresh);

        private readonly ChildrenFactory _factory;
        private readonly TimeSpan? _expiresIn;
        private readonly Dictionary<string, ExpiringContainer<Dictionary<string, T>>> _entries =
            new Dictionary<string, ExpiringContainer<Dictionary<string, T>>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Task<Dictionary<string, T>>> _loading =
            new Dictionary<string, Task<Dictionary<string, T>>>(StringComparer.OrdinalIgnoreCase);
        private readonly object _lock = new object();

        public ExpiringCache(ChildrenFactory factory, TimeSpan? expiresIn)
        {
            _factory = factory;
            _expiresIn = expiresIn;
        }

        /// <summary>The cached children when they are still fresh, else freshly loaded ones.</summary>
        public Dictionary<string, T> GetChildren(string path, FolderMetaDataRequest.CacheUsageOptions cacheUsage)
        {
            lock (_lock)
            {
                ExpiringContainer<Dictionary<string, T>> entry;
                if (_entries.TryGetValue(path, out entry) && !entry.IsExpired)
                    return entry.Data;
            }
            return Load(path, cacheUsage, false).GetAwaiter().GetResult();
        }

        /// <summary>The cached children, expired or not; false when the folder was never loaded.</summary>
        public bool TryGetChildren(string path, out Dictionary<string, T> children)
        {
            lock (_lock)
            {
                ExpiringContainer<Dictionary<string, T>> entry;
                children = _entries.TryGetValue(path, out entry) ? entry.Data : null;
                return children != null;
            }
        }

        /// <summary>Finds an item among the cached children of its parent folder.</summary>
        public bool TryGetChild(string fullPath, out T child)
        {
            child = default(T);
            Dictionary<string, T> siblings;
            var parent = ParentOf(fullPath);
            return parent != null && TryGetChildren(parent, out siblings) && siblings.TryGetValue(fullPath, out child);
        }

        /// <summary>True when the path is a cached folder or a cached child of one.</summary>
        public bool ContainsKey(string path)
        {
            lock (_lock)
            {
                if (_entries.ContainsKey(path))
                    return true;
            }
            T child;
            return TryGetChild(path, out child);
        }

        /// <summary>
        /// Loads the children again. With wait the call returns once they are loaded; otherwise
        /// the load runs in the background.
        /// </summary>
        public void RefreshChildren(string path, FolderMetaDataRequest.CacheUsageOptions cacheUsage, bool wait)
        {
            var load = Load(path, cacheUsage, wait);
            if (wait)
                load.GetAwaiter().GetResult();
        }

        private Task<Dictionary<string, T>> Load(string path, FolderMetaDataRequest.CacheUsageOptions cacheUsage, bool waitServerRefresh)
        {
            Task<Dictionary<string, T>> load;
            lock (_lock)
            {
                if (_loading.TryGetValue(path, out load))
                    return load;

                load = new Task<Dictionary<string, T>>(() =>
                {
                    try
                    {
                        var children = _factory(path, cacheUsage, waitServerRefresh) ?? new Dictionary<string, T>();
                        lock (_lock)
                        {
                            _entries[path] = new ExpiringContainer<Dictionary<string, T>>(children, _expiresIn);
                        }
                        return children;
                    }
                    finally
                    {
                        lock (_lock)
                        {
                            _loading.Remove(path);
                        }
                    }
                });
                _loading[path] = load;
            }
            load.Start();
            return load;
        }

        private static string ParentOf(string fullPath)
        {
            if (string.IsNullOrEmpty(fullPath))
                return null;
            var trimmed = fullPath.TrimEnd('\\', '/');
            int index = trimmed.LastIndexOfAny(new[] { '\\', '/' });
            return index <= 0 ? null : trimmed.Substring(0, index);
        }
    }
}
