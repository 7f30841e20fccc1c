using System;

namespace MellaLor.Utilities.Caching
{
    /// <summary>
    /// A cached value with the time it was stored; it is expired once expiresIn has passed
    /// (never when expiresIn is null). Serializable, so caches holding it can be saved to disk.
    /// </summary>
    [Serializable]
    public class ExpiringContainer<T>
    {
        private readonly DateTime _storedUtc;
        private readonly TimeSpan? _expiresIn;

        public ExpiringContainer(T data, TimeSpan? expiresIn)
        {
            Data = data;
            _expiresIn = expiresIn;
            _storedUtc = DateTime.UtcNow;
        }

        public T Data { get; private set; }

        public bool IsExpired
        {
            get { return _expiresIn.HasValue && DateTime.UtcNow - _storedUtc > _expiresIn.Value; }
        }
    }
}
