using System.Collections.Generic;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.UI.Diagramming.Viewport;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// The part of the diagram UI that shows the nodes and connectors through a pannable, zoomable viewport.
    /// </summary>
    public interface IDiagramViewportUi
    {
        IViewportViewModel Viewport { get; }

        /// <summary>
        /// The part of the diagram in view, in diagram coordinates.
        /// </summary>
        Rect2D ViewportRect { get; }

        void SelectNodes(IEnumerable<DiagramNodeId> nodeIds, bool focusFirstNode);
        void FollowDiagramNodes(IReadOnlyCollection<DiagramNodeId> nodeIds, IDiagramState diagramState);
        void Clear();
    }
}
