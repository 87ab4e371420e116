/*
 * Extends the base diagram snapshot with the model it shows and with two immutable lookups: model
 * node id to diagram node id, and relationship id to connector id. Several model ids may map to
 * one diagram id, so the reverse lookups scan a whole map. Instances change only by copying with
 * with-expressions, which ModelBasedDiagramStateBuilder uses through the internal init setters.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Graphs.TypeConstrained;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.Util;
using Lorvaren.Util.Collections;

namespace Lorvaren.SoftVis.Diagramming.Implementation.ModelBased
{
    /// <summary>
    /// Immutable snapshot of a diagram that shows a model: the diagram, the model, and which
    /// diagram node (connector) shows which model node (relationship).
    /// </summary>
    public record ModelBasedDiagramState : DiagramState, IModelBasedDiagramState
    {
        /// <summary>
        /// Settable only inside this assembly, by with-expressions such as those in
        /// ModelBasedDiagramStateBuilder.
        /// </summary>
        public IModelState ModelState { get; internal init; }
        /// <summary>
        /// Each model node maps to at most one diagram node, but a diagram node may show several
        /// model nodes.
        /// </summary>
        internal ImmutableDictionary<ModelNodeId, DiagramNodeId> ModelNodeIdToDiagramNodeIdMap { get; init; }
        internal ImmutableDictionary<ModelRelationshipId, DiagramConnectorId> RelationshipIdToConnectorIdMap { get; init; }

        /// <summary>
        /// Both maps start empty; features, constraints and properties go to the base snapshot.
        /// </summary>
        private ModelBasedDiagramState(IModelState modelState, IDiagramFeatureProvider diagramFeatureProvider,
            IGraphConstraintProvider graphConstraintProvider, (string name, object value)[] properties)
            : base(diagramFeatureProvider, graphConstraintProvider, properties)
        {
            ModelState = modelState;
            ModelNodeIdToDiagramNodeIdMap = ImmutableDictionary<ModelNodeId, DiagramNodeId>.Empty;
            RelationshipIdToConnectorIdMap = ImmutableDictionary<ModelRelationshipId, DiagramConnectorId>.Empty;
        }

        /// <summary>
        /// An empty diagram over an empty model.
        /// </summary>
        public static ModelBasedDiagramState Empty(IModelStateFactory modelStateFactory, IDiagramFeatureProvider diagramFeatureProvider = null,
            IGraphConstraintProvider graphConstraintProvider = null, params (string name, object value)[] properties)
            => new ModelBasedDiagramState(modelStateFactory.Create(), diagramFeatureProvider, graphConstraintProvider, properties);

        public bool ContainsModelNode(ModelNodeId modelNodeId) => ModelNodeIdToDiagramNodeIdMap.ContainsKey(modelNodeId);
        public bool ContainsRelationship(ModelRelationshipId relationshipId) => RelationshipIdToConnectorIdMap.ContainsKey(relationshipId);

        /// <summary>
        /// Linear scan, since the map is keyed the other way: if model nodes A and B both map to
        /// diagram node N, N yields A and B, and an unmapped diagram node yields nothing.
        /// </summary>
        public IEnumerable<ModelNodeId> GetModelNodeIds(DiagramNodeId diagramNodeId)
            => ModelNodeIdToDiagramNodeIdMap.Where(i => i.Value == diagramNodeId).Select(i => i.Key);

        public IEnumerable<ModelRelationshipId> GetModelRelationshipIds(DiagramConnectorId connectorId)
            => RelationshipIdToConnectorIdMap.Where(i => i.Value == connectorId).Select(i => i.Key);

        public Maybe<DiagramNodeId> TryGetDiagramNodeIdByModelNodeId(ModelNodeId modelNodeId) => ModelNodeIdToDiagramNodeIdMap.TryGetValue(modelNodeId);
        public Maybe<DiagramConnectorId> TryGetConnectorIdByRelationshipId(ModelRelationshipId relationshipId) => RelationshipIdToConnectorIdMap.TryGetValue(relationshipId);

        /// <summary>
        /// A relationship qualifies only when both its source and target model nodes are already
        /// shown, and the base state would not judge a connector with that stereotype between those
        /// two diagram nodes redundant.
        /// </summary>
        public bool CanBeAddedAsConnector(IModelRelationship relationship)
        {
            var maybeSourceNodeId = TryGetDiagramNodeIdByModelNodeId(relationship.Source);
            var maybeTargetNodeId = TryGetDiagramNodeIdByModelNodeId(relationship.Target);

            return maybeSourceNodeId.HasValue && maybeTargetNodeId.HasValue &&
                   !WouldConnectorBeRedundant(maybeSourceNodeId.Value, maybeTargetNodeId.Value, relationship.Stereotype);
        }
    }
}
