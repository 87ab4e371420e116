using System;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Implementation
{
    /// <summary>
    /// An immutable diagram node. Updates make changed copies.
    /// </summary>
    public sealed record DiagramNode(
        DiagramNodeId Id,
        string Name,
        string Stereotype,
        string Tooltip,
        object Payload,
        DateTime CreatedAtUtc,
        Point2D AbsoluteTopLeft,
        Size2D NodeTotalSize,
        Size2D HeaderSize,
        Size2D PreferredHeaderSize,
        Vector2D ChildrenAreaTopLeft,
        Size2D ChildrenAreaSize,
        DiagramShapeLayoutMode LayoutMode) : IDiagramNode
    {
        public bool IsPinned => LayoutMode.IsPinned();
        public Rect2D AbsoluteRect => new Rect2D(AbsoluteTopLeft, NodeTotalSize);

        /// <summary>
        /// Moved on by each forced update of the position (the size); a guarded update applies only
        /// while the token it was given is still the current one.
        /// </summary>
        internal int PositionConcurrencyToken { get; init; }
        internal int SizeConcurrencyToken { get; init; }

        public static DiagramNode From(IDiagramNode node)
            => node as DiagramNode ?? new DiagramNode(
                node.Id, node.Name, node.Stereotype, node.Tooltip, node.Payload, node.CreatedAtUtc, node.AbsoluteTopLeft,
                node.NodeTotalSize, node.HeaderSize, node.PreferredHeaderSize, node.ChildrenAreaTopLeft, node.ChildrenAreaSize, node.LayoutMode);
    }
}
