namespace Lorvaren.SoftVis.Diagramming.Definition.Events;

/// <summary>
/// The payload of a connector has changed.
/// </summary>
public sealed record DiagramConnectorPayloadChangedEvent(
    DiagramConnectorId DiagramConnectorId,
    object NewPayload) : DiagramEventBase;
