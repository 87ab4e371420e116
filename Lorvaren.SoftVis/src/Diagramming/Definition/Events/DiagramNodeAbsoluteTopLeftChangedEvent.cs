using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition.Events;

/// <summary>
/// Indicates that a diagram node's absolute position has changed.
/// The token is the node's position concurrency token after the change.
/// </summary>
public sealed record DiagramNodeAbsoluteTopLeftChangedEvent(
    DiagramNodeId DiagramNodeId,
    DiagramNodeChangeReason ChangeReason,
    Point2D NewValue,
    int ConcurrencyToken) : DiagramNodeChangedEventBase(DiagramNodeId, ChangeReason);
