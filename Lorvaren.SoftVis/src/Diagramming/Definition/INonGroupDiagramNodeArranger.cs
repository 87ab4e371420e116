using System.Collections.Generic;
using System.Linq;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// Calculates the absolute position, size and children positions of a node based on its children.
    /// </summary>
    public interface INonGroupDiagramNodeArranger
    {
        /// <summary>
        /// A non-group diagram node's height is the sum of the height of its children.
        /// </summary>
        double CalculateChildrenAreaHeightWithoutBorder(IReadOnlyCollection<IDiagramNode> childNodes);

        /// <summary>
        /// Calculates the new totalSize of a non-group diagram node after it has been resized.
        /// </summary>
        Size2D CalculateResizedTotalSize(IDiagramNode node, IReadOnlyCollection<IDiagramNode> childNodes, Vector2D resizeVector);

        /// <summary>
        /// Calculates the default size of a non-group diagram node based on its content (header and children).
        /// </summary>
        Size2D CalculateDefaultNodeSize(IDiagramNode node, IReadOnlyCollection<IDiagramNode> childNodes);

        /// <summary>
        /// Writes the default size of a diagram node to the totalSize parameter.
        /// Considers the effect of adding a new child node.
        /// </summary>
        Size2D CalculateNodeSizeAfterAddingChild(IDiagramNode node, IReadOnlyCollection<IDiagramNode> childNodes, IDiagramNode newChildNode);

        /// <summary>
        /// Calculates the default size of a node after removing one of its children.
        /// </summary>
        Size2D CalculateNodeSizeAfterRemovingChild(IDiagramNode node, IReadOnlyCollection<IDiagramNode> childNodes, IDiagramNode exChildNode);

        /// <summary>
        /// Writes the default size of a diagram node based on the minimal sizes of the headers in its content.
        /// </summary>
        Size2D CalculateNodeSizeByPreferredHeaderSizes(IDiagramNode node, IReadOnlyCollection<IDiagramNode> childNodes);

        /// <summary>
        /// Calculates the arrangement of a non-group diagram node assuming new total size.
        /// Calculates the size of the children area by subtracting the size of the header, but not below the min height.
        /// </summary>
        /// <returns>The same node but with new header size and children area position and size.</returns>
        DiagramNodeArrangement CalculateArrangementWithNewTotalSize(IDiagramNode node, IReadOnlyCollection<IDiagramNode> childNodes, Size2D newTotalSize);

        /// <summary>
        /// Calculates the default size and arrangement of a diagram node.
        /// The node gets its min-size that can display its content (header and children).
        /// </summary>
        /// <returns>The same node but with new size and new arrangement.</returns>
        DiagramNodeArrangement CalculateDefaultArrangement(IDiagramNode node, IReadOnlyCollection<IDiagramNode> childNodes);

        /// <summary>
        /// Calculates the arrangement of a non-group diagram node when dragged during resizing from one of its edges or corners.
        /// If the node was resized from the right then its header and children gets as wide as the node.
        /// If the node was resized from the bottom then its children areas' height grows, not the header.
        /// If the node was resized from the left and/or top then the headerTopLeft gets modified.
        /// </summary>
        /// <returns>The same node but with new header size and children area position (if changed) and size.</returns>
        DiagramNodeArrangement CalculateResizedArrangement(IDiagramNode node, IReadOnlyCollection<IDiagramNode> childNodes, Vector2D resizeVector);
    }
}
