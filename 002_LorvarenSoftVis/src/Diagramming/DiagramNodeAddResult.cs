using Lorvaren.SoftVis.UI.Diagramming.Shapes;

namespace Lorvaren.SoftVis.Diagramming;

/// <summary>
/// The result of adding a node to the diagram.
/// </summary>
/// <param name="DiagramNode">The newly created or the previously added node.</param>
/// <param name="IsAddedNow">True if the given node was added (first time) by this operation.</param>
public record DiagramNodeAddResult(DiagramNodeViewModelBase DiagramNode, bool IsAddedNow);
