namespace Lorvaren.SoftVis.Diagramming.Definition.Events
{
    using Lorvaren.SoftVis.Geometry;

    /// <summary>
    /// The children area size of a node has changed.
    /// </summary>
    public sealed record DiagramNodeChildrenAreaSizeChangedEvent(DiagramNodeId DiagramNodeId, DiagramNodeChangeReason ChangeReason, Size2D NewValue)
        : DiagramNodeChangedEventBase(DiagramNodeId, ChangeReason);
}
