using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Graphs;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.Util;
using Lorvaren.Util.TaskMonitoring;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Extends a given model node with related nodes. Related nodes are discovered through Roslyn-based relationship.
    /// Initial relationship search is started from the Roslyn symbol associated with the given node.
    /// </summary>
    public sealed class RoslynModelExtender : IRoslynModelExtender
    {
        private readonly IRoslynModelEntity _roslynModelEntity;
        private readonly IRoslynRelationshipFinder _roslynRelationshipFinder;
        private readonly ITaskMonitor _taskMonitor;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="roslynModelEntity"></param>
        /// <param name="roslynRelationshipFinder"></param>
        /// <param name="taskMonitor">Monitors the long operations in this class.</param>
        public RoslynModelExtender(IRoslynModelEntity roslynModelEntity, IRoslynRelationshipFinder roslynRelationshipFinder,
            ITaskMonitor taskMonitor = null)
        {
            _roslynModelEntity = roslynModelEntity;
            _roslynRelationshipFinder = roslynRelationshipFinder;
            _taskMonitor = taskMonitor;
        }

        /// <summary>
        /// Extends the given model nodes with related nodes. 
        /// Related nodes are discovered through Roslyn-based relationship, 
        /// their relationship to the given node depends on the type of the discoved relationship.
        /// </summary>
        /// <param name="nodeIds"></param>
        /// <param name="modelState"></param>
        /// <param name="solution"></param>
        /// <param name="cancellationToken">Enables cancelling the execution.</param>
        /// <returns></returns>
        public async Task ExtendModelNodesWithRelatedNodesAsync(IReadOnlyCollection<ModelNodeId> nodeIds,
            IRoslynModelState modelState, Solution solution, CancellationToken cancellationToken = default)
        {
            // Progress is counted in nodes, so the task's total is the number of node ids.
            var (monitoredTaskId, taskCancellationToken) = _taskMonitor.TryAddTask(nameof(RoslynModelExtender), nodeIds.Count);

            try
            {
                // Linking the tokens lets either the caller or the task monitor cancel the work.
                // The source is disposed only after all node tasks have completed.
                using var combinedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, taskCancellationToken);
                var combinedCancellationToken = combinedCancellationTokenSource.Token;
                combinedCancellationToken.ThrowIfCancellationRequested();

                var completedItemCount = 0;

                await Task
                    .WhenAll(nodeIds.Select(async nodeId =>
                    {
                        // The sequence is drained only for its side effect of adding nodes and
                        // relationships to the model. The list is discarded.
                        await ExtendModelNodeWithRelatedNodesAsync(nodeId, modelState, solution, cancellationToken: combinedCancellationToken)
                            .ToListAsync(combinedCancellationToken)
                            .ConfigureAwait(false);

                        // Node tasks finish concurrently, so the count is incremented atomically.
                        // With 3 nodes, progress reports 1, 2 and 3 in completion order.
                        _taskMonitor?.UpdateTask(monitoredTaskId.Value, Interlocked.Increment(ref completedItemCount));
                    }))
                    .ConfigureAwait(false);
            }
            finally
            {
                // The monitored task is finished even when the work is cancelled or throws.
                _taskMonitor?.FinishTask(monitoredTaskId.Value);
            }
        }

        /// <summary>
        /// Extends the given model node with related nodes. 
        /// Related nodes are discovered through Roslyn-based relationship, 
        /// their relationship to the given node depends on the type of the discoved relationship.
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="modelState"></param>
        /// <param name="solution"></param>
        /// <param name="directedRelationshipType"></param>
        /// <param name="cancellationToken">Enables cancelling the execution.</param>
        /// <returns>The discovered relationships.</returns>
        public IAsyncEnumerable<RoslynRelationship> ExtendModelNodeWithRelatedNodesAsync(ModelNodeId nodeId,
            IRoslynModelState modelState, Solution solution, DirectedRelationshipType? directedRelationshipType = null,
            CancellationToken cancellationToken = default)
        {
            // A node with no Roslyn symbol yields an empty sequence, with no search and no search
            // state.
            var roslynSymbolMaybe = modelState.TryGetRoslynSymbolByModelNodeId(nodeId);
            if (!roslynSymbolMaybe.HasValue)
                return AsyncEnumerable.Empty<RoslynRelationship>();

            var roslynSymbol = roslynSymbolMaybe.Value;

            return ExtendModelWithRelatedNodesAsync(nodeId, roslynSymbol, solution, directedRelationshipType, cancellationToken);
        }

        private async IAsyncEnumerable<RoslynRelationship> ExtendModelWithRelatedNodesAsync(ModelNodeId nodeId,
            RoslynSymbol roslynSymbol, Solution solution, DirectedRelationshipType? directedRelationshipType = null,
            [EnumeratorCancellation]CancellationToken cancellationToken = default)
        {
            // When no type is given, every type the finder supports for this symbol is searched.
            // The set ensures each type is searched once.
            var relationshipTypes = directedRelationshipType == null
                ? _roslynRelationshipFinder.GetSupportedRelationshipTypes(roslynSymbol).ToHashSet()
                : new HashSet<DirectedRelationshipType>{directedRelationshipType.Value};

            var extensionEnumerables = relationshipTypes
                .Select(i => ExtendModelWithRelatedNodesForDirectedRelationshipTypeAsync(nodeId, roslynSymbol, solution, i, cancellationToken))
                .ToArray();

            // Merge runs the per-type searches side by side and yields relationships as each
            // search produces them, so results from different types arrive interleaved.
            var mergedExtensionEnumerable = extensionEnumerables.Merge(cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false);

            await foreach (var value in mergedExtensionEnumerable)
                yield return value;
        }

        private async IAsyncEnumerable<RoslynRelationship> ExtendModelWithRelatedNodesForDirectedRelationshipTypeAsync(
            ModelNodeId nodeId, RoslynSymbol roslynSymbol, Solution solution,
            DirectedRelationshipType relationshipType, [EnumeratorCancellation]CancellationToken cancellationToken)
        {
            // This check runs on the first MoveNextAsync, before any search state is written, so a
            // search cancelled before it starts records no state.
            cancellationToken.ThrowIfCancellationRequested();

            SetSearchState(roslynSymbol.Id, relationshipType, SearchState.Searching, nodeId);

            var isFinished = false;
            try
            {
                var extensionEnumerable = _roslynRelationshipFinder.GetRelationshipsAsync(roslynSymbol, solution, relationshipType, cancellationToken)
                    .WithCancellation(cancellationToken)
                    .ConfigureAwait(false);

                await foreach (var relationship in extensionEnumerable)
                {
                    var relationshipId = AddRoslynRelationshipToModel(relationship, relationshipType.Direction);
                    // If the symbol at the other end cannot be added, the relationship is neither
                    // added nor yielded to the caller.
                    if (!relationshipId.HasValue)
                        continue;

                    yield return relationship;
                }

                // Finished is recorded only after the finder's sequence is exhausted, not when the
                // last relationship is yielded.
                SetSearchState(roslynSymbol.Id, relationshipType, SearchState.Finished, nodeId);
                isFinished = true;
            }
            finally
            {
                // isFinished is set only after the search runs to the end, so an exception, a
                // cancellation or a consumer that stops enumerating early marks this search
                // Aborted instead of leaving it Searching.
                if (!isFinished)
                    SetSearchState(roslynSymbol.Id, relationshipType, SearchState.Aborted, nodeId);
            }
        }

        private Maybe<ModelRelationshipId> AddRoslynRelationshipToModel(RoslynRelationship roslynRelationship,
            EdgeDirection discoveryDirection)
        {
            // The symbol to add is the one in the discovery direction. For an outgoing search, that
            // is the relationship's target, the other end from the starting symbol.
            var relatedSymbol = roslynRelationship.GetRelatedSymbol(discoveryDirection);
            var modelNodeId = _roslynModelEntity.TryAddOrUpdateRoslynSymbol(relatedSymbol);
            if (!modelNodeId.HasValue)
                return Maybe<ModelRelationshipId>.Nothing;

            return _roslynModelEntity.TryAddOrUpdateRoslynRelationship(roslynRelationship, discoveryDirection);
        }

        private void SetSearchState(RoslynSymbolId roslynSymbolId, DirectedRelationshipType directedRelationshipType,
            SearchState searchState, ModelNodeId associatedModelNodeId)
        {
            _roslynModelEntity.SetRelatedSymbolSearchState(roslynSymbolId, directedRelationshipType, searchState, associatedModelNodeId);
        }
    }
}
