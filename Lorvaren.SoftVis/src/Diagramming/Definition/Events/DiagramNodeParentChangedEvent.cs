namespace Lorvaren.SoftVis.Diagramming.Definition.Events;

/// <summary>
/// A node has been moved under another parent; a null parent means the root level.
/// </summary>
public sealed record DiagramNodeParentChangedEvent(
    DiagramNodeId ChildNodeId,
    DiagramNodeId? OldParentNodeId,
    DiagramNodeId? NewParentNodeId) : DiagramNodeEventBase;
