/*
 * Raised through ModelChanged when a node is removed, carrying that node.
 */
namespace Lorvaren.SoftVis.Modeling.Definition
{
    public sealed record ModelNodeRemovedEvent(IModelNode RemovedNode) : ModelEventBase;
}
