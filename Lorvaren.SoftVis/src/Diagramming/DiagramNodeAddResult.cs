namespace Lorvaren.SoftVis.Diagramming.Definition;

/// <summary>
/// The result of adding a node to the diagram.
/// </summary>
/// <param name="DiagramNodeId">The id of the newly created or the previously added node.</param>
/// <param name="IsAddedNow">True if the given node was added (first time) by this operation.</param>
public record DiagramNodeAddResult(DiagramNodeId DiagramNodeId, bool IsAddedNow);
