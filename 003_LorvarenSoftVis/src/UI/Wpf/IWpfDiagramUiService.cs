using System.Collections.Generic;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.UI.Wpf
{
    /// <summary>
    /// The diagram window's UI as the commands use it: what part of the diagram is in view, and
    /// which nodes are selected.
    /// </summary>
    public interface IWpfDiagramUiService
    {
        /// <summary>
        /// The part of the diagram that is in view, in diagram coordinates.
        /// </summary>
        Rect2D ViewportRect { get; }

        void SelectNodes(IEnumerable<DiagramNodeId> diagramNodeIds, bool clearCurrentSelection = true);

        /// <summary>
        /// Moves the view so that it shows the nodes.
        /// </summary>
        void FollowDiagramNodes(IReadOnlyCollection<DiagramNodeId> diagramNodeIds, IDiagramState diagramState);

        /// <summary>
        /// Drops every shape from the UI, before the diagram's state is replaced.
        /// </summary>
        void ClearDiagramUi();
    }
}
