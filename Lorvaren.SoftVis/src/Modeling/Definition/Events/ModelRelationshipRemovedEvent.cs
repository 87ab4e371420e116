/*
 * Raised when a relationship is removed, on its own or with its node.
 */
namespace Lorvaren.SoftVis.Modeling.Definition
{
    public sealed record ModelRelationshipRemovedEvent(IModelRelationship RemovedRelationship) : ModelEventBase;
}
