using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Definition.ModelBased
{
    /// <summary>
    /// The relationship appears as a child node inside its parent node; missing ends are added.
    /// </summary>
    public sealed record NodeContainmentRepresentation(Maybe<DiagramNodeId> MaybeParentDiagramNodeId, Maybe<DiagramNodeId> MaybeChildDiagramNodeId)
        : RelationshipRepresentationBase;
}
