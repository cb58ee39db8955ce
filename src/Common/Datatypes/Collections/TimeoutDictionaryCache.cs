/*
 * Keeps values by key, each stamped with an absolute UTC expiry, and treats expired entries as
 * absent until a purge removes them. Add takes the writer lock on the inherited SyncObject, stamps
 * the entry from NewTimeout and calls Start. TryGetValue reads under the reader lock; when it
 * finds an expired entry it asks for a purge with CheckCacheTimeout once the lock is released. The
 * purge callback removes every expired entry, raising the timeout delegate and disposing
 * IDisposable values, while ShouldRestart reports whether entries remain. Dispose(true) disposes
 * all remaining values and drops the dictionary.
 */
namespace PellaLor.Common.Datatypes.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Runtime.InteropServices;
    using PellaLor.Common.Threading;

    /// <summary>
    /// A dictionary with cache support
    /// </summary>
    [ComVisible(false)]
    [DefaultMember("Item")]
    public sealed class TimeoutDictionaryCache<TKey, TValue> : TimeoutCollection
    {
        /// <summary>
        /// Called when a cache item timeout occurs
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        [ComVisible(false)]
        public delegate void CacheItemTimeoutDelegate(TKey key, TValue value);
        
        /// <summary>
        /// Raised for each expired entry during a purge, before that entry is disposed or removed,
        /// so a handler still receives a usable value.
        /// </summary>
        private CacheItemTimeoutDelegate OnCacheItemTimeout;

        /// <summary>
        /// First holds the expiry as a UTC file time (100 ns ticks since 1601) and Second holds the
        /// cached value.
        /// </summary>
        private Dictionary<TKey, Pair<long, TValue>> _dictionary;
        /// <summary>
        /// Evaluated once per closed generic type; true only when TValue itself is IDisposable or
        /// implements it, and the purge disposes removed values only in that case.
        /// </summary>
        private static readonly bool _isValueDisposable = typeof(IDisposable).IsAssignableFrom(typeof(TValue));

        /// <summary>
        /// Initializes a new instance of the <see cref="TimeoutDictionaryCache&lt;TKey, TValue&gt;"/> class.
        /// </summary>
        /// <param name="timeoutSeconds"></param>
        public TimeoutDictionaryCache(int timeoutSeconds)
            : base(timeoutSeconds)
        {
            this._dictionary = new Dictionary<TKey, Pair<long, TValue>>();
        }

        /// <summary>
        /// Destroys this instance.
        /// </summary>
        ~TimeoutDictionaryCache()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Checks if an object is already cached
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool TryGetValue(TKey key, out TValue value)
        {
            bool isTimeout = false;
            Pair<long, TValue> cacheObject;
            using (ReaderWriterLockManager readerLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.ReaderLock))
            {
                if (this._dictionary.TryGetValue(key, out cacheObject))
                {
                    // An entry counts as live while its expiry is not earlier than now, which
                    // matches the purge test; an entry that expires exactly now is still returned.
                    if (cacheObject.First >= DateTime.UtcNow.ToFileTimeUtc())
                    {
                        value = cacheObject.Second;
                        return true;
                    }
                    else
                    {
                        // Only noted here; the purge request is made after the using block has
                        // released the reader lock.
                        isTimeout = true;
                    }
                }
            }

            if (isTimeout)
            {
                // Only an expired hit triggers a purge; a missing key does not.
                this.CheckCacheTimeout();
            }

            // Missing and expired keys both yield false and default(TValue).
            value = default(TValue);
            return false;
        }

        /// <summary>
        /// Synchronized object assignment
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        public void Add(TKey key, TValue value)
        {
            using (ReaderWriterLockManager readerLock = new ReaderWriterLockManager(this.SyncObject, ReaderWriterLockTypeEnum.WriterLock))
            {
                // Dictionary.Add throws ArgumentException for an existing key, including one whose
                // entry has expired but not yet been purged; Start is then not reached.
                this._dictionary.Add(key, new Pair<long, TValue>(this.NewTimeout.ToFileTimeUtc(), value));
                this.Start();
            }
        }

        protected override bool ShouldRestart
        {
            // True while any entry remains, expired or not.
            get { return this._dictionary.Count > 0; }
        }

        /// <summary>
        /// Check for expired objects
        /// </summary>
        protected override void CheckCacheTimeoutCallback()
        {
            // One timestamp for the whole pass, so every entry is judged against the same instant.
            var ticks = DateTime.UtcNow.ToFileTimeUtc();
            // Keys are gathered first because removing from a Dictionary while enumerating it
            // throws InvalidOperationException.
            var itemsToRemove = new List<TKey>(this._dictionary.Count);
            foreach (KeyValuePair<TKey, Pair<long, TValue>> item in this._dictionary)
            {
                if (item.Value.First < ticks)
                {
                    itemsToRemove.Add(item.Key);
                    if (this.OnCacheItemTimeout != null)
                    {
                        this.OnCacheItemTimeout(item.Key, item.Value.Second);
                    }
                }
            }
            
            int indexItemToRemove, itemsToRemoveCount;
            for (indexItemToRemove = 0, itemsToRemoveCount = itemsToRemove.Count; indexItemToRemove != itemsToRemoveCount; indexItemToRemove++)
            {
                TKey key = itemsToRemove[indexItemToRemove];
                if (_isValueDisposable)
                {
                    Pair<long, TValue> item = this._dictionary[key];
                    IDisposable disposableObj = item.Second as IDisposable;
                    if (disposableObj != null)
                    {
                        disposableObj.Dispose();
                        disposableObj = null;
                    }
                }

                this._dictionary.Remove(key);
            }
        }

        /// <summary>
        /// Dispose implementation
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (disposing)
            {
                if (this._dictionary != null)
                {
                    // Values are disposed while the dictionary still holds them, before Clear
                    // drops the entries.
                    this.DisposeValues();
                    this._dictionary.Clear();
                    // A null dictionary marks the cache disposed, so a repeated Dispose(true)
                    // skips this block.
                    this._dictionary = null;
                }
            }
        }

        private void DisposeValues()
        {
            foreach (Pair<long, TValue> value in this._dictionary.Values)
            {
                TimeoutDictionaryCache<TKey, TValue>.DisposeValue(value);
            }
        }

        private static void DisposeValue(Pair<long, TValue> value)
        {
            TimeoutDictionaryCache<TKey, TValue>.DisposeValue(value.Second);
        }

        private static void DisposeValue(TValue value)
        {
            IDisposable disposableObj = value as IDisposable;
            if (disposableObj != null)
            {
                disposableObj.Dispose();
            }
        }
    }
}
