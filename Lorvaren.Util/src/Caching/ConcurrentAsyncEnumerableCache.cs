using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.Util.Threading;

namespace Lorvaren.Util.Caching
{
    /// <summary>
    /// Caches streams by key. The first request of a key starts reading the stream into the cache;
    /// every request of that key, concurrent or later, replays the items read so far and then follows the rest.
    /// A stream that fails is dropped from the cache, so the next request of its key starts it again.
    /// </summary>
    public sealed class ConcurrentAsyncEnumerableCache<TItem>
    {
        private readonly int? _maxCachedItemCount;
        private readonly Dictionary<object, CachedStream> _streams = new Dictionary<object, CachedStream>();
        private readonly Queue<object> _keysInAddOrder = new Queue<object>();
        private readonly object _lockObject = new object();
        private long _hitCount;
        private long _missCount;

        /// <param name="maxCachedItemCount">The most streams kept; the oldest are dropped first. Null means no limit.</param>
        public ConcurrentAsyncEnumerableCache(int? maxCachedItemCount = null)
        {
            _maxCachedItemCount = maxCachedItemCount;
        }

        /// <summary>
        /// The share of requests served from the cache.
        /// </summary>
        public double Efficiency
        {
            get
            {
                lock (_lockObject)
                {
                    var requestCount = _hitCount + _missCount;
                    return requestCount == 0 ? 0 : (double)_hitCount / requestCount;
                }
            }
        }

        public int ItemCount
        {
            get
            {
                lock (_lockObject)
                    return _streams.Count;
            }
        }

        public IAsyncEnumerable<TItem> GetOrAddAsync(object key, Func<IAsyncEnumerable<TItem>> factory, CancellationToken cancellationToken = default)
        {
            CachedStream stream;
            lock (_lockObject)
            {
                if (_streams.TryGetValue(key, out stream))
                {
                    _hitCount++;
                }
                else
                {
                    _missCount++;
                    stream = new CachedStream();
                    _streams.Add(key, stream);
                    _keysInAddOrder.Enqueue(key);

                    while (_maxCachedItemCount.HasValue && _streams.Count > _maxCachedItemCount.Value)
                        _streams.Remove(_keysInAddOrder.Dequeue());

                    ReadIntoCacheAsync(key, stream, factory).FireAndForget();
                }
            }

            return stream.ReplayAsync(cancellationToken);
        }

        public void Clear()
        {
            lock (_lockObject)
            {
                _streams.Clear();
                _keysInAddOrder.Clear();
            }
        }

        private async Task ReadIntoCacheAsync(object key, CachedStream stream, Func<IAsyncEnumerable<TItem>> factory)
        {
            try
            {
                await foreach (var item in factory().ConfigureAwait(false))
                    stream.Add(item);

                stream.Complete(null);
            }
            catch (Exception e)
            {
                lock (_lockObject)
                {
                    if (_streams.TryGetValue(key, out var cachedStream) && cachedStream == stream)
                        _streams.Remove(key);
                }

                stream.Complete(e);
            }
        }

        private sealed class CachedStream
        {
            private readonly List<TItem> _items = new List<TItem>();
            private readonly object _lockObject = new object();
            private TaskCompletionSource<bool> _changed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            private bool _isCompleted;
            private Exception _exception;

            public void Add(TItem item)
            {
                lock (_lockObject)
                {
                    _items.Add(item);
                    SignalChange();
                }
            }

            public void Complete(Exception exception)
            {
                lock (_lockObject)
                {
                    _isCompleted = true;
                    _exception = exception;
                    SignalChange();
                }
            }

            private void SignalChange()
            {
                _changed.TrySetResult(true);
                _changed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            }

            public async IAsyncEnumerable<TItem> ReplayAsync([EnumeratorCancellation] CancellationToken cancellationToken)
            {
                var cancelled = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                using var registration = cancellationToken.Register(() => cancelled.TrySetResult(true));

                var index = 0;
                while (true)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    var (hasItem, item, isCompleted, exception, changed) = TryGetItem(index);
                    if (hasItem)
                    {
                        index++;
                        yield return item;
                    }
                    else if (isCompleted)
                    {
                        if (exception != null)
                            throw exception;
                        yield break;
                    }
                    else
                    {
                        await Task.WhenAny(changed, cancelled.Task).ConfigureAwait(false);
                    }
                }
            }

            private (bool HasItem, TItem Item, bool IsCompleted, Exception Exception, Task Changed) TryGetItem(int index)
            {
                lock (_lockObject)
                {
                    return index < _items.Count
                        ? (true, _items[index], false, null, null)
                        : (false, default, _isCompleted, _exception, _changed.Task);
                }
            }
        }
    }
}
