namespace Lorvaren.SoftVis.Diagramming.Definition.Events;

/// <summary>
/// Indicates that a diagram node name has changed.
/// </summary>
public sealed record DiagramNodeNameChangedEvent(
    DiagramNodeId DiagramNodeId,
    DiagramNodeChangeReason ChangeReason,
    string NewName) : DiagramNodeChangedEventBase(DiagramNodeId, ChangeReason);
