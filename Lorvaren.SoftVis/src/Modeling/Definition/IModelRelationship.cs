namespace Lorvaren.SoftVis.Modeling.Definition
{
    /// <summary>
    /// An immutable, directed relationship between two model nodes.
    /// </summary>
    public interface IModelRelationship
    {
        ModelRelationshipId Id { get; }
        ModelNodeId Source { get; }
        ModelNodeId Target { get; }
        string Stereotype { get; }
        object Payload { get; }

        /// <summary>
        /// True when source and target are the same node.
        /// </summary>
        bool IsSelfReference { get; }
    }
}
