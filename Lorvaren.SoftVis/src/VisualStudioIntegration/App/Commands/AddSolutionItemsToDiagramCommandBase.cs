/*
 * Turns solution items into diagram nodes and then post-processes them.
 * AddSolutionItemsToDiagramAsync captures the viewport center and whether the diagram was empty.
 * The core method then streams Roslyn symbols for the items, hands each one to the related symbol
 * presenter and collects the node add results it yields. The results drive selection, optional
 * viewport following, refreshing of nodes that were already present, and background extension with
 * related nodes. All calls share the document that the constructor looks up once, and they share
 * the task monitor that reports progress and supplies the cancellation token.
 */
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf;
using Lorvaren.Util;
using Lorvaren.Util.Logging;
using Lorvaren.Util.TaskMonitoring;
using Microsoft.VisualStudio.Shell;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App.Commands
{
    /// <summary>
    /// A base class for commands that add one or more related symbols to the diagram.
    /// </summary>
    internal abstract class AddSolutionItemsToDiagramCommandBase : AddSymbolsToDiagramCommandBase
    {
        private readonly DiagramDocument _diagramDocument;
        private readonly IRelatedSymbolPresenter _relatedSymbolPresenter;
        protected IApplicationUiService ApplicationUiService { get; }
        private readonly ITaskMonitor _taskMonitor;

        protected AddSolutionItemsToDiagramCommandBase(
            ILicensingService licensingService,
            IRoslynWorkspaceProvider roslynWorkspaceProvider,
            IDiagramBackingModelUpdater diagramBackingModelUpdater,
            IRoslynSymbolToModelTranslator roslynSymbolToModelTranslator,
            IDiagramDocumentService diagramDocumentService,
            IRelatedSymbolPresenter relatedSymbolPresenter,
            IApplicationUiService applicationUiService,
            IRoslynSymbolFactory roslynSymbolFactory,
            ITaskMonitor taskMonitor = null)
            : base(licensingService, roslynWorkspaceProvider, diagramBackingModelUpdater, roslynSymbolToModelTranslator, roslynSymbolFactory)
        {
            // The Maybe's Value is taken directly, so the default diagram document has to be
            // registered in the document service before this command is constructed.
            _diagramDocument = diagramDocumentService.TryGetById(AppDefaults.DiagramId).Value;
            _relatedSymbolPresenter = relatedSymbolPresenter;
            ApplicationUiService = applicationUiService;
            _taskMonitor = taskMonitor;
        }

        /// <summary>
        /// While the solution is still loading, the command stays disabled and logs a warning each
        /// time its state is queried.
        /// </summary>
        public override async Task<bool> IsEnabledAsync()
        {
            var isSolutionFullyLoaded = await ApplicationUiService.IsSolutionFullyLoadedAsync();
            if (!isSolutionFullyLoaded)
            {
                Log.Warning($"Solution is not yet fully loaded. Command {GetType().Name} is disabled.");
            }

            return isSolutionFullyLoaded;
        }

        protected async Task AddSolutionItemsToDiagramAsync(SolutionItems solutionItems, Point2D? initialNodeCenter = null, bool followAddedNodes = true)
        {
            // Both values are read before adding, because adding nodes changes the emptiness check
            // and may change the viewport.
            var defaultInitialNodeCenter = _diagramDocument.Ui.ViewportRect.Center;
            var isDiagramEmptyBeforeAdding = _diagramDocument.CurrentState.IsEmpty;

            var diagramNodeAddResults = await AddSolutionItemsToDiagramCoreAsync(solutionItems, initialNodeCenter ?? defaultInitialNodeCenter)
                .ConfigureAwait(false);

            // The state is read after adding so it contains the new nodes. The cast requires the
            // current state to implement IRoslynModelBasedDiagramState.
            var diagramState = (IRoslynModelBasedDiagramState)_diagramDocument.CurrentState;
            // This includes results whose IsAddedNow is false, so nodes that were already on the
            // diagram for these items are also selected and followed.
            var newlyAddedDiagramNodeIds = diagramNodeAddResults.Select(i => i.DiagramNodeId).ToList();

            // Select all underlying symbol nodes if diagram is not empty.
            // An empty diagram will get a focus-node, which will be selected automatically.
            if (!isDiagramEmptyBeforeAdding)
            {
                _diagramDocument.Ui.SelectNodes(newlyAddedDiagramNodeIds);
            }

            if (followAddedNodes)
            {
                _diagramDocument.Ui.FollowDiagramNodes(newlyAddedDiagramNodeIds, diagramState);
            }

            await UpdateAlreadyAddedNodesFromSourceAsync(diagramNodeAddResults, diagramState);
            await ExtendWithRelatedNodesInBackgroundAsync(_relatedSymbolPresenter, diagramNodeAddResults).ConfigureAwait(false);
        }

        private async Task<IReadOnlyCollection<DiagramNodeAddResult>> AddSolutionItemsToDiagramCoreAsync(
            SolutionItems solutionItems, Point2D initialNodeCenter)
        {
            var results = new List<DiagramNodeAddResult>();

            // The monitor's token is what lets an external cancellation of all monitored tasks
            // stop this loop part-way.
            var (monitoredTaskId, monitoredTaskCancellationToken) = _taskMonitor.TryAddTask(nameof(AddSolutionItemsToDiagramCommandBase));
            try
            {
                var addedNodeCount = 0;

                // WARNING! Loading a large number of symbols is performance critical.
                // Don't bring these two steps into one method that yields both the relevant symbols and the diagram nodes
                // because then the diagram nodes would not get added to the diagram while we are still loading symbols.

                await foreach (var roslynSymbol in RoslynWorkspaceProvider
                    .GetSymbolsBySolutionItemsAsync(solutionItems, monitoredTaskCancellationToken)
                    .WithCancellation(monitoredTaskCancellationToken)
                    .ConfigureAwait(false))
                {
                    monitoredTaskCancellationToken.ThrowIfCancellationRequested();

                    // The third argument is false only until the first node has been newly added,
                    // and true for every later symbol.
                    var subResults = _relatedSymbolPresenter
                        .AddSymbolWithParentTypeAsync(roslynSymbol, initialNodeCenter, addedNodeCount > 0)
                        .WithCancellation(monitoredTaskCancellationToken)
                        .ConfigureAwait(false);

                    await foreach (var diagramNodeAddResult in subResults)
                    {
                        results.Add(diagramNodeAddResult);

                        if (diagramNodeAddResult.IsAddedNow)
                        {
                            addedNodeCount++;
                            // Progress counts only newly added nodes, not results for nodes that
                            // were already present.
                            _taskMonitor?.UpdateTask(monitoredTaskId.Value, addedNodeCount);
                        }
                    }

                    // The limit is checked only after a symbol's results are exhausted, so the
                    // count can overshoot. For example, 98 added plus a symbol adding 3 more stops
                    // at 101.
                    if (addedNodeCount >= 100)
                        break;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation is not rethrown. The results gathered so far are returned, so the
                // caller still selects and processes the nodes added before the stop.
                Log.Information($"{GetType().Name}.{nameof(AddSolutionItemsToDiagramCoreAsync)} was cancelled.");
            }
            finally
            {
                // Runs on every exit path, whether the loop breaks, is cancelled or throws, so the
                // monitored task is always closed.
                _taskMonitor?.FinishTask(monitoredTaskId.Value);
            }

            return results;
        }
    }
}
