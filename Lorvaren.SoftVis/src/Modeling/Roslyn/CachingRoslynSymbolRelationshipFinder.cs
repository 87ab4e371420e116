/*
 * Wraps a relationship finder task provider so that each lookup, keyed by symbol id, solution and
 * relationship type, goes through a concurrent async cache whose size can be capped by an optional
 * item count. The public async stream starts one cached lookup per requested type, then yields
 * each list's items as its task finishes, so output order follows completion rather than type
 * order. Supported-type queries go straight to the provider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.Util;
using Lorvaren.Util.Caching;
using JetBrains.Annotations;

namespace Lorvaren.SoftVis.Modeling.Roslyn
{
    /// <summary>
    /// Responsible for finding a symbol's relationships with other symbols.
    /// It is a caching decorator.
    /// </summary>
    public sealed class CachingRoslynSymbolRelationshipFinder
    {
        [NotNull] private readonly RoslynSymbolRelationshipFinderTaskProvider _taskProvider;
        [NotNull] private readonly ConcurrentAsyncCache<List<RoslynSymbolRelationship>> _resultCache;
        /// <summary>
        /// A cached list is reused only when symbol id, solution and type all compare equal under
        /// record member equality.
        /// </summary>
        private sealed record CacheKey(RoslynSymbolId RoslynSymbolId, Microsoft.CodeAnalysis.Solution Solution, DirectedRelationshipType DirectedRelationshipType);

        public CachingRoslynSymbolRelationshipFinder([NotNull] RoslynSymbolRelationshipFinderTaskProvider taskProvider,
            int? maxCachedItemCount = null)
        {
            _taskProvider = taskProvider;
            _resultCache = new ConcurrentAsyncCache<List<RoslynSymbolRelationship>>(maxCachedItemCount);
        }

        /// <summary>
        /// After clearing, the next request for any key runs its lookup again through the provider.
        /// </summary>
        public void ClearCache() => _resultCache.Clear();

        [NotNull, ItemNotNull]
        public IEnumerable<DirectedRelationshipType> GetSupportedRelationshipTypes([NotNull] RoslynSymbol roslynSymbol)
            => _taskProvider.GetSupportedRelationshipTypes(roslynSymbol);

        [NotNull, ItemNotNull]
        public IEnumerable<DirectedRelationshipType> GetSupportedRelationshipTypes([NotNull] RoslynSymbol roslynSymbol,
            TaskSpeed maxSpeed)
            => _taskProvider.GetSupportedRelationshipTypes(roslynSymbol, maxSpeed);

        /// <summary>
        /// Gets the relationships of a symbol, yielding them as each relationship type's lookup completes.
        /// </summary>
        /// <param name="roslynSymbol">The symbol whose relationship we are looking for.</param>
        /// <param name="solution">The solution that contains the symbol defined.</param>
        /// <param name="directedRelationshipType">The relationship type to look for. Null means all supported types.</param>
        [NotNull, ItemNotNull]
        public async IAsyncEnumerable<RoslynSymbolRelationship> GetRoslynSymbolRelationshipsAsync(
            [NotNull] RoslynSymbol roslynSymbol,
            [NotNull] Microsoft.CodeAnalysis.Solution solution,
            DirectedRelationshipType? directedRelationshipType = null,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // With a null type, one task is created per supported type. For example, three
            // supported types give three lookups started together rather than one after another.
            Task<List<RoslynSymbolRelationship>>[] parallelTasks = (directedRelationshipType != null
                ? new[] { directedRelationshipType.Value }.AsEnumerable()
                : GetSupportedRelationshipTypes(roslynSymbol))
                .Select(GetRelationshipTask).ToArray();

            // Each completed list is yielded in full before the next finished task is taken.
            await foreach (var relationships in parallelTasks.WhenEach(cancellationToken).ConfigureAwait(false))
                foreach (var relationship in relationships)
                    yield return relationship;

            // The key uses the symbol's Id rather than the symbol object. The factory gets the
            // cache's own token (ct), while the caller's token is passed to GetOrAddAsync.
            [NotNull, ItemNotNull]
            async Task<List<RoslynSymbolRelationship>> GetRelationshipTask(DirectedRelationshipType relationshipType)
                => await _resultCache.GetOrAddAsync(new CacheKey(roslynSymbol.Id, solution, relationshipType),
                    ct => GetRoslynSymbolRelationshipsAsync(roslynSymbol, solution, relationshipType, ct),
                    cancellationToken).ConfigureAwait(false);
        }

        [NotNull, ItemNotNull]
        private async Task<List<RoslynSymbolRelationship>> GetRoslynSymbolRelationshipsAsync(
            [NotNull] RoslynSymbol roslynSymbol,
            [NotNull] Microsoft.CodeAnalysis.Solution solution,
            DirectedRelationshipType relationshipType,
            CancellationToken cancellationToken = default)
        {
            // Checks cancellation before asking the provider for a task.
            cancellationToken.ThrowIfCancellationRequested();

            // A null task means the provider does not support this type. An explicitly requested,
            // unsupported type therefore fails here, inside the awaited lookup task.
            var relationshipFinderTaskSpecification =
                _taskProvider.TryGetRelationshipFinderTask(roslynSymbol, solution, relationshipType, cancellationToken)
                ?? throw new InvalidOperationException($"{roslynSymbol} does not support getting relationships by {relationshipType}.");

            // Collects the whole stream into a list, so the cached value can be enumerated again
            // by later callers.
            return await relationshipFinderTaskSpecification.AsyncEnumerableFunc()
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
