namespace Lorvaren.SoftVis.Diagramming.Definition.Events
{
    using Lorvaren.SoftVis.Diagramming.Definition;
    using Lorvaren.SoftVis.Geometry;

    /// <summary>
    /// A diagram node has been dragged to a new position.
    /// </summary>
    public sealed record DiagramNodeDraggedEvent(
        DiagramNodeId DiagramNodeId, DiagramNodeChangeReason ChangeReason, Point2D NewCenter)
        : DiagramNodeChangedEventBase(DiagramNodeId, ChangeReason)
    {
        /// <summary>
        /// The key is the event type name plus the node id, so drag events for the same node share
        /// one subject, distinct from other event types.
        /// </summary>
        public override string SubjectId => $"{GetType().Name}.{DiagramNodeId}";
    }
}
