/*
 * Gives Roslyn-symbol-adding commands shared helpers around node adding. The first helper turns
 * the workspace's current symbol into its modeled symbols, each one normalized. The second
 * post-processes node add results: the UI follows the nodes, some of them may be selected, and
 * nodes that were already present are refreshed from the current solution. The third starts the
 * related-symbol search for the added nodes on a thread-pool task. Each helper reads the solution
 * from the workspace provider at the moment it runs.
 */
using Lorvaren.SoftVis.Diagramming;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.ToolWindow;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lorvaren.SoftVis.UI;
using Lorvaren.Util;
using Lorvaren.Util.Threading;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App.Commands
{
    /// <summary>
    /// A base class for commands that add Roslyn symbols to a diagram.
    /// </summary>
    internal abstract class AddSymbolsToDiagramCommandBase : CommandBase
    {
        private readonly IDiagramBackingModelUpdater _diagramBackingModelUpdater;
        private readonly IRoslynSymbolToModelTranslator _roslynSymbolToModelTranslator;
        private readonly IRoslynSymbolFactory _roslynSymbolFactory;
        /// <summary>
        /// Protected so that derived commands can reach the workspace themselves.
        /// </summary>
        protected readonly IRoslynWorkspaceProvider RoslynWorkspaceProvider;

        protected AddSymbolsToDiagramCommandBase(ILicensingService licensingService,
            IRoslynWorkspaceProvider roslynWorkspaceProvider,
            IDiagramBackingModelUpdater diagramBackingModelUpdater,
            IRoslynSymbolToModelTranslator roslynSymbolToModelTranslator,
            IRoslynSymbolFactory roslynSymbolFactory) : base(licensingService)
        {
            RoslynWorkspaceProvider = roslynWorkspaceProvider;
            _diagramBackingModelUpdater = diagramBackingModelUpdater;
            _roslynSymbolToModelTranslator = roslynSymbolToModelTranslator;
            _roslynSymbolFactory = roslynSymbolFactory;
        }

        protected async IAsyncEnumerable<RoslynSymbol> GetModeledRoslynSymbolsAsync()
        {
            // If the source data is a compound type or an implicit element then we map it to all of its modeled members.
            var currentRoslynSymbol = await RoslynWorkspaceProvider.TryGetCurrentRoslynSymbolAsync().ConfigureAwait(false);
            // With no current symbol the async sequence ends empty, so callers get no symbols
            // rather than an exception.
            if (!currentRoslynSymbol.HasValue)
                yield break;

            foreach (var symbol in GetModeledSymbols(currentRoslynSymbol.Value))
            {
                yield return _roslynSymbolFactory.Normalize(symbol);
            }
        }

        private IEnumerable<RoslynSymbol> GetModeledSymbols(RoslynSymbol roslynSymbol)
        {
            // The translator can map one symbol to several modeled symbols, for example a compound
            // type to its members. Each native result is wrapped again using the original symbol
            // as context.
            return _roslynSymbolToModelTranslator.GetModeledSymbols(roslynSymbol.NativeSymbol)
                .Select(i => _roslynSymbolFactory.CreateFrom(roslynSymbol, i, true));
        }

        protected async Task ProcessDiagramNodeAddResultsAsync(
            IReadOnlyCollection<DiagramNodeAddResult> diagramNodeAddResults, DiagramDocument diagramDocument,
            bool wasDiagramEmptyBefore)
        {
            // A cast that throws if the document's state is not Roslyn-model based, so this helper
            // only works for such diagrams.
            var diagramState = (IRoslynModelBasedDiagramState)diagramDocument.CurrentState;
            var diagramNodeIds = diagramNodeAddResults.Select(i => i.DiagramNodeId).ToList();

            diagramDocument.Ui.FollowDiagramNodes(diagramNodeIds, diagramState);

            // Selection is skipped when the diagram was empty before, so a first population leaves
            // nothing selected.
            if (!wasDiagramEmptyBefore)
                SelectAddedNodes(diagramNodeIds, diagramDocument, diagramState);

            // Awaited last, so the refresh of pre-existing nodes happens after the viewport and
            // selection updates.
            await UpdateAlreadyAddedNodesFromSourceAsync(diagramNodeAddResults, diagramState);
        }

        private static void SelectAddedNodes(IReadOnlyCollection<DiagramNodeId> diagramNodeIds, DiagramDocument diagramDocument, IDiagramState diagramState)
        {
            var diagramNodeIdsToSelect = GetNodeIdsToSelect(diagramNodeIds, diagramState);

            diagramDocument.Ui.SelectNodes(diagramNodeIdsToSelect);
        }

        private static IReadOnlyCollection<DiagramNodeId> GetNodeIdsToSelect(IReadOnlyCollection<DiagramNodeId> diagramNodeIds, IDiagramState diagramState)
        {
            var nodesToSelect = diagramNodeIds.Where(i => HasParent(i, diagramState)).ToList();
            // Nodes that have a parent are preferred. Example: if A has a parent and B does not,
            // only A is selected. If neither has one, both A and B are selected.
            return nodesToSelect.Any() ? nodesToSelect : diagramNodeIds;
        }

        private static bool HasParent(DiagramNodeId diagramNodeId, IDiagramState diagramState) => diagramState.TryGetParentNodeId(diagramNodeId).HasValue;

        protected async Task UpdateAlreadyAddedNodesFromSourceAsync(IEnumerable<DiagramNodeAddResult> diagramNodeAddResults, IRoslynModelBasedDiagramState diagramState)
        {
            var diagramNodeIdsAlreadyOnTheDiagram = diagramNodeAddResults
                .Where(i => !i.IsAddedNow)
                .Select(i => i.DiagramNodeId)
                .ToList();

            // Returns before touching the workspace when every result was newly added, including
            // when the list is empty.
            if (!diagramNodeIdsAlreadyOnTheDiagram.Any())
                return;

            var currentSolution = (await RoslynWorkspaceProvider.GetWorkspaceAsync().ConfigureAwait(false)).CurrentSolution;
            
            // Only nodes whose IsAddedNow is false are updated, since freshly added nodes were
            // just built from the source.
            await _diagramBackingModelUpdater.UpdateNodesAsync(diagramNodeIdsAlreadyOnTheDiagram, diagramState, currentSolution).ConfigureAwait(false);
        }

        /// <summary>
        /// The symbols related to the added nodes' symbols are found in the background (the task monitor lists it and
        /// can cancel it), so that the nodes' related-node lists offer those not yet on the diagram.
        /// </summary>
        protected async Task ExtendWithRelatedNodesInBackgroundAsync(IRelatedSymbolPresenter relatedSymbolPresenter,
            IEnumerable<DiagramNodeAddResult> diagramNodeAddResults)
        {
            // The IDs are materialized here, before the await, so the deferred input is enumerated
            // only once and before the background task runs.
            var diagramNodeIds = diagramNodeAddResults.Select(i => i.DiagramNodeId).ToList();
            var currentSolution = (await RoslynWorkspaceProvider.GetWorkspaceAsync().ConfigureAwait(false)).CurrentSolution;

            // The task is not awaited, so this method returns once the solution is read, before
            // the related-node search ends.
            Task.Run(() => relatedSymbolPresenter.ExtendWithRelatedNodesAsync(diagramNodeIds, currentSolution)).FireAndForget();
        }
    }
}
