using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition.Events;

/// <summary>
/// Indicates that a diagram node total size has changed.
/// </summary>
public sealed record DiagramNodeTotalSizeChangedEvent(
    DiagramNodeId DiagramNodeId,
    DiagramNodeChangeReason ChangeReason,
    Size2D NewValue,
    int ConcurrencyToken) : DiagramNodeChangedEventBase(DiagramNodeId, ChangeReason);
