using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.Util;
using Lorvaren.Util.TaskMonitoring;
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Provides an API for extending a model with nodes that are related to a given node via a Roslyn symbol.
    /// </summary>
    public sealed class RoslynBasedModelExtender : IRoslynBasedModelExtender
    {
        private readonly IRoslynBasedModelEntity _roslynBasedModelEntity;
        private readonly IRoslynRelationshipFinder _roslynRelationshipFinder;
        private readonly ITaskMonitor _taskMonitor;

        public RoslynBasedModelExtender(
            IRoslynBasedModelEntity roslynBasedModelEntity,
            IRoslynRelationshipFinder roslynRelationshipFinder,
            ITaskMonitor taskMonitor = null)
        {
            _roslynBasedModelEntity = roslynBasedModelEntity;
            _roslynRelationshipFinder = roslynRelationshipFinder;
            _taskMonitor = taskMonitor;
        }

        /// <summary>
        /// Adds the roslyn-related nodes of each model node given by the parameter.
        /// </summary>
        /// <param name="nodeIds">A list of model node ids.</param>
        /// <param name="modelState">The model state.</param>
        /// <param name="solution">The solution in which the search is performed.</param>
        /// <param name="cancellationToken">Can be used for canceling the async task.</param>
        public async Task ExtendModelNodesWithRelatedNodesAsync(
            IReadOnlyCollection<ModelNodeId> nodeIds,
            IRoslynBasedModelState modelState,
            Solution solution,
            CancellationToken cancellationToken = default)
        {
            var (monitoredTaskId, combinedCancellationToken) = _taskMonitor.TryAddTask(nameof(RoslynBasedModelExtender), nodeIds.Count);

            try
            {
                // Linking makes the work stop when either the caller's token or the monitor's
                // token is cancelled; the linked source is disposed when the try block ends.
                using var combinedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, combinedCancellationToken);
                combinedCancellationToken = combinedCancellationTokenSource.Token;
                // Checks for cancellation before any node is started, so an already cancelled
                // request adds nothing to the model.
                combinedCancellationToken.ThrowIfCancellationRequested();
                var completedItemCount = 0;
                // Nodes are extended concurrently, so the completed count may reach the monitor in
                // a different order than the nodes were given; the count itself always rises by
                // one per finished node.
                await Task.WhenAll(nodeIds.Select(async nodeId =>
                {
                    // The relationships are drained only so that every one is added to the model;
                    // the list itself is discarded.
                    await ExtendModelNodeWithRelatedNodesAsync(nodeId, modelState, solution, cancellationToken: combinedCancellationToken).ToListAsync(combinedCancellationToken).ConfigureAwait(false);
                    // Interlocked keeps the shared counter exact across concurrent lambdas; e.g.
                    // with three nodes the monitor receives 1, 2 and 3 in some order of
                    // completion.
                    var captureCompletedItemCount = Interlocked.Increment(ref completedItemCount);
                    _taskMonitor?.UpdateTask(monitoredTaskId.Value, captureCompletedItemCount);
                })).ConfigureAwait(false);
            }
            finally
            {
                // Runs on success, failure and cancellation alike, so the monitored task is always
                // closed once it was added.
                _taskMonitor?.FinishTask(monitoredTaskId.Value);
            }
        }

        /// <summary>
        /// Extends the model with nodes that are related to the given node.
        /// </summary>
        /// <param name="nodeId">The related nodes will be added near this node.</param>
        /// <param name="modelState">The model state.</param>
        /// <param name="solution">The solution in which the search is performed.</param>
        ///<param name="cancellationToken">Can be used for canceling the async task.</param>
        public IAsyncEnumerable<RoslynRelationship> ExtendModelNodeWithRelatedNodesAsync(
            ModelNodeId nodeId, IRoslynBasedModelState modelState, Solution solution,
            DirectedRelationshipType? directedRelationshipType = null, CancellationToken cancellationToken = default)
        {
            var roslynSymbolMaybe = modelState.TryGetRoslynSymbolByModelNodeId(nodeId);

            // A node with no Roslyn symbol yields an empty sequence instead of throwing, so a
            // mixed selection can still be extended.
            if (!roslynSymbolMaybe.HasValue)
                return AsyncEnumerable.Empty<RoslynRelationship>();

            var roslynSymbol = roslynSymbolMaybe.Value;
            return ExtendModelWithRelatedNodesAsync(roslynSymbol, solution, directedRelationshipType, cancellationToken);
        }

        /// <summary>
        /// Extends the model with nodes that are related to the node representing the given Roslyn symbol id.
        /// </summary>
        /// <param name="roslynSymbol">The node of this symbol to extend.</param>
        /// <param name="solution">The solution in which the search is performed.</param>
        ///<param name="cancellationToken">Can be used for canceling the async task.</param>
        private async IAsyncEnumerable<RoslynRelationship> ExtendModelWithRelatedNodesAsync(
            RoslynSymbol roslynSymbol, Solution solution,
            DirectedRelationshipType? directedRelationshipType = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            // A given relationship type restricts the search to that type alone; otherwise every
            // type the finder supports for this symbol is searched.
            var relationshipTypes = directedRelationshipType.HasValue
                ? new HashSet<DirectedRelationshipType> {directedRelationshipType.Value}
                : _roslynRelationshipFinder.GetSupportedRelationshipTypes(roslynSymbol).ToHashSet();

            // One sequence per relationship type, so the types can be searched concurrently.
            var allConcurrentAsyncEnumerables = relationshipTypes.Select(i => ExtendModelWithRelatedNodesForDirectedRelationshipTypeAsync(roslynSymbol, solution, i, cancellationToken)).ToArray();

            // Merge interleaves the per-type results as they arrive, so results are not grouped by
            // relationship type.
            await using var asyncEnumerator = allConcurrentAsyncEnumerables.Merge(cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false);
            while (await asyncEnumerator.MoveNextAsync().ConfigureAwait(false))
            {
                yield return asyncEnumerator.Current;
            }
        }

        private async IAsyncEnumerable<RoslynRelationship> ExtendModelWithRelatedNodesForDirectedRelationshipTypeAsync(
            RoslynSymbol roslynSymbol, Solution solution, DirectedRelationshipType relationshipType, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            // Checks cancellation before the finder is asked for relationships of this type.
            cancellationToken.ThrowIfCancellationRequested();

            var relationshipsAsyncEnumerable =
                _roslynRelationshipFinder.GetRelationshipsAsync(roslynSymbol, solution, relationshipType, cancellationToken);

            await using var asyncEnumerator = relationshipsAsyncEnumerable.WithCancellation(cancellationToken).ConfigureAwait(false);
            while (await asyncEnumerator.MoveNextAsync().ConfigureAwait(false))
            {
                var nextItem = asyncEnumerator.Current;

                var addResult = AddRoslynRelationshipToModel(nextItem);
                // A relationship is yielded only after it was added to the model; one that could
                // not be added is skipped without stopping the search.
                if (!addResult.HasValue)
                    continue;

                yield return nextItem;
            }
        }

        /// <summary>
        /// The related symbol's node is added or updated first, so the relationship never refers to
        /// a node that is absent from the model.
        /// </summary>
        private Maybe<ModelRelationshipId> AddRoslynRelationshipToModel(RoslynRelationship roslynRelationship)
        {
            var relatedSymbol = roslynRelationship.RelatedSymbol;
            // If the related node cannot be added, the relationship is not added either.
            if (!_roslynBasedModelEntity.TryAddOrUpdateRoslynSymbol(relatedSymbol).HasValue)
                return Maybe<ModelRelationshipId>.Nothing;

            return _roslynBasedModelEntity.TryAddOrUpdateRoslynRelationship(roslynRelationship);
        }
    }
}
