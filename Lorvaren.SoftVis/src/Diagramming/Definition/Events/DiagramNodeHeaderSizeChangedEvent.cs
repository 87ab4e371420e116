namespace Lorvaren.SoftVis.Diagramming.Definition.Events
{
    using Lorvaren.SoftVis.Geometry;

    /// <summary>
    /// The header size of a node has changed.
    /// </summary>
    public sealed record DiagramNodeHeaderSizeChangedEvent(DiagramNodeId DiagramNodeId, DiagramNodeChangeReason ChangeReason, Size2D NewValue)
        : DiagramNodeChangedEventBase(DiagramNodeId, ChangeReason);
}
