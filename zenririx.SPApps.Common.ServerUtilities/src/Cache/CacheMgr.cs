/*
 * Wraps values in keyed entries and keeps them in the process-wide MemoryCache.Default.
 * CacheEntryBase holds the key and an untyped value, CacheEntry<T> adds a typed view by casting,
 * and MemoryCacheMgr<T> stores or fetches a whole entry under its key with an absolute expiry.
 */
using System;
using System.Runtime.Caching;

namespace zenririx.SPApps.Common.ServerUtilities.Cache
{
    /// <summary>
    /// A base class that represents the key and the value to store for a cache entry.
    /// Derive from this class to provide a type-specific cache entry
    /// </summary>
    public class CacheEntryBase
    {
        private readonly string cacheKey;
        private object cacheValue;

        protected CacheEntryBase(string key, object value)
        {
            cacheKey = key;
            Value = value;
        }

        public string Key
        {
            get { return cacheKey; }
        }

        protected virtual object Value
        {
            get { return cacheValue; }
            set { cacheValue = value; }
        }
    }

    /// <summary>
    /// Generic CacheEntry class that can be used to provide a type-safe cache result
    /// </summary>
    public class CacheEntry<T> : CacheEntryBase
    {
        public CacheEntry(string key, T value)
            : base(key, value)
        {
        }

        public new T Value
        {
            get { return (T)base.Value; }
            set { base.Value = value; }
        }
    }
    
    /// <summary>
    /// Class that provides methods to Get or set items from a MemoryCache
    /// </summary>
    /// <typeparam name="T">The type of the cached value</typeparam>
    public class MemoryCacheMgr<T>
    {
        public static CacheEntry<T> AddOrGetExisting(CacheEntry<T> defaultEntry, int timeoutInSeconds)
        {
            // AddOrGetExisting returns null when it stored the new entry, and otherwise returns
            // the existing unexpired entry, ignoring the new timeout. Keys are shared across all
            // T, so an entry of a different type under the same key makes this cast throw.
            CacheEntry<T> result = (CacheEntry<T>)MemoryCache.Default.AddOrGetExisting(defaultEntry.Key, defaultEntry, DateTimeOffset.Now.AddSeconds(timeoutInSeconds));

            // Example: a first call with key "k" stores and returns defaultEntry; a second call
            // with "k" inside the timeout returns the first entry instead of its own.
            if (result == null)
                result = defaultEntry;

            return result;          
        }
    }
}
