using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Definition.Events;

/// <summary>
/// The route of a connector has changed.
/// </summary>
public sealed record DiagramConnectorRouteChangedEvent(
    DiagramConnectorId DiagramConnectorId,
    Route NewRoute) : DiagramEventBase;
