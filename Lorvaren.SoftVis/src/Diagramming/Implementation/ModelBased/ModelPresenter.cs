/*
 * Keeps a diagram in step with a model: model nodes become diagram nodes, and model relationships
 * become either connectors or parent/child nesting of nodes. Each public method takes the entity's
 * state-update lock, reads the current state, asks the mapping strategy how the model item should
 * be shown, and then applies changes one at a time through the entity's Mutate method. New shapes
 * come from the injected factory, and after each add or update the payload provider is asked for a
 * payload to attach. The public update methods are also called from inside the add paths while the
 * lock is already held; C# lock is reentrant on the same thread, so this nesting does not
 * deadlock.
 */
using System;
using System.Linq;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Implementation.ModelBased
{
    /// <summary>
    /// It presents model elements by adding them to a diagram and converting model 
    /// relationships to diagram connectors.
    /// 
    /// It 'encapsulates' diagram shape creation and updates.
    /// 
    /// Transforms diagram state without knowledge of UI-specific diagram shape ids or controls. 
    /// (No dependency on UI framework.)
    /// 
    /// Driven by changes of the underlying model.
    /// </summary>
    public sealed class ModelPresenter : IModelPresenter
    {
        /// <summary>
        /// Supplies CurrentState and the lock object, and receives every state change through
        /// Mutate; this class never builds a new state itself.
        /// </summary>
        private readonly IModelBasedDiagramEntity _modelBasedDiagramEntity;
        private readonly IModelBasedDiagramShapeFactory _diagramShapeFactory;
        private readonly IModelToDiagramMappingStrategy _modelToDiagramMappingStrategy;
        private readonly IDiagramShapePayloadProvider _diagramShapePayloadProvider;

        /// <param name="modelBasedDiagramEntity">Provides state but uses an external mutate method.</param>
        public ModelPresenter(
            IModelBasedDiagramEntity modelBasedDiagramEntity,
            IModelBasedDiagramShapeFactory diagramShapeFactory,
            IModelToDiagramMappingStrategy modelToDiagramMappingStrategy = null,
            IDiagramShapePayloadProvider diagramShapePayloadProvider = null)
        {
            _modelBasedDiagramEntity = modelBasedDiagramEntity;
            _diagramShapeFactory = diagramShapeFactory;
            // A null strategy or payload provider is replaced with the default implementation, so
            // both fields are never null after construction.
            _modelToDiagramMappingStrategy = modelToDiagramMappingStrategy ?? new SimpleModelToDiagramMappingStrategy();
            _diagramShapePayloadProvider = diagramShapePayloadProvider ?? new DefaultDiagramShapePayloadProvider();
        }

        public Maybe<DiagramNodeAddResult> TryAddOrUpdateModelNode(ModelNodeId modelNodeId, Size2D? initialSize = null, Point2D? initialCenter = null)
        {
            // Holding this lock across the lookup and the mutations that follow keeps another
            // caller from adding the same model node between the check and the add.
            lock (_modelBasedDiagramEntity.StateUpdateLockObject)
            {
                var modelBasedDiagramState = _modelBasedDiagramEntity.CurrentState;

                // An already-associated node is refreshed instead of duplicated, and the result's
                // flag is false because nothing new was created.
                return modelBasedDiagramState.TryGetDiagramNodeIdByModelNodeId(modelNodeId).Match(
                    alreadyAssociatedDiagramNodeId =>
                    {
                        UpdateDiagramNode(modelNodeId);

                        return new DiagramNodeAddResult(alreadyAssociatedDiagramNodeId, false).ToMaybe();
                    },
                    () => TryAddModelNode(modelBasedDiagramState, modelNodeId, initialSize, initialCenter));
            }
        }

        /// <summary>
        /// Result is Nothing only when the strategy names no existing node and the model does not
        /// contain the node; in that case nothing is mutated.
        /// </summary>
        private Maybe<DiagramNodeAddResult> TryAddModelNode(IModelBasedDiagramState modelBasedDiagramState, ModelNodeId modelNodeId,
            Size2D? initialSize = null, Point2D? initialCenter = null)
        {
            // The strategy can point to a diagram node that already exists, in which case that
            // node is reused and the model node is linked to it.
            var modelNodeRepresentation = _modelToDiagramMappingStrategy.GetModelNodeRepresentation(modelBasedDiagramState, modelNodeId);

            // Example: model node M is not on the diagram and the strategy names no node, so the
            // factory creates node N, it is added under the suggested parent (or at the top
            // level), and the result is (N, true).
            var result = modelNodeRepresentation.MaybeDiagramNodeId.Match(
                existingDiagramNodeId => new DiagramNodeAddResult(existingDiagramNodeId, false).ToMaybe(),
                () => TryCreateAndAddDiagramNode(modelBasedDiagramState, modelNodeId, initialSize, initialCenter,
                        modelNodeRepresentation.MaybeParentDiagramNodeId)
                    .Select(i => new DiagramNodeAddResult(i, true)));

            // Both the reused and the newly created case reach this block, so the model-to-diagram
            // association and the payload are recorded in either case.
            if (result.HasValue)
            {
                var diagramNodeId = result.Value.DiagramNodeId;

                // Update diagram state with the new model state.
                _modelBasedDiagramEntity.Mutate(i => i.AddModelNodeToDiagramNode(diagramNodeId, modelNodeId));

                // Update the new diagram node's payload as well to get a chance to add a model-specific payload.
                var maybePayload = _diagramShapePayloadProvider.TryGetDiagramNodePayload(_modelBasedDiagramEntity.CurrentState, diagramNodeId);
                // The payload is computed from CurrentState read after the association was added,
                // not from the state passed in, and a missing payload is stored as the type's
                // default value.
                _modelBasedDiagramEntity.Mutate(i => i.UpdateNodePayload(diagramNodeId, maybePayload.ToValueOrDefault()));
            }

            return result;
        }

        /// <summary>
        /// Refuses to create a shape for a node that is absent from the model state, returning
        /// Nothing without touching the diagram.
        /// </summary>
        private Maybe<DiagramNodeId> TryCreateAndAddDiagramNode(IModelBasedDiagramState modelBasedDiagramState, ModelNodeId modelNodeId,
            Size2D? initialSize, Point2D? initialCenter, Maybe<DiagramNodeId> maybeParentNodeId)
        {
            if (!modelBasedDiagramState.ModelState.ContainsNode(modelNodeId))
                return Maybe<DiagramNodeId>.Nothing;

            var newDiagramNode = CreateDiagramNode(modelBasedDiagramState, modelNodeId, initialSize, initialCenter);
            // Nothing is converted to a null parent id, which adds the node at the top level.
            _modelBasedDiagramEntity.Mutate(i => i.AddNode(newDiagramNode, maybeParentNodeId.ToNullable()));

            return newDiagramNode.Id.ToMaybe();
        }

        /// <summary>
        /// Create a new node on the diagram by delegating the creation to an externally specified factory.
        /// </summary>
        private IDiagramNode CreateDiagramNode(IModelBasedDiagramState modelBasedDiagramState,
            ModelNodeId modelNodeId, Size2D? initialSize, Point2D? initialCenter)
        {
            return _diagramShapeFactory.CreateNode(modelBasedDiagramState, modelNodeId, initialSize, initialCenter);
        }

        /// <summary>
        /// Returns a connector id only for the connector case; self references, relationships with
        /// an end off the diagram, relationships missing from the model, rejected connectors and
        /// the nesting case all return Nothing.
        /// </summary>
        public Maybe<DiagramConnectorId> TryAddOrUpdateModelRelationship(ModelRelationshipId relationshipId)
        {
            lock (_modelBasedDiagramEntity.StateUpdateLockObject)
            {
                var modelBasedDiagramState = _modelBasedDiagramEntity.CurrentState;

                // Checked first because GetRelationship below is only called for ids the model
                // contains.
                if (!modelBasedDiagramState.ModelState.ContainsRelationship(relationshipId))
                    return Maybe<DiagramConnectorId>.Nothing;

                var relationship = modelBasedDiagramState.ModelState.GetRelationship(relationshipId);

                // Self-referencing relationships are not shown on the connected node.
                if (relationship.IsSelfReference)
                    return Maybe<DiagramConnectorId>.Nothing;

                // Do not add a new model relationship to the diagram if one or both nodes are not in the diagram.
                if (!AreRelationshipNodesOnTheDiagram(relationship, modelBasedDiagramState))
                    return Maybe<DiagramConnectorId>.Nothing;

                // The strategy picks between the two shown representation kinds for the
                // relationship, and the switch handles each.
                var relationshipRepresentation = _modelToDiagramMappingStrategy.GetRelationshipRepresentation(modelBasedDiagramState, relationshipId);

                switch (relationshipRepresentation)
                {
                    case ConnectorRepresentation connectorRepresentation:
                        // Even when a connector is the chosen form, the diagram state can still
                        // refuse it, and then nothing is added.
                        return modelBasedDiagramState.CanBeAddedAsConnector(relationship)
                            ? AddModelRelationshipAsConnector(modelBasedDiagramState, relationshipId, connectorRepresentation).ToMaybe()
                            : Maybe<DiagramConnectorId>.Nothing;

                    case NodeContainmentRepresentation nodeContainmentRepresentation:
                        // Containment may add or re-parent nodes but creates no connector, so this
                        // branch reports Nothing even when it changes the diagram.
                        TryAddModelRelationshipAsNodeContainment(modelBasedDiagramState, relationshipId, nodeContainmentRepresentation);
                        return Maybe<DiagramConnectorId>.Nothing;

                    default:
                        // Any representation type other than the two matched above stops the
                        // operation with an exception.
                        throw new Exception($"Unexpected {nameof(RelationshipRepresentationBase)}: {relationshipRepresentation}");
                }
            }
        }

        /// <summary>
        /// True only when both the source and the target model nodes already map to diagram nodes.
        /// </summary>
        private static bool AreRelationshipNodesOnTheDiagram(IModelRelationship relationship, IModelBasedDiagramState modelBasedDiagramState)
        {
            var maybeSourceDiagramNodeId = modelBasedDiagramState.TryGetDiagramNodeIdByModelNodeId(relationship.Source);
            var maybeTargetDiagramNodeId = modelBasedDiagramState.TryGetDiagramNodeIdByModelNodeId(relationship.Target);
            return maybeSourceDiagramNodeId.HasValue && maybeTargetDiagramNodeId.HasValue;
        }

        /// <summary>
        /// Mirrors the node path: an existing association is refreshed, otherwise a connector is
        /// reused or created, linked to the relationship, and given a payload.
        /// </summary>
        private DiagramConnectorId AddModelRelationshipAsConnector(IModelBasedDiagramState modelBasedDiagramState,
            ModelRelationshipId relationshipId, ConnectorRepresentation connectorRepresentation)
        {
            return modelBasedDiagramState.TryGetConnectorIdByRelationshipId(relationshipId).Match(
                alreadyAssociatedConnectorId =>
                {
                    // Calls the public method, which takes the lock again on the same thread.
                    UpdateDiagramConnector(relationshipId);
                    return alreadyAssociatedConnectorId;
                },
                () =>
                {
                    // If the connector already exists then no need to create it.
                    var connectorId = connectorRepresentation.MaybeConnectorId.Match(
                        existingConnectorId => existingConnectorId,
                        () =>
                        {
                            // Only reached when the strategy names no existing connector, so at
                            // most one connector is created per call.
                            var newConnector = CreateConnector(modelBasedDiagramState, relationshipId);
                            _modelBasedDiagramEntity.Mutate(i => i.AddConnector(newConnector));
                            return newConnector.Id;
                        });

                    // Update diagram state with the new model state.
                    _modelBasedDiagramEntity.Mutate(i => i.AddModelRelationshipToDiagramConnector(connectorId, relationshipId));

                    // Update the new diagram connector's payload as well to get a chance to add a model-specific payload.
                    var maybePayload = _diagramShapePayloadProvider.TryGetDiagramConnectorPayload(_modelBasedDiagramEntity.CurrentState, connectorId);
                    // As for nodes, the payload provider sees CurrentState read after the
                    // association was recorded.
                    _modelBasedDiagramEntity.Mutate(i => i.UpdateConnectorPayload(connectorId, _ => maybePayload.ToValueOrDefault()));

                    return connectorId;
                });
        }

        /// <summary>
        /// The relationship comes from the state passed in, but the end nodes are looked up in
        /// CurrentState through GetDiagramNode.
        /// </summary>
        private IDiagramConnector CreateConnector(IModelBasedDiagramState modelBasedDiagramState,
            ModelRelationshipId relationshipId)
        {
            var relationship = modelBasedDiagramState.ModelState.GetRelationship(relationshipId);
            var sourceDiagramNode = GetDiagramNode(relationship.Source);
            var targetDiagramNode = GetDiagramNode(relationship.Target);
            return _diagramShapeFactory.CreateConnector(modelBasedDiagramState, relationshipId, sourceDiagramNode, targetDiagramNode);
        }

        /// <summary>
        /// Throws instead of returning Nothing; callers reach it only after both ends have been
        /// checked to be on the diagram under the same lock.
        /// </summary>
        private IDiagramNode GetDiagramNode(ModelNodeId modelNodeId)
        {
            var diagramState = _modelBasedDiagramEntity.CurrentState;
            var maybeNodeId = diagramState.TryGetDiagramNodeIdByModelNodeId(modelNodeId);

            if (!maybeNodeId.HasValue)
                throw new InvalidOperationException($"Model node id {modelNodeId} is not on the diagram."); 

            return diagramState.GetNode(maybeNodeId.Value);
        }

        /// <summary>
        /// Treats the relationship source as the parent and the target as the child, adding either
        /// end that the strategy reports as missing, with no initial size or position.
        /// </summary>
        private void TryAddModelRelationshipAsNodeContainment(IModelBasedDiagramState modelBasedDiagramState, ModelRelationshipId relationshipId,
              NodeContainmentRepresentation nodeContainmentRepresentation)
        {
            var relationship = modelBasedDiagramState.ModelState.GetRelationship(relationshipId);

            // Add missing nodes to the diagram.
            var maybeParentDiagramNodeId = nodeContainmentRepresentation.MaybeParentDiagramNodeId.Match(
                alreadyExistingParentNodeId => alreadyExistingParentNodeId.ToMaybe(),
                () => TryAddModelNode(modelBasedDiagramState, relationship.Source).Select(i => i.DiagramNodeId));

            // If the model lacks the target node, this stays Nothing and the re-parenting step
            // below is skipped.
            var maybeChildDiagramNodeId = nodeContainmentRepresentation.MaybeChildDiagramNodeId.Match(
                alreadyExistingChildNodeId => alreadyExistingChildNodeId.ToMaybe(),
                () => TryAddModelNode(modelBasedDiagramState, relationship.Target).Select(i => i.DiagramNodeId));

            // Both ends must be on the diagram; otherwise the method returns with only the nodes
            // it managed to add.
            if (maybeParentDiagramNodeId.HasValue && maybeChildDiagramNodeId.HasValue)
            {
                // Make sure the child diagram node is a child of the parent node.
                if (modelBasedDiagramState.TryGetParentNode(maybeChildDiagramNodeId.Value).Select(i => i.Id) != maybeParentDiagramNodeId)
                {
                    // Runs only when the child's current parent id differs from the wanted parent,
                    // so repeated calls for the same relationship make no further change.
                    _modelBasedDiagramEntity.Mutate(i => i.UpdateNodeParent(maybeChildDiagramNodeId.Value, maybeParentDiagramNodeId.Value));
                }
            }
        }

        /// <summary>
        /// If a node that is the representation of {modelNodeId} exists on the diagram then
        /// updates its Name, Stereotype and Payload. Otherwise does nothing.
        /// </summary>
        public void UpdateDiagramNode(ModelNodeId modelNodeId)
        {
            // Does nothing when the model node has no diagram node or is no longer in the model
            // state.
            lock (_modelBasedDiagramEntity.StateUpdateLockObject)
            {
                _modelBasedDiagramEntity.CurrentState.TryGetDiagramNodeIdByModelNodeId(modelNodeId).IfHasValue(diagramNodeId =>
                {
                    _modelBasedDiagramEntity.CurrentState.ModelState.TryGetNode(modelNodeId).IfHasValue(modelNode =>
                    {
                        UpdateDiagramNode(_modelBasedDiagramEntity.CurrentState, diagramNodeId, modelNode);
                    });
                });
            }
        }

        /// <summary>
        /// The payload provider gets the diagramState passed in, which the caller read before the
        /// name and stereotype mutations below.
        /// </summary>
        private void UpdateDiagramNode(IDiagramState diagramState, DiagramNodeId diagramNodeId, IModelNode modelNode)
        {
            _modelBasedDiagramEntity.Mutate(i => i.UpdateNodeName(diagramNodeId, modelNode.Name));
            _modelBasedDiagramEntity.Mutate(i => i.UpdateNodeStereotype(diagramNodeId, modelNode.Stereotype));

            // A missing payload is written as the default value, which replaces any payload the
            // node had before.
            var maybeDiagramNodePayload = _diagramShapePayloadProvider.TryGetDiagramNodePayload(diagramState, diagramNodeId);
            _modelBasedDiagramEntity.Mutate(i => i.UpdateNodePayload(diagramNodeId, maybeDiagramNodePayload.ToValueOrDefault()));
        }

        /// <summary>
        /// If a connector that is the representation of {relationshipId} exists on the diagram then
        /// updates its Payload. Otherwise does nothing.
        /// </summary>
        public void UpdateDiagramConnector(ModelRelationshipId relationshipId)
        {
            lock (_modelBasedDiagramEntity.StateUpdateLockObject)
            {
                // A relationship without a connector, including one shown as containment, leaves
                // the diagram unchanged.
                _modelBasedDiagramEntity.CurrentState.TryGetConnectorIdByRelationshipId(relationshipId).IfHasValue(connectorId =>
                {
                    UpdateDiagramConnector(_modelBasedDiagramEntity.CurrentState, connectorId);
                });
            }
        }

        /// <summary>
        /// Only the payload is refreshed; the connector's ends and other properties are left as
        /// they are.
        /// </summary>
        private void UpdateDiagramConnector(IDiagramState diagramState, DiagramConnectorId connectorId)
        {
            var maybeConnectorPayload = _diagramShapePayloadProvider.TryGetDiagramConnectorPayload(diagramState, connectorId);
            _modelBasedDiagramEntity.Mutate(i => i.UpdateConnectorPayload(connectorId, _ => maybeConnectorPayload.ToValueOrDefault()));
        }
    }
}
