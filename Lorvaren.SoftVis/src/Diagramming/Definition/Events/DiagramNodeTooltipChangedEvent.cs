namespace Lorvaren.SoftVis.Diagramming.Definition.Events;

/// <summary>
/// Indicates that a diagram node tooltip has changed.
/// </summary>
public sealed record DiagramNodeTooltipChangedEvent(
    DiagramNodeId DiagramNodeId,
    DiagramNodeChangeReason ChangeReason,
    string NewTooltip) : DiagramNodeChangedEventBase(DiagramNodeId, ChangeReason);
