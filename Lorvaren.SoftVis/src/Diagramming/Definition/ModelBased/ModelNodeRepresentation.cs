using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Definition.ModelBased
{
    /// <summary>
    /// The diagram node that already shows a model node, if any, and the parent a new one goes under.
    /// </summary>
    public sealed record ModelNodeRepresentation(Maybe<DiagramNodeId> MaybeDiagramNodeId, Maybe<DiagramNodeId> MaybeParentDiagramNodeId);
}
