/*
 * Adds the items currently selected in Solution Explorer to the diagram. Execution shows the
 * diagram window and returns false when the product is unlicensed. Otherwise it asks the UI
 * service for the selected items and hands them to the base class's
 * AddSolutionItemsToDiagramAsync, which does the adding. The command reports success once that
 * call completes.
 */
using System.Threading.Tasks;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.UI;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf;
using Lorvaren.Util.TaskMonitoring;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App.Commands
{
    /// <summary>
    /// Fixed behavior:
    /// - shows the diagram window
    /// - evaluates Solution Explorer's current selection the add those that can be added.
    /// </summary>
    internal sealed class AddSelectedSolutionItemsToDiagramCommand : AddSolutionItemsToDiagramCommandBase
    {
        /// <summary>
        /// The task monitor is optional and defaults to null; every dependency is forwarded
        /// unchanged to the base class, which owns them.
        /// </summary>
        public AddSelectedSolutionItemsToDiagramCommand(ILicensingService licensingService, IRoslynWorkspaceProvider roslynWorkspaceProvider,
            IDiagramBackingModelUpdater diagramBackingModelUpdater, IRoslynSymbolToModelTranslator roslynSymbolToModelTranslator, IDiagramDocumentService diagramDocumentService,
            IRelatedSymbolPresenter relatedSymbolPresenter, IApplicationUiService applicationUiService, IRoslynSymbolFactory roslynSymbolFactory, ITaskMonitor taskMonitor = null)
            : base(licensingService, roslynWorkspaceProvider, diagramBackingModelUpdater, roslynSymbolToModelTranslator, diagramDocumentService, relatedSymbolPresenter,
                applicationUiService, roslynSymbolFactory, taskMonitor)
        {
        }

        protected override async Task<bool> ExecuteCoreAsync(object parameter)
        {
            // The window is shown before the license check, so an unlicensed user still sees the
            // diagram window even though nothing is added.
            await ApplicationUiService.ShowDiagramWindowAsync().ConfigureAwait(false);
            if (!LicensingService.LicensingInfo.IsLicensed)
                return false;

            var solutionItems = await ApplicationUiService.GetSelectedSolutionExplorerItemsAsync().ConfigureAwait(false);
            // The selected items are read only after the license check passes, so an unlicensed
            // run never queries Solution Explorer.
            await AddSolutionItemsToDiagramAsync(solutionItems, null, true).ConfigureAwait(false);

            return true;
        }
    }
}
