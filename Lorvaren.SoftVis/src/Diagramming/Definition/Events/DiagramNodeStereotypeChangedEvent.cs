namespace Lorvaren.SoftVis.Diagramming.Definition.Events;

/// <summary>
/// Indicates that a diagram node has been changed.
/// </summary>
public sealed record DiagramNodeStereotypeChangedEvent(
    DiagramNodeId DiagramNodeId,
    DiagramNodeChangeReason ChangeReason,
    string NewStereotype) : DiagramNodeChangedEventBase(DiagramNodeId, ChangeReason);
