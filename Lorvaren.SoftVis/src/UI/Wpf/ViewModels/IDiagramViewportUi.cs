using Lorvaren.SoftVis.UI.Diagramming.Viewport;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// The part of the diagram UI that shows the nodes and connectors through a pannable, zoomable viewport.
    /// </summary>
    public interface IDiagramViewportUi
    {
        IViewportViewModel Viewport { get; }

        void Clear();
    }
}
