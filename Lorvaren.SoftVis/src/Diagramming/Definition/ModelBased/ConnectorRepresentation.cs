using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Definition.ModelBased
{
    /// <summary>
    /// The relationship appears as a connector: an existing one, or else a new one.
    /// </summary>
    public sealed record ConnectorRepresentation(Maybe<DiagramConnectorId> MaybeConnectorId) : RelationshipRepresentationBase;
}
