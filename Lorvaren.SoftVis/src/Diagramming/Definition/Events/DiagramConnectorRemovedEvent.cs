namespace Lorvaren.SoftVis.Diagramming.Definition.Events;

/// <summary>
/// A connector has been removed from the diagram.
/// </summary>
public sealed record DiagramConnectorRemovedEvent(DiagramConnectorId RemovedConnectorId) : DiagramEventBase;
