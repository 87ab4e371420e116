/*
 * Adds the symbols returned by the base class's GetModeledRoslynSymbolsAsync to the diagram
 * together with their type hierarchies, then extends the diagram with related nodes in the
 * background. Visibility goes through the same enumeration and asks the related-symbol presenter
 * whether any symbol can have a type hierarchy. Execution shows the diagram window, checks the
 * license, and then collects every add result across all symbols. The full list is handed to
 * ProcessDiagramNodeAddResultsAsync and then to ExtendWithRelatedNodesInBackgroundAsync.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App.Commands
{
    /// <summary>
    /// Fixed behavior:
    /// - shows the toolwindow with the diagram (if it is not displayed already)
    /// - adds current symbol to the diagram
    /// - adds related nodes
    /// </summary>
    internal sealed class AddCurrentSymbolToDiagramWithHierarchyCommand : AddSymbolsToDiagramCommandBase
    {
        private readonly DiagramDocument _diagramDocument;
        private readonly IRelatedSymbolPresenter _relatedSymbolPresenter;
        private readonly IApplicationUiService _applicationUiService;

        public AddCurrentSymbolToDiagramWithHierarchyCommand(ILicensingService licensingService, IRoslynWorkspaceProvider roslynWorkspaceProvider,
            IDiagramBackingModelUpdater diagramBackingModelUpdater, IRoslynSymbolToModelTranslator roslynSymbolToModelTranslator, IDiagramDocumentService diagramDocumentService,
            IRelatedSymbolPresenter relatedSymbolPresenter, IApplicationUiService applicationUiService, IRoslynSymbolFactory roslynSymbolFactory)
            : base(licensingService, roslynWorkspaceProvider, diagramBackingModelUpdater, roslynSymbolToModelTranslator, roslynSymbolFactory)
        {
            // The diagram document is resolved once, at construction, from the fixed
            // AppDefaults.DiagramId; reading Value assumes the lookup found it.
            _diagramDocument = diagramDocumentService.TryGetById(AppDefaults.DiagramId).Value;
            _relatedSymbolPresenter = relatedSymbolPresenter;
            _applicationUiService = applicationUiService;
        }

        public override Task<bool> IsEnabledAsync()
        {
            // Always enabled by this override; the license is checked only when the command
            // executes.
            return Task.FromResult(true);
        }

        public override async Task<bool> IsVisibleAsync()
        {
            // Returns true at the first symbol that can have a type hierarchy, so the remaining
            // symbols are not enumerated; any exception is logged and hides the command instead of
            // propagating.
            try
            {
                await foreach (var symbol in GetModeledRoslynSymbolsAsync().ConfigureAwait(false))
                    if (_relatedSymbolPresenter.CanHaveTypeHierarchy(symbol))
                        return true;

                return false;
            }
            catch (Exception e)
            {
                Serilog.Log.Error(e, $"Exception caught in {GetType().Name}.IsVisibleAsync:");
                return false;
            }
        }

        protected override async Task<bool> ExecuteCoreAsync(object parameter)
        {
            // The window is shown before the license check, so an unlicensed user still gets the
            // diagram window but nothing is added to it.
            await _applicationUiService.ShowDiagramWindowAsync().ConfigureAwait(false);
            if (!LicensingService.LicensingInfo.IsLicensed)
                return false;

            await AddCurrentSymbolAndExtendWithRelatedNodesAsync().ConfigureAwait(false);
            return true;
        }

        private async Task AddCurrentSymbolAndExtendWithRelatedNodesAsync()
        {
            // Both values are captured before anything is added, so every hierarchy is placed
            // around the same viewport center and the emptiness flag describes the diagram as it
            // was before this command.
            var initialNodeCenter = _diagramDocument.Ui.ViewportRect.Center;
            var wasDiagramEmptyBefore = _diagramDocument.CurrentState.IsEmpty;

            var diagramNodeAddResults = new List<DiagramNodeAddResult>();

            await foreach (var roslynSymbol in GetModeledRoslynSymbolsAsync().ConfigureAwait(false))
                await foreach (var diagramNodeAddResult in _relatedSymbolPresenter.AddTypeHierarchyAsync(roslynSymbol, 100,
                    initialNodeCenter: initialNodeCenter, addImplementsRelationships: false).ConfigureAwait(false))
                    diagramNodeAddResults.Add(diagramNodeAddResult);

            // Results from all symbols are gathered first, so processing and the background
            // extension each see the complete set.
            await ProcessDiagramNodeAddResultsAsync(diagramNodeAddResults, _diagramDocument, wasDiagramEmptyBefore);
            await ExtendWithRelatedNodesInBackgroundAsync(_relatedSymbolPresenter, diagramNodeAddResults).ConfigureAwait(false);
        }
    }
}
