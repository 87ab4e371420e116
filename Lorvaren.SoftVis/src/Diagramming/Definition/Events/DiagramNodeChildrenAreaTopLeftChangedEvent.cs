namespace Lorvaren.SoftVis.Diagramming.Definition.Events
{
    using Lorvaren.SoftVis.Geometry;

    /// <summary>
    /// The children area top-left position has changed.
    /// </summary>
    public sealed record DiagramNodeChildrenAreaTopLeftChangedEvent(
        DiagramNodeId DiagramNodeId, DiagramNodeChangeReason ChangeReason, Vector2D NewValue)
        : DiagramNodeChangedEventBase(DiagramNodeId, ChangeReason);
}
