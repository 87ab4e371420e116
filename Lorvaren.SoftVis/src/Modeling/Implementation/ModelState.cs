/*
 * Keeps a graph of model nodes and relationships in three immutable dictionaries that every
 * mutator updates together: nodes, relationships, and a per-node index of the ids of the
 * relationships touching each node. A mutator builds the next instance through With, raises its
 * event on this instance's ModelChanged, and returns the next instance. Multi-step mutators pass
 * this instance's handler down to the Core methods, so events from intermediate states reach the
 * same subscribers. Queries read the index, and GetRelatedNodes walks it breadth first.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Lorvaren.SoftVis.Graphs;
using Lorvaren.SoftVis.Graphs.TypeConstrained;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.Modeling.Shared;
using Lorvaren.Util;
using Lorvaren.Util.Collections;
using Lorvaren.Util.Immutability;

namespace Lorvaren.SoftVis.Modeling.Implementation
{
    /// <summary>
    /// An immutable model state: nodes, relationships and, per node, the ids of the relationships it is an end of.
    /// Each mutator raises ModelChanged on this instance for every change it makes and returns a new instance,
    /// which starts with no subscribers.
    /// </summary>
    public sealed class ModelState : IModelState, IModelStateChangeEventsProvider
    {
        private readonly IImmutableDictionary<ModelNodeId, IModelNode> _nodes;
        private readonly IImmutableDictionary<ModelRelationshipId, IModelRelationship> _relationships;
        /// <summary>
        /// A node with no relationships may have no entry at all, and GetRelationships treats a
        /// missing key as empty. Every id in these sets must also be a key of _relationships,
        /// because GetRelationships looks each one up with the indexer.
        /// </summary>
        private readonly IImmutableDictionary<ModelNodeId, IImmutableSet<ModelRelationshipId>> _nodeIdToRelationshipIdsMap;
        private readonly IGraphConstraintProvider _graphConstraintProvider;

        /// <summary>
        /// Handlers run synchronously inside the mutator, before the new state is returned to the
        /// caller.
        /// </summary>
        public event Action<ModelItemEventBase> ModelChanged;

        private ModelState(
            IImmutableDictionary<ModelNodeId, IModelNode> nodes,
            IImmutableDictionary<ModelRelationshipId, IModelRelationship> relationships,
            IImmutableDictionary<ModelNodeId, IImmutableSet<ModelRelationshipId>> nodeIdToRelationshipIdsMap,
            IGraphConstraintProvider graphConstraintProvider)
        {
            _nodes = nodes;
            _relationships = relationships;
            _nodeIdToRelationshipIdsMap = nodeIdToRelationshipIdsMap;
            _graphConstraintProvider = graphConstraintProvider;
        }

        /// <summary>
        /// Without a constraint provider every relationship between existing nodes is allowed.
        /// </summary>
        public static IModelState Empty(IGraphConstraintProvider graphConstraintProvider = null)
        {
            return new ModelState(
                ImmutableDictionary<ModelNodeId, IModelNode>.Empty,
                ImmutableDictionary<ModelRelationshipId, IModelRelationship>.Empty,
                ImmutableDictionary<ModelNodeId, IImmutableSet<ModelRelationshipId>>.Empty,
                graphConstraintProvider);
        }

        /// <summary>
        /// A null argument keeps this instance's dictionary, which old and new states can share
        /// because it is immutable; the constraint provider is always carried over.
        /// </summary>
        private ModelState With(
            IImmutableDictionary<ModelNodeId, IModelNode> nodes = null,
            IImmutableDictionary<ModelRelationshipId, IModelRelationship> relationships = null,
            IImmutableDictionary<ModelNodeId, IImmutableSet<ModelRelationshipId>> nodeIdToRelationshipIdsMap = null)
        {
            return new ModelState(
                nodes ?? _nodes,
                relationships ?? _relationships,
                nodeIdToRelationshipIdsMap ?? _nodeIdToRelationshipIdsMap,
                _graphConstraintProvider);
        }

        public override string ToString() => $"ModelState(n={NodeCount}, r={RelationshipCount})";

        public IEnumerable<IModelNode> Nodes => _nodes.Values;
        public IEnumerable<IModelRelationship> Relationships => _relationships.Values;
        public int NodeCount => _nodes.Count;
        public int RelationshipCount => _relationships.Count;
        /// <summary>
        /// Counts nodes only, because no relationship can exist without both of its end nodes.
        /// </summary>
        public bool IsEmpty => NodeCount == 0;

        public IModelState AddNode(IModelNode newNode, ModelNodeId? parentNodeId = null)
        {
            if (ContainsNode(newNode.Id))
                throw new InvalidOperationException($"{newNode.Id} is already in the model.");

            // The parent is checked before anything changes, so a missing parent throws without
            // raising any event.
            if (parentNodeId.HasValue)
                EnsureNodeExists(parentNodeId.Value);

            var newState = With(nodes: _nodes.Add(newNode.Id, newNode));
            ModelChanged?.Invoke(new ModelNodeAddedEvent(newNode));

            // The containment relationship gets a fresh id, with the parent as source and the new
            // node as target. This instance's handler is passed because newState has no
            // subscribers. If the constraint provider rejects the relationship,
            // AddRelationshipCore returns newState, so the node is still added, but without a
            // parent link or a relationship event.
            return parentNodeId.HasValue
                ? newState.AddRelationshipCore(ModelChanged,
                    new ModelRelationship(ModelRelationshipId.Create(), parentNodeId.Value, newNode.Id, RelationshipStereotypes.Containment))
                : newState;
        }

        public IModelState UpdateNode(IModelNode updatedNode)
        {
            // Throws for an unknown id before any event is raised. Only the node entry is
            // replaced; relationships and the index refer to the node by id and stay as they were.
            var oldNode = GetNode(updatedNode.Id);

            var newState = With(nodes: _nodes.SetItem(updatedNode.Id, updatedNode));
            ModelChanged?.Invoke(new ModelNodeUpdatedEvent(oldNode, updatedNode));
            return newState;
        }

        public IModelState RemoveNode(ModelNodeId nodeId)
        {
            if (!_nodes.TryGetValue(nodeId, out var node))
                return this;

            // Captured because the intermediate states built below start with no subscribers.
            var modelChanged = ModelChanged;
            // Removes one relationship per step, and each step raises its own removed event. For a
            // node with two relationships, subscribers get two ModelRelationshipRemovedEvent and
            // then one ModelNodeRemovedEvent.
            var stateWithoutRelationships = GetRelationships(nodeId)
                .Aggregate(this, (state, relationship) => state.RemoveRelationshipCore(modelChanged, relationship.Id));

            var newState = stateWithoutRelationships.With(nodes: stateWithoutRelationships._nodes.Remove(nodeId));
            modelChanged?.Invoke(new ModelNodeRemovedEvent(node));
            return newState;
        }

        public IModelState AddRelationship(IModelRelationship newRelationship)
            => AddRelationshipCore(ModelChanged, newRelationship);

        private ModelState AddRelationshipCore(Action<ModelItemEventBase> modelChanged, IModelRelationship newRelationship)
        {
            // A duplicate id throws instead of replacing the relationship; UpdateRelationship is
            // the way to replace one.
            if (ContainsRelationship(newRelationship.Id))
                throw new InvalidOperationException($"{newRelationship.Id} is already in the model.");

            // GetNode throws when either end is missing, before the constraint check runs.
            var source = GetNode(newRelationship.Source);
            var target = GetNode(newRelationship.Target);

            // With no provider, the null-conditional call yields null, which is not false, so the
            // relationship passes. A rejected relationship returns this state unchanged and raises
            // no event.
            if (_graphConstraintProvider?.IsEdgeAllowed(newRelationship.Stereotype, source.Stereotype, target.Stereotype) == false)
                return this;

            // The id goes into the index of both ends, so GetRelationships finds it from either
            // side.
            var newState = With(
                relationships: _relationships.Add(newRelationship.Id, newRelationship),
                nodeIdToRelationshipIdsMap: _nodeIdToRelationshipIdsMap
                    .AddToValueSet(newRelationship.Source, newRelationship.Id)
                    .AddToValueSet(newRelationship.Target, newRelationship.Id));
            modelChanged?.Invoke(new ModelRelationshipAddedEvent(newRelationship));
            return newState;
        }

        /// <summary>
        /// The relationship may get new ends; both must be in the model.
        /// </summary>
        public IModelState UpdateRelationship(IModelRelationship updatedRelationship)
        {
            // Throws for an unknown id or a missing end before anything changes.
            var oldRelationship = GetRelationship(updatedRelationship.Id);
            EnsureNodeExists(updatedRelationship.Source);
            EnsureNodeExists(updatedRelationship.Target);

            // The old ends' entries are removed before the new ends' entries are added, so an end
            // that stays the same keeps the id. With source A unchanged, the id leaves A's set and
            // is then added back; the reverse order would drop it from A.
            var newState = With(
                relationships: _relationships.SetItem(updatedRelationship.Id, updatedRelationship),
                nodeIdToRelationshipIdsMap: _nodeIdToRelationshipIdsMap
                    .RemoveFromValueSet(oldRelationship.Source, oldRelationship.Id)
                    .RemoveFromValueSet(oldRelationship.Target, oldRelationship.Id)
                    .AddToValueSet(updatedRelationship.Source, updatedRelationship.Id)
                    .AddToValueSet(updatedRelationship.Target, updatedRelationship.Id));
            ModelChanged?.Invoke(new ModelRelationshipUpdatedEvent(oldRelationship, updatedRelationship));
            return newState;
        }

        public IModelState RemoveRelationship(ModelRelationshipId relationshipId)
            => RemoveRelationshipCore(ModelChanged, relationshipId);

        private ModelState RemoveRelationshipCore(Action<ModelItemEventBase> modelChanged, ModelRelationshipId relationshipId)
        {
            // An unknown id returns this state and raises nothing.
            if (!_relationships.TryGetValue(relationshipId, out var relationship))
                return this;

            var newState = With(
                relationships: _relationships.Remove(relationshipId),
                nodeIdToRelationshipIdsMap: _nodeIdToRelationshipIdsMap
                    .RemoveFromValueSet(relationship.Source, relationshipId)
                    .RemoveFromValueSet(relationship.Target, relationshipId));
            modelChanged?.Invoke(new ModelRelationshipRemovedEvent(relationship));
            return newState;
        }

        public IModelState Clear()
        {
            // Keeps the constraint provider. A single ModelClearedEvent stands for every removed
            // item, and it is raised even when the state was already empty.
            var newState = Empty(_graphConstraintProvider);
            ModelChanged?.Invoke(new ModelClearedEvent());
            return newState;
        }

        public bool ContainsNode(ModelNodeId nodeId) => _nodes.ContainsKey(nodeId);

        public bool ContainsRelationship(ModelRelationshipId relationshipId) => _relationships.ContainsKey(relationshipId);

        public IModelNode GetNode(ModelNodeId nodeId)
            => TryGetNode(nodeId).ToValueOrThrow(() => new InvalidOperationException($"{nodeId} is not in the model."));

        public Maybe<IModelNode> TryGetNode(ModelNodeId nodeId) => _nodes.TryGetValue(nodeId);

        /// <summary>
        /// Scans every node with object.Equals, so a null payload matches a node whose payload is
        /// null. When several nodes match, the one found follows the dictionary's enumeration
        /// order.
        /// </summary>
        public Maybe<IModelNode> TryGetNodeByPayload(object payload)
            => _nodes.Values.FirstOrDefault(i => Equals(i.Payload, payload)).ToMaybe();

        public IModelRelationship GetRelationship(ModelRelationshipId relationshipId)
            => TryGetRelationship(relationshipId).ToValueOrThrow(() => new InvalidOperationException($"{relationshipId} is not in the model."));

        public Maybe<IModelRelationship> TryGetRelationship(ModelRelationshipId relationshipId) => _relationships.TryGetValue(relationshipId);

        public Maybe<IModelRelationship> TryGetRelationshipByPayload(object payload)
            => _relationships.Values.FirstOrDefault(i => Equals(i.Payload, payload)).ToMaybe();

        /// <summary>
        /// Evaluated lazily, but against this immutable instance, so the result cannot change
        /// afterwards.
        /// </summary>
        public IEnumerable<IModelRelationship> GetRelationships(ModelNodeId nodeId)
            => _nodeIdToRelationshipIdsMap.TryGetValue(nodeId, out var relationshipIds)
                ? relationshipIds.Select(i => _relationships[i])
                : Enumerable.Empty<IModelRelationship>();

        public IEnumerable<IModelNode> GetRelatedNodes(ModelNodeId nodeId, DirectedRelationshipType? directedRelationshipType = null, bool recursive = false)
        {
            // Seeding the visited set with the start node keeps it out of the result, even through
            // a self-reference or a cycle back to it.
            var visitedNodeIds = new HashSet<ModelNodeId> { nodeId };
            var nodeIdsToVisit = new Queue<ModelNodeId>();
            nodeIdsToVisit.Enqueue(nodeId);
            var result = new List<IModelNode>();

            // Without recursive, only the start node is ever dequeued, so only its direct
            // neighbours are returned.
            while (nodeIdsToVisit.Count > 0)
            {
                var currentNodeId = nodeIdsToVisit.Dequeue();

                foreach (var relationship in GetRelationships(currentNodeId))
                {
                    var relatedNodeId = GetRelatedNodeId(relationship, currentNodeId, directedRelationshipType);
                    // Null means the relationship does not match the requested type. A failed Add
                    // means the node was already found, so each node appears only once.
                    if (relatedNodeId == null || !visitedNodeIds.Add(relatedNodeId.Value))
                        continue;

                    // Example: A contains B and B contains C. GetRelatedNodes(A,
                    // CommonDirectedRelationshipTypes.Contained, true) follows Containment.Out and
                    // returns B, then C.
                    result.Add(_nodes[relatedNodeId.Value]);
                    if (recursive)
                        nodeIdsToVisit.Enqueue(relatedNodeId.Value);
                }
            }

            return result;
        }

        /// <summary>
        /// The other end of the relationship, or null when the relationship is not of the given type.
        /// </summary>
        private static ModelNodeId? GetRelatedNodeId(IModelRelationship relationship, ModelNodeId nodeId, DirectedRelationshipType? directedRelationshipType)
        {
            if (directedRelationshipType == null)
                return relationship.Source == nodeId ? relationship.Target : relationship.Source;

            if (relationship.Stereotype != directedRelationshipType.Value.Stereotype)
                return null;

            // Out needs the node as source and returns the target; In needs it as target and
            // returns the source. A relationship that matches only on the other side gives null.
            return directedRelationshipType.Value.Direction == EdgeDirection.Out
                ? relationship.Source == nodeId ? relationship.Target : (ModelNodeId?)null
                : relationship.Target == nodeId ? relationship.Source : (ModelNodeId?)null;
        }

        private void EnsureNodeExists(ModelNodeId nodeId) => GetNode(nodeId);
    }
}
