namespace Lorvaren.SoftVis.Diagramming.Definition.Events;

/// <summary>
/// A connector has been added between two nodes that are already in the diagram.
/// </summary>
public sealed record DiagramConnectorAddedEvent(IDiagramConnector NewConnector) : DiagramEventBase;
