/*
 * Handles the command that puts solution explorer items on the diagram. It requires an
 * AddSolutionItemsToDiagramCommandParameters argument and opens the diagram window. Only when
 * licensed does it resolve the item specifications into solution items and pass them to the base
 * class, which places the nodes without following them. It returns false when unlicensed and true
 * once the items have been added.
 */
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf;
using Lorvaren.Util.TaskMonitoring;
using System;
using System.Threading.Tasks;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App.Commands
{
    /// <summary>
    /// Adds the items selected in the solution explorer to the diagram.
    /// </summary>
    internal sealed class AddSolutionItemsToDiagramCommand : AddSolutionItemsToDiagramCommandBase
    {
        public AddSolutionItemsToDiagramCommand(
            ILicensingService licensingService,
            IRoslynWorkspaceProvider roslynWorkspaceProvider,
            IDiagramBackingModelUpdater diagramBackingModelUpdater,
            IRoslynSymbolToModelTranslator roslynSymbolToModelTranslator,
            IDiagramDocumentService diagramDocumentService,
            IRelatedSymbolPresenter relatedSymbolPresenter,
            IApplicationUiService applicationUiService,
            IRoslynSymbolFactory roslynSymbolFactory,
            ITaskMonitor taskMonitor = null)
            : base(licensingService, roslynWorkspaceProvider, diagramBackingModelUpdater, roslynSymbolToModelTranslator, diagramDocumentService, relatedSymbolPresenter, applicationUiService, roslynSymbolFactory, taskMonitor)
        {
        }

        protected override async Task<bool> ExecuteCoreAsync(object parameter)
        {
            // Any other argument type, including null, fails the pattern match and raises
            // ArgumentException.
            if (!(parameter is AddSolutionItemsToDiagramCommandParameters parameters))
                throw new ArgumentException("AddSolutionItemsToDiagramCommandParameters parameter expected.");

            // The window is shown before the license check, so it opens even when the command then
            // returns false.
            await ApplicationUiService.ShowDiagramWindowAsync();

            if (!LicensingService.LicensingInfo.IsLicensed)
                return false;

            var solutionItems = await ApplicationUiService.GetSolutionExplorerItemsAsync(parameters.SolutionItemSpecifications);

            // A null InitialNodeCenter falls back to the viewport center in the base class.
            await AddSolutionItemsToDiagramAsync(solutionItems, parameters.InitialNodeCenter, false)
                .ConfigureAwait(false);

            return true;
        }
    }
}
