using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Updates the model nodes of the given diagram nodes (and their related nodes) with the model updater. A diagram
    /// node that no model node backs yet (e.g. one loaded from a file) gets the symbols of its ids added to the model.
    /// </summary>
    public sealed class DiagramBackingModelUpdater : IDiagramBackingModelUpdater
    {
        private readonly IRoslynModelEntity _roslynModelEntity;
        private readonly IRoslynModelUpdater _roslynModelUpdater;
        private readonly IRoslynSymbolFinder _roslynSymbolFinder;

        public DiagramBackingModelUpdater(IRoslynModelEntity roslynModelEntity, IRoslynModelUpdater roslynModelUpdater,
            IRoslynSymbolFinder roslynSymbolFinder)
        {
            _roslynModelEntity = roslynModelEntity;
            _roslynModelUpdater = roslynModelUpdater;
            _roslynSymbolFinder = roslynSymbolFinder;
        }

        public async Task UpdateNodesAsync(IReadOnlyCollection<DiagramNodeId> diagramNodeIds, IRoslynModelBasedDiagramState diagramState, Solution solution)
        {
            var modelNodeIds = new List<ModelNodeId>();

            foreach (var diagramNodeId in diagramNodeIds)
            {
                var backingModelNodeIds = diagramState.GetModelNodeIds(diagramNodeId).ToList();
                modelNodeIds.AddRange(backingModelNodeIds.Any()
                    ? backingModelNodeIds
                    : await AddSymbolsToModelAsync(diagramState.TryGetNode(diagramNodeId).Select(i => i.Payload).ToValueOrDefault(), solution).ConfigureAwait(false));
            }

            await _roslynModelUpdater.UpdateModelNodesAsync(modelNodeIds, solution, _roslynModelEntity.CurrentState).ConfigureAwait(false);
        }

        private async Task<IEnumerable<ModelNodeId>> AddSymbolsToModelAsync(object diagramNodePayload, Solution solution)
        {
            var modelNodeIds = new List<ModelNodeId>();
            if (!(diagramNodePayload is RoslynDiagramNodeDescriptor { SymbolIds: { } symbolIds }))
                return modelNodeIds;

            foreach (var symbolId in symbolIds)
            {
                var roslynSymbol = await _roslynSymbolFinder.TryGetRoslynSymbolByIdAsync(symbolId, solution).ConfigureAwait(false);
                if (roslynSymbol.HasValue)
                    _roslynModelEntity.TryAddOrUpdateRoslynSymbol(roslynSymbol.Value).Match(modelNodeIds.Add);
            }

            return modelNodeIds;
        }
    }
}
