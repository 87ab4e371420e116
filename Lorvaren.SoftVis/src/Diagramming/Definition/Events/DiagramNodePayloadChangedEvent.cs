namespace Lorvaren.SoftVis.Diagramming.Definition.Events;

/// <summary>
/// Indicates that a diagram node payload has changed.
/// </summary>
public sealed record DiagramNodePayloadChangedEvent(
    DiagramNodeId DiagramNodeId,
    DiagramNodeChangeReason ChangeReason,
    object NewPayload) : DiagramNodeChangedEventBase(DiagramNodeId, ChangeReason);
