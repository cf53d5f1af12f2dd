/*
 * Keeps key-value pairs that expire a set time after they are written, measured with an injectable
 * clock that defaults to UtcNow. A lookup drops an expired entry when it finds one, and an entry
 * that is never read stays until it is overwritten or cleared. Every access takes a lock on the
 * dictionary.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Utils
{
    public class TimeoutCache<TKey, TValue>
    {
        private readonly Dictionary<TKey, CacheItem> _cache = new();
        private readonly TimeSpan                    _defaultTimeout;
        private readonly Func<DateTimeOffset>        _dateTimeProvider;

        public TimeoutCache(TimeSpan             defaultTimeout,
                            Func<DateTimeOffset> dateTimeProvider = null)
        {
            _defaultTimeout   = defaultTimeout;
            _dateTimeProvider = dateTimeProvider ?? (() => DateTimeOffset.UtcNow);
        }

        private bool IsExpired(CacheItem item)
        {
            // The check is strictly later: an item set at 12:00:00 with a five-minute timeout is
            // still returned at 12:05:00 and counts as expired at any later instant.
            return _dateTimeProvider() > item.ExpirationTimestamp;
        }

        public void SetValue(TKey key, TValue value)
        {
            lock (_cache)
            {
                // Writing an existing key replaces its entry and restarts its timeout from now.
                _cache[key] = new CacheItem(value, _dateTimeProvider() + _defaultTimeout);
            }
        }

        public void SetValue(TKey key, TValue value, TimeSpan timeout)
        {
            lock (_cache)
            {
                // A zero timeout keeps the value only while the clock still reads the write time,
                // and a negative timeout makes any later read miss.
                _cache[key] = new CacheItem(value, _dateTimeProvider() + timeout);
            }
        }

        public bool TryGetValue(TKey key,
                                [MaybeNullWhen(false)] out TValue value)
        {
            lock (_cache)
            {
                if (_cache.TryGetValue(key, out var item))
                {
                    if (!IsExpired(item))
                    {
                        value = item.Value;
                        return true;
                    }

                    // Removing the expired hit means the next lookup for this key misses at once,
                    // without a clock check.
                    _cache.Remove(key);
                }
            }
            value = default(TValue);
            return false;
        }

        public void Clear()
        {
            lock (_cache)
            {
                _cache.Clear();
            }
        }

        private readonly struct CacheItem
        {
            public readonly TValue         Value;
            public readonly DateTimeOffset ExpirationTimestamp;

            public CacheItem(TValue value, DateTimeOffset expirationTimestamp)
            {
                Value               = value;
                ExpirationTimestamp = expirationTimestamp;
            }
        }
    }
}
