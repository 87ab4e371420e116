/*
 * Raised through ModelChanged when a node is added, carrying that node.
 */
namespace Lorvaren.SoftVis.Modeling.Definition
{
    public sealed record ModelNodeAddedEvent(IModelNode NewNode) : ModelEventBase;
}
