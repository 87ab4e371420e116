namespace Lorvaren.SoftVis.Diagramming.Definition.Events;

/// <summary>
/// A node has been added to the diagram; a null parent means a root node.
/// </summary>
public sealed record DiagramNodeAddedEvent(
    IDiagramNode NewNode,
    DiagramNodeId? ParentNodeId) : DiagramNodeEventBase;
