namespace Lorvaren.SoftVis.Diagramming.Definition.Events
{
    /// <summary>
    /// A diagram node drag-n-drop operation has finished.
    /// </summary>
    public sealed record DiagramNodeDragFinishedEvent(DiagramNodeId DiagramNodeId, DiagramNodeChangeReason ChangeReason)
        : DiagramNodeChangedEventBase(DiagramNodeId, ChangeReason)
    {
        /// <summary>
        /// The subject key combines the event type name with the node id, so each node has one
        /// drag-finished subject.
        /// </summary>
        public override string SubjectId => $"{GetType().Name}.{DiagramNodeId}";
    }
}
