using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Graphs;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.Util;
using Lorvaren.Util.Logging;
using Lorvaren.Util.TaskMonitoring;
using JetBrains.Annotations;
using Microsoft.CodeAnalysis;
using Serilog.Events;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Updates an existing Roslyn model, keeping the model consistent with the solution.
    /// </summary>
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    public sealed class RoslynModelUpdater : IRoslynModelUpdater
    {
        /// <summary>
        /// Symbol and relationship changes and the search states are written here. The model state
        /// passed to each call is only read.
        /// </summary>
        private readonly IRoslynModelEntity _roslynModelEntity;
        private readonly IRoslynRelationshipFinder _roslynRelationshipFinder;
        private readonly IRoslynSymbolFactory _roslynSymbolFactory;
        private readonly ITaskMonitor _taskMonitor;

        public RoslynModelUpdater(
            IRoslynModelEntity roslynModelEntity,
            IRoslynRelationshipFinder roslynRelationshipFinder,
            IRoslynSymbolFactory roslynSymbolFactory,
            ITaskMonitor taskMonitor = null)
        {
            _roslynModelEntity = roslynModelEntity;
            _roslynRelationshipFinder = roslynRelationshipFinder;
            _roslynSymbolFactory = roslynSymbolFactory;
            // The task monitor is optional. Every use below goes through ?., so a null monitor
            // just turns off progress reporting and cancellation from the monitor.
            _taskMonitor = taskMonitor;
        }

        /// <summary>
        /// Updates all model nodes. Updates their relationships too.
        /// </summary>
        /// <param name="solution">The latest version of the solution.</param>
        /// <param name="modelState">The model data.</param>
        /// <param name="cancellationToken">For cancelling the operation.</param>
        public async Task UpdateModelAsync(Solution solution,
            IRoslynModelState modelState, CancellationToken cancellationToken = default)
        {
            var modelNodeIds = modelState.Nodes.Select(i => i.Id).ToList();
            await UpdateModelNodesAsync(modelNodeIds, solution, modelState, false, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Updates nodes identified by their ids. Updates their relationships too.
        /// </summary>
        /// <param name="nodeIds">Identifies the model nodes to update.</param>
        /// <param name="solution">The latest version of the solution.</param>
        /// <param name="modelState">The model data.</param>
        /// <param name="updateRelatedNodesToo">If true then the involved nodes' directly connected nodes are included in the update.</param>
        /// <param name="cancellationToken">For cancelling the operation.</param>
        public async Task UpdateModelNodesAsync(IReadOnlyCollection<ModelNodeId> nodeIds, Solution solution,
            IRoslynModelState modelState, bool updateRelatedNodesToo = true, CancellationToken cancellationToken = default)
        {
            // This holds only the requested ids, never the related ones added below. The
            // relationship loop uses it to skip relationships that touch no requested node.
            var updatedModelNodeIds = nodeIds.ToHashSet();

            // Distinct prevents updating a shared neighbour twice. For example, if A and B both
            // link to C, C would otherwise appear twice. Without related nodes, the input passes
            // through as is and duplicates are kept.
            var nodeIdsToUpdate = updateRelatedNodesToo
                ? nodeIds.Concat(GetRelatedNodeIds(nodeIds, modelState)).Distinct().ToList()
                : nodeIds;

            (MonitoredTaskId? monitoredTaskId, var cancellationTokenForMonitoredTask)
                = TaskMonitorHelper.TryAddTask(_taskMonitor, nameof(RoslynModelUpdater), nodeIdsToUpdate.Count);
            try
            {
                // Either the caller's token or the monitor's token stops all node updates. The
                // linked source is disposed once the try block ends.
                using var combinedCancellationTokenSource
                    = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, cancellationTokenForMonitoredTask);
                var combinedCancellationToken = combinedCancellationTokenSource.Token;
                // Cancellation is checked before any node is marked Searching.
                combinedCancellationToken.ThrowIfCancellationRequested();

                // The lambdas below run concurrently, so the counter is only advanced with
                // Interlocked. A node without a stored symbol still counts as completed. For
                // example, 10 ids report 1 to 10 in completion order.
                int completedItemCount = 0;
                // All nodes are updated at once. If one fails, WhenAll still waits for the rest
                // before rethrowing, and the finally block still finishes the monitored task.
                await Task.WhenAll(nodeIdsToUpdate
                    .Select(async nodeId =>
                    {
                        await UpdateModelNodeAsync(nodeId, updatedModelNodeIds, solution, modelState, combinedCancellationToken)
                            .ConfigureAwait(false);
                        int completedItemCountAfterThisIteration = Interlocked.Increment(ref completedItemCount);
                        // monitoredTaskId.Value is read only when a monitor exists, because ?.
                        // skips evaluating the arguments when the monitor is null.
                        _taskMonitor?.UpdateTask(monitoredTaskId.Value, completedItemCountAfterThisIteration);
                    })).ConfigureAwait(false);
            }
            finally
            {
                _taskMonitor?.FinishTask(monitoredTaskId.Value);
            }
        }

        /// <summary>
        /// The same related node can come from several inputs, so this sequence may contain
        /// duplicates.
        /// </summary>
        private static IEnumerable<ModelNodeId> GetRelatedNodeIds(IEnumerable<ModelNodeId> modelNodeIds, IModelState modelState)
        {
            return modelNodeIds
                .SelectMany(i => modelState.GetRelatedNodes(i, null, false))
                .Select(i => i.Id);
        }

        /// <summary>
        /// A node without a stored Roslyn symbol is skipped without any search state. Otherwise the
        /// symbol's state goes from Searching to Finished, or to Aborted on any exception,
        /// including cancellation. All states are keyed by the old symbol's id.
        /// </summary>
        private async Task UpdateModelNodeAsync(ModelNodeId modelNodeId, ISet<ModelNodeId> updatedModelNodeIds, Solution solution,
            IRoslynModelState modelState, CancellationToken cancellationToken = default)
        {
            var roslynSymbolOptional = modelState.TryGetRoslynSymbolByModelNodeId(modelNodeId);
            if (!roslynSymbolOptional.HasValue)
                return;

            var oldRoslynSymbol = roslynSymbolOptional.Value;
            SetSearchState(oldRoslynSymbol, SearchState.Searching, modelNodeId);

            var finished = false;
            try
            {
                // A removed symbol still ends as Finished. Only its relationship refresh is
                // skipped.
                var newRoslynSymbolOptional = await UpdateRoslynSymbolAsync(oldRoslynSymbol, solution, cancellationToken).ConfigureAwait(false);

                // If symbol has not been removed then update its related relationships.
                if (newRoslynSymbolOptional.HasValue)
                    await UpdateRelationshipsAsync(modelNodeId, updatedModelNodeIds, newRoslynSymbolOptional.Value, solution, modelState, cancellationToken).ConfigureAwait(false);

                SetSearchState(oldRoslynSymbol, SearchState.Finished, modelNodeId);
                finished = true;
            }
            finally
            {
                if (!finished)
                    SetSearchState(oldRoslynSymbol, SearchState.Aborted, modelNodeId);
            }
        }

        /// <summary>
        /// Finds the counterpart of the given symbol in the updated solution.
        /// If the symbol has been changed then the model referenced information is updated.
        /// If it has been deleted then the symbol is removed from the model.
        /// </summary>
        /// <param name="oldRoslynSymbol">The symbol to find the counterpart for.</param>
        /// <param name="solution">The updated solution.</param>
        /// <param name="cancellationToken">For cancelling the operation.</param>
        /// <returns>The corresponding Roslyn symbol if one was found, otherwise nothing.</returns>
        private async Task<Maybe<RoslynSymbol>> UpdateRoslynSymbolAsync(RoslynSymbol oldRoslynSymbol,
            Solution solution, CancellationToken cancellationToken)
        {
            // Complete is reached only when a counterpart is found. Removal and exceptions both
            // end the timed operation without it.
            using (var operation = OperationEx.Begin(LogEventLevel.Verbose, nameof(UpdateRoslynSymbolAsync)))
            {
                cancellationToken.ThrowIfCancellationRequested();

                var newRoslynSymbolOptional = await oldRoslynSymbol.TryFindInSolutionAsync(solution, _roslynSymbolFactory, cancellationToken)
                    .ConfigureAwait(false);

                if (!newRoslynSymbolOptional.HasValue)
                {
                    // Removal is keyed by the old symbol's id, the one stored in the model.
                    _roslynModelEntity.TryRemoveRoslynSymbol(oldRoslynSymbol.Id);
                    return Maybe<RoslynSymbol>.Nothing;
                }

                var newRoslynSymbol = newRoslynSymbolOptional.Value;

                // If it is a changed symbol then we must update our model's information to reflect that.
                if (newRoslynSymbol != oldRoslynSymbol)
                    _roslynModelEntity.TryAddOrUpdateRoslynSymbol(newRoslynSymbol);

                operation.Complete();
                return newRoslynSymbolOptional;
            }
        }

        private async Task UpdateRelationshipsAsync(ModelNodeId modelNodeId, ISet<ModelNodeId> updatedModelNodeIds, RoslynSymbol newRoslynSymbol,
            Solution solution, IRoslynModelState modelState, CancellationToken cancellationToken)
        {
            // The symbol relationships that are affected by the symbol update.
            var roslynRelationshipsBeforeUpdate = modelState.TryGetRoslynRelationshipsByDiscoveringModelNodeId(modelNodeId);
            // The "before" set is looked up by the discovering node, while the "after" set is
            // searched from the new symbol.
            var roslynRelationshipsAfterUpdate = await GetAllRoslynRelationshipsAsync(modelNodeId, newRoslynSymbol, solution, cancellationToken)
                .ConfigureAwait(false);

            // First, remove no-longer available relationships.
            var toBeRemovedRelationships = roslynRelationshipsBeforeUpdate.Except(roslynRelationshipsAfterUpdate, IdBasedRoslynRelationshipEqualityComparer.Instance);
            foreach (var roslynRelationship in toBeRemovedRelationships)
            {
                // Direction is taken relative to the updated symbol: Out when it is the source. A
                // relationship that yields no direction for it is left in the model.
                var directionOptional = roslynRelationship.GetEdgeDirection(newRoslynSymbol)?.Opposite();
                if (directionOptional.HasValue)
                    _roslynModelEntity.TryRemoveRoslynRelationship(roslynRelationship.Id, directionOptional.Value);
            }

            // Add/update existing relationships.
            foreach (var roslynRelationship in roslynRelationshipsAfterUpdate)
            {
                // Relationships never add nodes. Any relationship whose source or target has no
                // model node is ignored.
                var sourceModelNodeIdOptional = modelState.TryGetModelNodeIdByRoslynSymbolId(roslynRelationship.SourceSymbol.Id);
                if (!sourceModelNodeIdOptional.HasValue) continue;

                var targetModelNodeIdOptional = modelState.TryGetModelNodeIdByRoslynSymbolId(roslynRelationship.TargetSymbol.Id);
                if (!targetModelNodeIdOptional.HasValue) continue;

                var sourceWasUpdated = updatedModelNodeIds.Contains(sourceModelNodeIdOptional.Value);
                var targetWasUpdated = updatedModelNodeIds.Contains(targetModelNodeIdOptional.Value);
                // Used when related nodes were pulled in. For example, if requested A brings in
                // neighbour B, a relationship between B and some other unrequested node C is not
                // written.
                if (!sourceWasUpdated && !targetWasUpdated) continue;

                // If the relationship still exists then we must update its direction.
                var directionOptional = roslynRelationship.GetEdgeDirection(newRoslynSymbol)?.Opposite();
                if (directionOptional.HasValue)
                    _roslynModelEntity.TryAddOrUpdateRoslynRelationship(roslynRelationship, directionOptional.Value);
            }
        }

        private async Task<IReadOnlyCollection<RoslynRelationship>> GetAllRoslynRelationshipsAsync(ModelNodeId modelNodeId,
            RoslynSymbol roslynSymbol, Solution solution, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // One search runs per supported relationship type, all concurrently. WhenAll keeps the
            // results in type order before they are flattened.
            return (await Task.WhenAll(_roslynRelationshipFinder.GetSupportedRelationshipTypes(roslynSymbol)
                .Select(async relationshipType => await GetRoslynRelationshipsAsync(modelNodeId, roslynSymbol, solution, relationshipType, cancellationToken)
                    .ConfigureAwait(false)))
                .ConfigureAwait(false))
                .SelectMany(i => i)
                .ToList();
        }

        private async Task<List<RoslynRelationship>> GetRoslynRelationshipsAsync(ModelNodeId modelNodeId,
            RoslynSymbol roslynSymbol, Solution solution,
            DirectedRelationshipType relationshipType, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // Each relationship type has its own search state, separate from the symbol's state,
            // with the same Finished and Aborted rules.
            SetSearchState(roslynSymbol.Id, relationshipType, SearchState.Searching, modelNodeId);

            var finished = false;
            List<RoslynRelationship> result;
            try
            {
                result = await _roslynRelationshipFinder.GetRelationshipsAsync(roslynSymbol, solution, relationshipType, cancellationToken)
                    .Where(i => IsDirectRelationshipOfRoslynSymbolId(i, roslynSymbol))
                    .ToListAsync(cancellationToken)
                    .ConfigureAwait(false);

                SetSearchState(roslynSymbol.Id, relationshipType, SearchState.Finished, modelNodeId);
                finished = true;
            }
            finally
            {
                if (!finished)
                    SetSearchState(roslynSymbol.Id, relationshipType, SearchState.Aborted, modelNodeId);
            }

            return result;
        }

        // Symbol factories might return symbols that are not exactly this one but are in the same relationship with it
        // (e.g. when looking for members in a base class the derived class' overridden members referencing the symbol might be returned).
        // In such cases we do not want to process the returned relationship because the relationship's direction would be wrong.
        private static bool IsDirectRelationshipOfRoslynSymbolId(RoslynRelationship roslynRelationship, RoslynSymbol roslynSymbol)
        {
            // The comparison is id-based, so a changed instance of the same symbol still counts as
            // a direct end.
            return IdBasedRoslynSymbolEqualityComparer.Instance.Equals(roslynRelationship.SourceSymbol, roslynSymbol)
                   || IdBasedRoslynSymbolEqualityComparer.Instance.Equals(roslynRelationship.TargetSymbol, roslynSymbol);
        }

        private void SetSearchState(RoslynSymbol roslynSymbol, SearchState searchState, ModelNodeId associatedModelNodeId)
        {
            _roslynModelEntity.SetRoslynSymbolSearchState(roslynSymbol.Id, searchState, associatedModelNodeId);
        }

        private void SetSearchState(RoslynSymbolId roslynSymbolId, DirectedRelationshipType directedRelationshipType,
            SearchState searchState, ModelNodeId associatedModelNodeId)
        {
            _roslynModelEntity.SetRelatedSymbolSearchState(roslynSymbolId, directedRelationshipType, searchState, associatedModelNodeId);
        }
    }
}
