/*
 * Finds where a Roslyn symbol is referenced in a solution and streams the locations as an async
 * sequence, caching each result by symbol and solution. On a cache miss the core method starts
 * Roslyn's SymbolFinder without awaiting it and reads locations from an unbounded channel. A
 * nested progress adapter receives Roslyn's callbacks, writes each location into that channel,
 * forwards progress to an optional hierarchical task and completes the channel. ClearCache empties
 * the cache shared by all calls.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Lorvaren.Util;
using Lorvaren.Util.Caching;
using Lorvaren.Util.Progress.Hierarchical;
using Lorvaren.Util.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.FindSymbols;
using SerilogTimings;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Finds symbols referencing a symbol from a roslyn solution.
    /// Caches the found reference locations per symbol and solution until ClearCache.
    /// </summary>
    public sealed class ReferencingSymbolFinder : IReferenceLocationFinder
    {
        private readonly IHierarchicalProgress _progress;
        /// <summary>
        /// Shared by every call on this instance; the item limit from the constructor is passed
        /// straight to the cache.
        /// </summary>
        private readonly ConcurrentAsyncEnumerableCache<ReferenceLocation> _resultCache;

        public ReferencingSymbolFinder(IHierarchicalProgress progress = null, int? maxCachedItemCount = null)
        {
            _progress = progress;
            _resultCache = new ConcurrentAsyncEnumerableCache<ReferenceLocation>(maxCachedItemCount);
        }

        /// <summary>
        /// Without a parent handle, the progress task (when a progress sink exists) becomes a root
        /// task.
        /// </summary>
        public IAsyncEnumerable<ReferenceLocation> FindReferenceLocationsAsync(Solution solution, ISymbol symbol, CancellationToken cancellationToken = default)
            => FindReferenceLocationsAsync(solution, symbol, null, cancellationToken);

        public void ClearCache() => _resultCache.Clear();

        public async IAsyncEnumerable<ReferenceLocation> FindReferenceLocationsAsync(Solution solution, ISymbol symbol, ProgressHandle? parentProgressHandle = null,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // The key holds an id derived from the symbol rather than the symbol object, so equal
            // ids from the same solution instance hit the same entry.
            var cacheKey = new CacheKey(symbol, solution);

            // The factory runs only on a miss, so the parent progress handle and token of the
            // caller that triggers the search are the ones captured; later callers reuse that
            // stream.
            var results = _resultCache.GetOrAddAsync(cacheKey, () =>
                FindReferenceLocationsCoreAsync(solution, symbol, parentProgressHandle, cancellationToken), cancellationToken).ConfigureAwait(false);
            await using (var resultsEnum = results.GetAsyncEnumerator())
            {
                while (await resultsEnum.MoveNextAsync())
                    yield return resultsEnum.Current;
            }

            // Reached only when the consumer enumerates to the end; stopping early disposes the
            // iterator and skips this log line.
            Serilog.Log.Debug($"{nameof(ReferencingSymbolFinder)} cache efficiency: {_resultCache.Efficiency:P}, item count: {_resultCache.ItemCount}");
        }

        private async IAsyncEnumerable<ReferenceLocation> FindReferenceLocationsCoreAsync(Solution solution, ISymbol symbol,
            ProgressHandle? parentProgressHandle, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // The timing is logged when the iterator is disposed, so it covers consumption time
            // too.
            using var operationTimer = Operation.Time($"FindReferenceLocationsCoreAsync {symbol.Name}");
            // Unbounded, so TryWrite in the adapter never fails for lack of capacity, only after
            // completion.
            Channel<ReferenceLocation> channel = Channel.CreateUnbounded<ReferenceLocation>();

            var findReferencesProgress = new FindReferencesProgress(channel.Writer, _progress, parentProgressHandle);
            try
            {
                // Cancels the read loop when either the caller's token or the progress task's
                // token fires.
                using var linkedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, findReferencesProgress.CancellationToken);
                var token = linkedTokenSource.Token;
                token.ThrowIfCancellationRequested();

                // Not awaited; results arrive only through the channel, and the loop below ends
                // when OnCompleted completes the writer.
                SymbolFinder.FindReferencesAsync(symbol, solution, findReferencesProgress, null, token).FireAndForget();

                // ReadAllAsync finishes after the channel is completed and drained, or throws once
                // the linked token is cancelled.
                await using var resultsEnum = channel.Reader.ReadAllAsync(token).ConfigureAwait(false).GetAsyncEnumerator();
                while (await resultsEnum.MoveNextAsync())
                {
                    var result = resultsEnum.Current;

                    // Implicit references are dropped, so only explicit occurrences are yielded.
                    if (result.IsImplicit)
                        continue;

                    yield return result;
                }
            }
            finally
            {
                // Runs on normal end, cancellation or early disposal by the consumer; OnCompleted
                // may already have been called by Roslyn, and a second call does nothing harmful.
                findReferencesProgress.OnCompleted();
            }
        }

        private sealed class FindReferencesProgress : IFindReferencesProgress
        {
            private readonly ChannelWriter<ReferenceLocation> _writer;
            private readonly IHierarchicalProgress _progress;
            private ProgressHandle? _progressHandle;

            /// <summary>
            /// Guards _progressHandle, which OnCompleted clears while Roslyn may report progress
            /// from other threads.
            /// </summary>
            private readonly object _progressUpdateLock = new object();

            public FindReferencesProgress(ChannelWriter<ReferenceLocation> writer, IHierarchicalProgress progress = null, ProgressHandle? parentProgressHandle = null)
            {
                _writer = writer;
                _progress = progress;
                _progressHandle = CreateTask(_progress, parentProgressHandle);
            }

            /// <summary>
            /// No progress sink gives no task; with a parent handle the task is a child, otherwise
            /// a user-initiated root task.
            /// </summary>
            private static ProgressHandle? CreateTask(IHierarchicalProgress progress,
                ProgressHandle? parentProgressHandle)
            {
                if (progress == null)
                    return null;

                return parentProgressHandle.HasValue
                    ? progress.AddChildTask(nameof(FindReferencesProgress), parentProgressHandle.Value)
                    : progress.AddRootTask(nameof(FindReferencesProgress), TaskInitiator.User);
            }

            public CancellationToken CancellationToken
            {
                // With no task the default token is returned, which is never cancelled.
                get { lock (_progressUpdateLock) return _progressHandle?.CancellationToken ?? default; }
            }

            public void OnStarted()
            {
            }

            /// <summary>
            /// TryComplete returns false on a repeated call; the lock and null check make
            /// FinishTask run at most once.
            /// </summary>
            public void OnCompleted()
            {
                _writer.TryComplete();

                lock (_progressUpdateLock)
                {
                    if (!_progressHandle.HasValue) return;

                    _progress?.FinishTask(_progressHandle.Value);
                    _progressHandle = null;
                }
            }

            public void OnFindInDocumentStarted(Document document)
            {
            }

            public void OnFindInDocumentCompleted(Document document)
            {
            }

            public void OnDefinitionFound(ISymbol symbol)
            {
            }

            public void OnReferenceFound(ISymbol symbol, ReferenceLocation location)
            {
                // After completion TryWrite returns false, so locations reported late are silently
                // discarded.
                _writer.TryWrite(location);
            }

            public void ReportProgress(int current, int maximum)
            {
                // Updates stop once OnCompleted has cleared the handle.
                lock (_progressUpdateLock)
                {
                    if (_progress != null && _progressHandle.HasValue)
                        _progress.UpdateTask(_progressHandle.Value, current, maximum);
                }
            }
        }

        /// <summary>
        /// Equality needs both the symbol id and the solution to be equal.
        /// </summary>
        private readonly struct CacheKey : IEquatable<CacheKey>
        {
            private readonly RoslynSymbolId _roslynSymbolId;
            private readonly Solution _solution;

            public CacheKey(ISymbol symbol, Solution solution)
            {
                _roslynSymbolId = RoslynSymbolHelper.CreateSymbolId(symbol);
                _solution = solution;
            }

            public override string ToString()
            {
                // The solution is shown by hash code only, so distinct solutions may print alike.
                return $"{_roslynSymbolId} in solution {_solution.GetHashCode()}";
            }

            public bool Equals(CacheKey other)
            {
                return Equals(_roslynSymbolId, other._roslynSymbolId) && Equals(_solution, other._solution);
            }

            public override bool Equals(object obj)
            {
                return obj is CacheKey key && Equals(key);
            }

            public override int GetHashCode()
            {
                unchecked
                {
                    // Null fields, as in a default struct, contribute zero instead of throwing.
                    return ((_roslynSymbolId != null ? _roslynSymbolId.GetHashCode() : 0) * 397) ^ (_solution != null ? _solution.GetHashCode() : 0);
                }
            }

            public static bool operator ==(CacheKey left, CacheKey right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(CacheKey left, CacheKey right)
            {
                return !left.Equals(right);
            }
        }
    }
}
