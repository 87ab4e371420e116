/*
 * Creates the header view model for a diagram node, returned as
 * RoslynDiagramNodeHeaderViewModelBase.
 */
using Lorvaren.SoftVis.Diagramming.Definition;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DiagramUi.ViewModels
{
    public interface IRoslynDiagramNodeHeaderUiFactory
    {
        RoslynDiagramNodeHeaderViewModelBase Create(IDiagramNode diagramNode);
    }
}
