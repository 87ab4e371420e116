/*
 * Drives model discovery through the injected discovery service and streams the results as async
 * enumerables, so work happens only as the caller enumerates. Per-seed discovery gathers every
 * relationship found for a seed into one result, and the fast and slow entry points differ only in
 * the speed cap they pass. Hierarchy discovery walks one relationship type at a time, depth-first
 * from a seed. A single visited set is shared across all types and recursion levels, so each
 * symbol is yielded at most once and cycles end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.Util.TaskMonitoring;

namespace Lorvaren.SoftVis.Modeling.Roslyn.Discovery
{
    /// <summary>
    /// Extends the model with new elements and relationships.
    /// </summary>
    /// <remarks>
    /// Implements the discovery (model extension) algorithm.
    /// </remarks>
    public sealed class ModelExtensionService : IModelExtensionService
    {
        private IModelDiscoveryService _modelDiscoveryService;

        public ModelExtensionService(IModelDiscoveryService modelDiscoveryService)
        {
            _modelDiscoveryService = modelDiscoveryService;
        }

        /// <summary>
        /// Passes TaskSpeed.Fast as the maximum speed.
        /// </summary>
        public IAsyncEnumerable<DiscoveryResult> DiscoverFastAsync(IReadOnlyCollection<RoslynSymbol> seeds, TaskPriority priority, CancellationToken cancellationToken) =>
            DiscoverAsync(seeds, TaskSpeed.Fast, priority, cancellationToken);

        /// <summary>
        /// Passes null as the maximum speed, where the fast variant passes TaskSpeed.Fast.
        /// </summary>
        public IAsyncEnumerable<DiscoveryResult> DiscoverSlowAsync(IReadOnlyCollection<RoslynSymbol> seeds, TaskPriority priority, CancellationToken cancellationToken) =>
            DiscoverAsync(seeds, null, priority, cancellationToken);

        private async IAsyncEnumerable<DiscoveryResult> DiscoverAsync(IReadOnlyCollection<RoslynSymbol> seeds,
            TaskSpeed? maxSpeed, TaskPriority priority, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
        {
            foreach (RoslynSymbol seed in seeds)
            {
                cancellationToken.ThrowIfCancellationRequested();
                var relationships = new List<RoslynSymbolRelationship>();
                // A null relationship type is passed here, so no type filter is given.
                // Relationships are buffered so each seed produces exactly one result after its
                // enumeration finishes.
                await foreach (RoslynSymbolRelationship r in _modelDiscoveryService.ExtendModelAsync(seed, null, maxSpeed, priority, cancellationToken))
                    relationships.Add(r);

                yield return new DiscoveryResult(seed, relationships);
            }
        }

        /// <summary>
        /// Returns the seed symbol and all symbols reachable from it through the given hierarchy relationship types.
        /// </summary>
        public async IAsyncEnumerable<RoslynSymbol> DiscoverHierarchySymbolsAsync(RoslynSymbol seedSymbol, 
            IReadOnlyCollection<DirectedRelationshipType> hierarchyRelationshipTypes, TaskPriority priority,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // A set of symbols visited earlier. Used to avoid walking the same part of the graph multiple times.
            var visited = new HashSet<RoslynSymbolId> {seedSymbol.Id};

            // The seed is yielded first, even if it has no related symbols.
            yield return seedSymbol;

            // Because visited is shared, a symbol reached through an earlier type is neither
            // yielded nor walked again for a later type.
            foreach (DirectedRelationshipType hierarchyRelationshipType in hierarchyRelationshipTypes)
                await foreach (RoslynSymbol subSeedSymbol in WalkHierarchyAsync(seedSymbol, hierarchyRelationshipType, visited, priority, cancellationToken))
                    yield return subSeedSymbol;
        }

        private async IAsyncEnumerable<RoslynSymbol> WalkHierarchyAsync(RoslynSymbol symbol, 
            DirectedRelationshipType relationshipType, HashSet<RoslynSymbolId> visited, TaskPriority priority,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // This is slow so it needs to be run in a task.
            cancellationToken.ThrowIfCancellationRequested();
            // ToListAsync materializes all of this symbol's relationships before any are yielded
            // or recursed into.
            var relationships = await Task.Run(() => _modelDiscoveryService.ExtendModelAsync(symbol, relationshipType, null, priority, cancellationToken).ToListAsync(cancellationToken).AsTask(), cancellationToken).ConfigureAwait(false);

            foreach (RoslynSymbolRelationship relationship in relationships)
            {
                // Given the current symbol's id, this returns the symbol at the relationship's
                // other end.
                var relatedSymbol = relationship.GetRelatedSymbol(symbol.Id);
                // HashSet.Add returns false for an id already seen, which skips duplicates and
                // stops cycles.
                if (!visited.Add(relatedSymbol.Id))
                    continue;

                yield return relatedSymbol;

                // Depth-first: with A→B, B→C and A→D, walking A yields B, C, then D.
                await foreach (RoslynSymbol subSymbol in WalkHierarchyAsync(relatedSymbol, relationshipType, visited, priority, cancellationToken))
                    yield return subSymbol;
            }
        }
    }
}
