/*
 * Holds a diagram node's values as they were at one moment, so event data does not follow later
 * edits to the live node. Create reads each IDiagramNode property once and passes it to the
 * positional constructor. Because the record itself implements IDiagramNode, a snapshot can be
 * used wherever a node is expected.
 */
using System;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition.Events;

/// <summary>
/// This snapshot of diagram shapes is present in event instances,
/// in order to be sure that event handlers won't access the current state.
/// </summary>
public sealed record DiagramNodeSnapshot(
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
    DiagramShapeLayoutMode LayoutMode,
    bool IsPinned,
    Rect2D AbsoluteRect) : IDiagramNode
{
        /// <summary>
        /// Arguments must keep the positional parameter order. Several share a type (four Size2D
        /// and three string), so swapping two of them would still compile.
        /// </summary>
        public static DiagramNodeSnapshot Create(IDiagramNode diagramNode)
            => new DiagramNodeSnapshot(
                diagramNode.Id,
                diagramNode.Name,
                diagramNode.Stereotype,
                diagramNode.Tooltip,
                diagramNode.Payload,
                diagramNode.CreatedAtUtc,
                diagramNode.AbsoluteTopLeft,
                diagramNode.NodeTotalSize,
                diagramNode.HeaderSize,
                diagramNode.PreferredHeaderSize,
                diagramNode.ChildrenAreaTopLeft,
                diagramNode.ChildrenAreaSize,
                diagramNode.LayoutMode,
                diagramNode.IsPinned,
                diagramNode.AbsoluteRect
                );
}
