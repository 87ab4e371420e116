/*
 * Raised when a node is replaced, carrying both the old and the new node.
 */
namespace Lorvaren.SoftVis.Modeling.Definition
{
    public sealed record ModelNodeUpdatedEvent(IModelNode OldNode, IModelNode NewNode) : ModelEventBase;
}
