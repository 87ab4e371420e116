namespace Lorvaren.SoftVis.Diagramming.Definition.Events
{
    /// <summary>
    /// The diagram node layout mode has been changed.
    /// </summary>
    public sealed record DiagramNodeLayoutModeChangedEvent(
        DiagramNodeId DiagramNodeId, DiagramNodeChangeReason ChangeReason, DiagramShapeLayoutMode OldValue,
        DiagramShapeLayoutMode NewValue)
        : DiagramNodeChangedEventBase(DiagramNodeId, ChangeReason);
}
