using System.Collections.Generic;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.Modeling.Definition
{
    /// <summary>
    /// An immutable graph of model nodes and relationships. Mutators return the new state and leave this one as it was.
    /// </summary>
    public interface IModelState
    {
        IEnumerable<IModelNode> Nodes { get; }
        IEnumerable<IModelRelationship> Relationships { get; }

        int NodeCount { get; }
        int RelationshipCount { get; }
        bool IsEmpty { get; }

        /// <summary>
        /// With a parent, also adds a containment relationship from the parent to the new node.
        /// </summary>
        IModelState AddNode(IModelNode newNode, ModelNodeId? parentNodeId = null);
        IModelState UpdateNode(IModelNode updatedNode);

        /// <summary>
        /// Removes the node's relationships too. An unknown id gives back the same state.
        /// </summary>
        IModelState RemoveNode(ModelNodeId nodeId);

        /// <summary>
        /// Both ends must be in the model. A relationship that the constraint provider does not allow is left out:
        /// the same state comes back.
        /// </summary>
        IModelState AddRelationship(IModelRelationship newRelationship);
        IModelState UpdateRelationship(IModelRelationship updatedRelationship);

        /// <summary>
        /// An unknown id gives back the same state.
        /// </summary>
        IModelState RemoveRelationship(ModelRelationshipId relationshipId);
        IModelState Clear();

        bool ContainsNode(ModelNodeId nodeId);
        bool ContainsRelationship(ModelRelationshipId relationshipId);

        /// <summary>
        /// Get... throws for an unknown id, TryGet... gives Nothing.
        /// </summary>
        IModelNode GetNode(ModelNodeId nodeId);
        Maybe<IModelNode> TryGetNode(ModelNodeId nodeId);
        Maybe<IModelNode> TryGetNodeByPayload(object payload);
        IModelRelationship GetRelationship(ModelRelationshipId relationshipId);
        Maybe<IModelRelationship> TryGetRelationship(ModelRelationshipId relationshipId);
        Maybe<IModelRelationship> TryGetRelationshipByPayload(object payload);

        /// <summary>
        /// The relationships that the node is the source or the target of.
        /// </summary>
        IEnumerable<IModelRelationship> GetRelationships(ModelNodeId nodeId);

        /// <summary>
        /// The nodes at the other end of the node's relationships: all of them without a type, else those of the
        /// type's stereotype in its direction; with recursive, also theirs, and so on. The node itself is not returned.
        /// </summary>
        IEnumerable<IModelNode> GetRelatedNodes(ModelNodeId nodeId, DirectedRelationshipType? directedRelationshipType = null, bool recursive = false);
    }
}
