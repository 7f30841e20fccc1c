using System;

namespace MellaLor.Utilities.ElvoLix.Files
{
    /// <summary>
    /// Asks for the metadata of a folder (or of a single file) below a resource path.
    /// </summary>
    [Serializable]
    public class FolderMetaDataRequest
    {
        /// <summary>
        /// How the agent's metadata cache is used. Names with the same value are spellings of one
        /// option: Cache serves a fresh cached entry, RefreshCache always goes to the server,
        /// UpdateOnly refreshes an entry that is already cached; any other
        /// value reloads the entry as a delta of what is cached.
        /// </summary>
        public enum CacheUsageOptions
        {
            Cache = 0,
            UseCached = Cache,
            UseCacheOrFetch = Cache,
            LoadCacheIfExist = Cache,
            Prefer = Cache,
            PreferCacheOrWaitForOnlineIfNoCache = Cache,

            RefreshCache = 1,
            MustRefresh = RefreshCache,
            GetFreshItem = RefreshCache,
            BypassCache = RefreshCache,
            DoNotCheckCache = RefreshCache,

            UpdateOnly = 2,

            CacheOnly = 3,
        }

        /// <summary>
        /// The WebDAV depth asked for. Zero is the item itself, One its direct children, File a
        /// single file, DepthInfinity the whole subtree.
        /// </summary>
        public enum DepthTypes
        {
            Zero = 0,
            DepthZero = Zero,

            One = 1,
            DepthOne = One,
            Children = One,
            SingleLevel = One,

            File = 2,

            DepthInfinity = 3,
        }

        public FolderMetaDataRequest()
        {
            MatterURL = string.Empty;
        }

        public FolderMetaDataRequest(string path, CacheUsageOptions cacheUsage, DepthTypes depth,
            bool noPathMappingNeeded = false, string matterUrl = "", bool skipFolderResolving = false,
            bool useBackgroundLoad = false)
        {
            Path = path;
            CacheUsage = cacheUsage;
            Depth = depth;
            NoPathMappingNeeded = noPathMappingNeeded;
            MatterURL = matterUrl;
            SkipFolderResolving = skipFolderResolving;
            UseBackgroundLoad = useBackgroundLoad;
        }

        public string Path { get; set; }

        public CacheUsageOptions CacheUsage { get; set; }

        public DepthTypes Depth { get; set; }

        /// <summary>
        /// When set, MatterURL is used as the address and Path is not mapped.
        /// </summary>
        public bool NoPathMappingNeeded { get; set; }

        public string MatterURL { get; set; }

        /// <summary>
        /// Sent to the server as the FILE header: the path names a file, not a folder to resolve.
        /// </summary>
        public bool SkipFolderResolving { get; set; }

        /// <summary>
        /// Answer from the cache at once, even when expired, and reload in the background.
        /// </summary>
        public bool UseBackgroundLoad { get; set; }

        /// <summary>
        /// Set on a delta request: only changes after this date are asked for.
        /// </summary>
        public DateTime? LastModifiedDate { get; set; }

        /// <summary>
        /// True for the root of a collection: an empty path or one without a folder below it.
        /// </summary>
        public bool IsRoot
        {
            get { return string.IsNullOrEmpty(Path) || Path.Trim('\\', '/').IndexOfAny(new[] { '\\', '/' }) < 0; }
        }

        public FolderMetaDataRequest Clone()
        {
            return (FolderMetaDataRequest)MemberwiseClone();
        }
    }
}
