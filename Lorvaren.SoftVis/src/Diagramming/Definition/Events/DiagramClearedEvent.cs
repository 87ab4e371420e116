namespace Lorvaren.SoftVis.Diagramming.Definition.Events;

/// <summary>
/// All nodes and connectors have been removed at once. Events that follow in the same batch
/// build the new contents from an empty diagram.
/// </summary>
public sealed record DiagramClearedEvent : DiagramEventBase;
