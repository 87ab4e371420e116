using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition.Events;

/// <summary>
/// Indicates that the preferred size of a node's header has changed.
/// </summary>
public sealed record DiagramNodePreferredHeaderSizeChanged(
    DiagramNodeId DiagramNodeId,
    DiagramNodeChangeReason ChangeReason,
    Size2D NewValue) : DiagramNodeChangedEventBase(DiagramNodeId, ChangeReason);
