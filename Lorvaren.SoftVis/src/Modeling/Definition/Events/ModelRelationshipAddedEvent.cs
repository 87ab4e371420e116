/*
 * Raised through ModelChanged when a relationship is added, carrying that relationship.
 */
namespace Lorvaren.SoftVis.Modeling.Definition
{
    public sealed record ModelRelationshipAddedEvent(IModelRelationship NewRelationship) : ModelEventBase;
}
