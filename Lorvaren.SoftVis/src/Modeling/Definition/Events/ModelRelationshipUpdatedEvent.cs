/*
 * Raised when a relationship is replaced, carrying both old and new versions.
 */
namespace Lorvaren.SoftVis.Modeling.Definition
{
    public sealed record ModelRelationshipUpdatedEvent(IModelRelationship OldRelationship, IModelRelationship NewRelationship) : ModelEventBase;
}
