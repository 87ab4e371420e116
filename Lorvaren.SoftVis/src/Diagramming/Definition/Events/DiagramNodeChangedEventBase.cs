namespace Lorvaren.SoftVis.Diagramming.Definition.Events;

/// <summary>
/// Base class of the events that change a property of an existing node, telling why it changed.
/// </summary>
public abstract record DiagramNodeChangedEventBase(
    DiagramNodeId DiagramNodeId,
    DiagramNodeChangeReason ChangeReason) : DiagramNodeEventBase;
