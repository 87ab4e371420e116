using System.Collections.Generic;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// Calculates the absolute position and size of a group diagram node and its children area based on its children.
    /// Children areas used for containment, are never overlapping with it's siblings.
    /// </summary>
    public interface IGroupDiagramNodeArranger
    {
        /// <summary>
        /// Calculates the absolute children area rectangle (in diagram coordinates) with the min possible size based on content.
        /// </summary>
        /// <returns>The children area rectangle with min size.</returns>
        Rect2D CalculateChildrenAreaMinRect(IDiagramNode node, IEnumerable<IDiagramNode> children);

        /// <summary>
        /// Calculates a default arrangement for a group node and its children.
        /// The node size is set to the min size that can display its children.
        /// </summary>
        DiagramNodeArrangement CalculateDefaultArrangement(IDiagramNode node, IEnumerable<IDiagramNode> children);

        /// <summary>
        /// Calculates the group node's new size and children area position when a child node is resized.
        /// </summary>
        DiagramNodeArrangement CalculateResizedArrangement(IDiagramNode node, Vector2D resizeVector);

        /// <summary>
        /// Calculates a position and size for a node and its children area.
        /// Size and relative position of children contained in the rect are calculated relative to the container rect.
        /// </summary>
        DiagramNodeArrangement CalculateMinimallyExtendedArrangement(IDiagramNode node, IEnumerable<IDiagramNode> children);
    }
}
