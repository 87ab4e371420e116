/*
 * Builds the Roslyn-specific connector extension view model for a given diagram connector.
 */
using Lorvaren.SoftVis.Diagramming.Definition;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DiagramUi.ViewModels
{
    public interface IRoslynDiagramConnectorExtensionUiFactory
    {
        RoslynDiagramConnectorExtensionViewModel Create(IDiagramConnector connector);
    }
}
