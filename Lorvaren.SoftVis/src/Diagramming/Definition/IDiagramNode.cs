/*
 * Exposes the read-only shape of one diagram node: identity, content, absolute placement, and the
 * sizes of its header and children area.
 */
using System;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// A UI component representing a shape on the diagram.
    /// </summary>
    public interface IDiagramNode : IDiagramShape
    {
        DiagramNodeId Id { get; }
        string Name { get; }
        object Payload { get; }
        DateTime CreatedAtUtc { get; }
        Point2D AbsoluteTopLeft { get; }
        Size2D NodeTotalSize { get; }
        Size2D HeaderSize { get; }
        Size2D PreferredHeaderSize { get; }
        /// <summary>
        /// This is an offset within the node, not an absolute point. NonGroupDiagramNodeArranger
        /// sets it to the border's left edge by the header height.
        /// </summary>
        Vector2D ChildrenAreaTopLeft { get; }
        Size2D ChildrenAreaSize { get; }
        /// <summary>
        /// DiagramShapeLayoutMode is a flags enum, so Pinned and Dragged can be combined, and
        /// Automatic is zero.
        /// </summary>
        DiagramShapeLayoutMode LayoutMode { get; }
        bool IsPinned { get; }
    }
}
