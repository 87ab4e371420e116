/*
 * Immutable node record; record equality compares id, name, stereotype and payload.
 */
using Lorvaren.SoftVis.Modeling.Definition;

namespace Lorvaren.SoftVis.Modeling.Implementation
{
    public sealed record ModelNode(ModelNodeId Id, string Name, string Stereotype, object Payload = null) : IModelNode;
}
