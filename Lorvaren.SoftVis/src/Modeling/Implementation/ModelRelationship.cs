/*
 * Immutable directed relationship record; record equality compares all five positional members.
 */
using Lorvaren.SoftVis.Modeling.Definition;

namespace Lorvaren.SoftVis.Modeling.Implementation
{
    public sealed record ModelRelationship(ModelRelationshipId Id, ModelNodeId Source, ModelNodeId Target, string Stereotype, object Payload = null)
        : IModelRelationship
    {
        /// <summary>
        /// Compares the end ids by value, since ModelNodeId is a record struct.
        /// </summary>
        public bool IsSelfReference => Source == Target;
    }
}
