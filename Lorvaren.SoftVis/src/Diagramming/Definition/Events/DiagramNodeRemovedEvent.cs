namespace Lorvaren.SoftVis.Diagramming.Definition.Events;

/// <summary>
/// A node has been removed from the diagram. The removal of its connectors is reported by their own events.
/// </summary>
public sealed record DiagramNodeRemovedEvent(DiagramNodeId RemovedNodeId) : DiagramNodeEventBase;
