/*
 * Edits a model-based diagram by replacing the base State with modified record copies. Model
 * updates prune associations to model items that no longer exist, association calls map ids only
 * when the diagram side exists, and node or connector removal drops the matching associations once
 * the base removal succeeds. The query members forward to the current snapshot.
 */
using System.Collections.Generic;
using System.Linq;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Implementation.ModelBased
{
    /// <summary>
    /// Mutable model-based diagram state. Removing a node or a connector drops its model associations.
    /// </summary>
    public class ModelBasedDiagramStateBuilder : DiagramStateBuilder, IModelBasedDiagramStateBuilder
    {
        /// <summary>
        /// Typed view of the base State; the cast throws if the base holds any other state type.
        /// </summary>
        private ModelBasedDiagramState ModelBasedState
        {
            get => (ModelBasedDiagramState)State;
            set => State = value;
        }

        public IModelState ModelState => ModelBasedState.ModelState;

        public ModelBasedDiagramStateBuilder(IDiagramStateFactory diagramStateFactory)
            : base(diagramStateFactory)
        {
        }

        /// <summary>
        /// Compares with ==, which is reference equality on an interface type, so only the same
        /// model instance counts as unchanged. If the new model lacks model node M, the entry M to
        /// N is dropped, but diagram node N itself stays.
        /// </summary>
        public bool UpdateModel(IModelState newModelState)
        {
            if (newModelState == ModelState)
                return false;

            var state = ModelBasedState;
            ModelBasedState = state with
            {
                ModelState = newModelState,
                ModelNodeIdToDiagramNodeIdMap = state.ModelNodeIdToDiagramNodeIdMap.RemoveRange(
                    state.ModelNodeIdToDiagramNodeIdMap.Keys.Where(i => !newModelState.ContainsNode(i))),
                RelationshipIdToConnectorIdMap = state.RelationshipIdToConnectorIdMap.RemoveRange(
                    state.RelationshipIdToConnectorIdMap.Keys.Where(i => !newModelState.ContainsRelationship(i)))
            };
            return true;
        }

        /// <summary>
        /// Returns false if the diagram node is missing or the model node already maps to this
        /// node; a mapping to another diagram node is moved here by SetItem.
        /// </summary>
        public bool AddModelNodeToDiagramNode(DiagramNodeId diagramNodeId, ModelNodeId modelNodeId)
        {
            if (!ContainsNode(diagramNodeId) || TryGetDiagramNodeIdByModelNodeId(modelNodeId) == diagramNodeId.ToMaybe())
                return false;

            ModelBasedState = ModelBasedState with
            {
                ModelNodeIdToDiagramNodeIdMap = ModelBasedState.ModelNodeIdToDiagramNodeIdMap.SetItem(modelNodeId, diagramNodeId)
            };
            return true;
        }

        /// <summary>
        /// Same rule as for nodes: false if the connector is missing or already holds this
        /// relationship, otherwise SetItem adds the mapping or moves it here.
        /// </summary>
        public bool AddModelRelationshipToDiagramConnector(DiagramConnectorId connectorId, ModelRelationshipId relationshipId)
        {
            if (!ContainsConnector(connectorId) || TryGetConnectorIdByRelationshipId(relationshipId) == connectorId.ToMaybe())
                return false;

            ModelBasedState = ModelBasedState with
            {
                RelationshipIdToConnectorIdMap = ModelBasedState.RelationshipIdToConnectorIdMap.SetItem(relationshipId, connectorId)
            };
            return true;
        }

        /// <summary>
        /// The ids are gathered from the state before removal, and the associations are dropped
        /// only if the base removal succeeds.
        /// </summary>
        public override bool RemoveNode(DiagramNodeId nodeId)
        {
            var modelNodeIds = GetModelNodeIds(nodeId).ToList();
            if (!base.RemoveNode(nodeId))
                return false;

            ModelBasedState = ModelBasedState with
            {
                ModelNodeIdToDiagramNodeIdMap = ModelBasedState.ModelNodeIdToDiagramNodeIdMap.RemoveRange(modelNodeIds)
            };
            return true;
        }

        /// <summary>
        /// As for nodes: relationship ids are gathered first and removed only after the base
        /// removal succeeds.
        /// </summary>
        public override bool RemoveConnector(DiagramConnectorId connectorId)
        {
            var relationshipIds = GetModelRelationshipIds(connectorId).ToList();
            if (!base.RemoveConnector(connectorId))
                return false;

            ModelBasedState = ModelBasedState with
            {
                RelationshipIdToConnectorIdMap = ModelBasedState.RelationshipIdToConnectorIdMap.RemoveRange(relationshipIds)
            };
            return true;
        }

        /// <summary>
        /// These members read the snapshot at the time of the call, so they reflect edits made
        /// earlier on this builder.
        /// </summary>
        public bool ContainsModelNode(ModelNodeId modelNodeId) => ModelBasedState.ContainsModelNode(modelNodeId);
        public bool ContainsRelationship(ModelRelationshipId relationshipId) => ModelBasedState.ContainsRelationship(relationshipId);
        public IEnumerable<ModelNodeId> GetModelNodeIds(DiagramNodeId diagramNodeId) => ModelBasedState.GetModelNodeIds(diagramNodeId);
        public IEnumerable<ModelRelationshipId> GetModelRelationshipIds(DiagramConnectorId connectorId) => ModelBasedState.GetModelRelationshipIds(connectorId);
        public Maybe<DiagramNodeId> TryGetDiagramNodeIdByModelNodeId(ModelNodeId modelNodeId) => ModelBasedState.TryGetDiagramNodeIdByModelNodeId(modelNodeId);
        public Maybe<DiagramConnectorId> TryGetConnectorIdByRelationshipId(ModelRelationshipId relationshipId) => ModelBasedState.TryGetConnectorIdByRelationshipId(relationshipId);
        public bool CanBeAddedAsConnector(IModelRelationship relationship) => ModelBasedState.CanBeAddedAsConnector(relationship);
    }
}
