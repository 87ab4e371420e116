using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;
using Lorvaren.Util.TaskMonitoring;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Updates the model nodes of the given diagram nodes (and their related nodes) with the model updater. A diagram
    /// node that no model node backs yet (e.g. one loaded from a file) gets the symbols of its ids added to the model
    /// and is mapped to their model nodes; a node whose symbols are gone stays unmapped.
    /// </summary>
    public sealed class DiagramBackingModelUpdater : IDiagramBackingModelUpdater
    {
        private readonly IRoslynModelEntity _roslynModelEntity;
        private readonly IModelBasedDiagramEntity _diagramEntity;
        private readonly IRoslynModelUpdater _roslynModelUpdater;
        private readonly IRoslynSymbolFinder _roslynSymbolFinder;
        private readonly ITaskMonitor _taskMonitor;

        public DiagramBackingModelUpdater(IRoslynModelEntity roslynModelEntity, IModelBasedDiagramEntity diagramEntity,
            IRoslynModelUpdater roslynModelUpdater, IRoslynSymbolFinder roslynSymbolFinder, ITaskMonitor taskMonitor = null)
        {
            _roslynModelEntity = roslynModelEntity;
            _diagramEntity = diagramEntity;
            _roslynModelUpdater = roslynModelUpdater;
            _roslynSymbolFinder = roslynSymbolFinder;
            _taskMonitor = taskMonitor;
        }

        public async Task UpdateNodesAsync(IReadOnlyCollection<DiagramNodeId> diagramNodeIds, IRoslynModelBasedDiagramState diagramState, Solution solution)
        {
            var modelNodeIds = new List<ModelNodeId>();

            foreach (var diagramNodeId in diagramNodeIds)
            {
                var backingModelNodeIds = diagramState.GetModelNodeIds(diagramNodeId).ToList();
                modelNodeIds.AddRange(backingModelNodeIds.Any()
                    ? backingModelNodeIds
                    : await LinkNodeToModelAsync(diagramNodeId, diagramState, solution, CancellationToken.None).ConfigureAwait(false));
            }

            await _roslynModelUpdater.UpdateModelNodesAsync(modelNodeIds, solution, _roslynModelEntity.CurrentState).ConfigureAwait(false);
        }

        /// <summary>
        /// Maps each node of the diagram to the model nodes of its symbols, and each connector to the model
        /// relationship that it shows where the model holds one. Counted in nodes in the task monitor, which can
        /// cancel it.
        /// </summary>
        public async Task LinkToModelAsync(IRoslynModelBasedDiagramState diagramState, Solution solution)
        {
            var (monitoredTaskId, cancellationToken) = _taskMonitor.TryAddTask(nameof(LinkToModelAsync), diagramState.NodeCount);
            try
            {
                var linkedNodeCount = 0;
                foreach (var diagramNodeId in diagramState.NodeIds)
                {
                    await LinkNodeToModelAsync(diagramNodeId, diagramState, solution, cancellationToken).ConfigureAwait(false);
                    _taskMonitor?.UpdateTask(monitoredTaskId.Value, ++linkedNodeCount);
                }

                var modelState = _roslynModelEntity.CurrentState;
                _diagramEntity.Mutate(diagramEntity =>
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    diagramEntity.UpdateModel(modelState);
                    foreach (var relationship in modelState.Relationships)
                        modelState.TryGetRoslynRelationshipsByModelRelationshipId(relationship.Id)
                            .Select(i => diagramState.TryGetConnectorIdByRoslynRelationshipId(i.Id))
                            .FirstOrDefault(i => i.HasValue)
                            .IfHasValue(connectorId => diagramEntity.AddModelRelationshipToDiagramConnector(connectorId, relationship.Id));
                });
            }
            finally
            {
                _taskMonitor?.FinishTask(monitoredTaskId.Value);
            }
        }

        /// <summary>
        /// The diagram follows the model before the mapping, which holds only model nodes that its model holds.
        /// A cancelled linking maps nothing more, so no node of a diagram that has replaced this one is mapped.
        /// </summary>
        private async Task<IReadOnlyCollection<ModelNodeId>> LinkNodeToModelAsync(DiagramNodeId diagramNodeId,
            IRoslynModelBasedDiagramState diagramState, Solution solution, CancellationToken cancellationToken)
        {
            var modelNodeIds = await AddSymbolsToModelAsync(diagramState.TryGetNode(diagramNodeId).Select(i => i.Payload).ToValueOrDefault(),
                solution, cancellationToken).ConfigureAwait(false);

            _diagramEntity.Mutate(diagramEntity =>
            {
                cancellationToken.ThrowIfCancellationRequested();
                diagramEntity.UpdateModel(_roslynModelEntity.CurrentState);
                foreach (var modelNodeId in modelNodeIds)
                    diagramEntity.AddModelNodeToDiagramNode(diagramNodeId, modelNodeId);
            });

            return modelNodeIds;
        }

        private async Task<IReadOnlyCollection<ModelNodeId>> AddSymbolsToModelAsync(object diagramNodePayload, Solution solution,
            CancellationToken cancellationToken)
        {
            var modelNodeIds = new List<ModelNodeId>();
            if (!(diagramNodePayload is RoslynDiagramNodeDescriptor { SymbolIds: { } symbolIds }))
                return modelNodeIds;

            foreach (var symbolId in symbolIds)
            {
                var roslynSymbol = await _roslynSymbolFinder.TryGetRoslynSymbolByIdAsync(symbolId, solution, cancellationToken).ConfigureAwait(false);
                if (roslynSymbol.HasValue)
                    _roslynModelEntity.TryAddOrUpdateRoslynSymbol(roslynSymbol.Value).Match(modelNodeIds.Add);
            }

            return modelNodeIds;
        }
    }
}
