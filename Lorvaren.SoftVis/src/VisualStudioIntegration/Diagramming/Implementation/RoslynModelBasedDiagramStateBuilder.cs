using System.Collections.Generic;
using System.Linq;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Diagramming.Implementation;
using Lorvaren.SoftVis.Diagramming.Implementation.ModelBased;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.Util;
using Lorvaren.Util.Collections;
using JetBrains.Annotations;
using ImmutableDictionaryOfPayloadToNodeId = System.Collections.Immutable.IImmutableDictionary<Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.RoslynSymbolId, Lorvaren.SoftVis.Diagramming.Definition.DiagramNodeId>;
using ImmutableDictionaryOfPayloadToConnectorId = System.Collections.Immutable.IImmutableDictionary<Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.RoslynConnectorId, Lorvaren.SoftVis.Diagramming.Definition.DiagramConnectorId>;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming.Implementation
{
    /// <summary>
    /// Builds diagram snapshots (RoslynModelBasedDiagramState) that are based on a specific Roslyn incarnation of a modeling domain.
    /// It uses a state-builder pattern to create immutable snapshots that are never updated again.
    /// Thread-safety is not supported for a builder instance (it is not expected to have a lifetime longer than a command).
    /// Snapshots, however, could even survive the lifetime of the diagram store thus
    /// snapshot consumers should be thread-safe all the way until they release the reference to the snapshot.
    /// </summary>
    public sealed class RoslynModelBasedDiagramStateBuilder
        : ModelBasedDiagramStateBuilder, IRoslynModelBasedDiagramStateBuilder
    {
        // This index contains diagram node ids indexed by their payloads.
        // It is used by snapshots to efficiently translate payload to nodeId.
        private ImmutableDictionaryOfPayloadToNodeId _nodePayloadIndex;

        // This index contains connector ids indexed by their payloads.
        // It is used by snapshots to efficiently translate payload to connectorId.
        private ImmutableDictionaryOfPayloadToConnectorId _connectorPayloadIndex;

        /// <summary>
        /// This property hides the base ModelState and casts it, so it throws InvalidCastException
        /// if the base builder holds a model state that is not an IRoslynModelState.
        /// </summary>
        [NotNull] public new IRoslynModelState ModelState => (IRoslynModelState)base.ModelState;

        public RoslynModelBasedDiagramStateBuilder([NotNull] IDiagramStateFactory diagramStateFactory)
            : base(diagramStateFactory)
        {
            // Both indexes start empty and are only ever replaced, never mutated. Each snapshot
            // keeps the dictionary it was given, so later edits in the builder never change an
            // earlier snapshot.
            _nodePayloadIndex = System.Collections.Immutable.ImmutableDictionary
                .Create<RoslynSymbolId, DiagramNodeId>();
            _connectorPayloadIndex = System.Collections.Immutable.ImmutableDictionary
                .Create<RoslynConnectorId, DiagramConnectorId>();
        }

        [NotNull]
        public new IRoslynModelBasedDiagramState GetSnapshot() => (IRoslynModelBasedDiagramState)base.GetSnapshot();

        /// <summary>
        /// The base snapshot is wrapped with the indexes as they are now, so the snapshot's Roslyn
        /// lookups match its nodes and connectors for that version.
        /// </summary>
        [NotNull]
        protected override IDiagramState CreateSnapshot(long version) =>
            RoslynModelBasedDiagramState.Create(
                (ModelBasedDiagramState)base.CreateSnapshot(version),
                _nodePayloadIndex,
                _connectorPayloadIndex);

        public override bool AddNode(IDiagramNode newNode)
        {
            // The index is touched only after the base accepts the node, so a rejected add leaves
            // the index unchanged.
            var isSuccess = base.AddNode(newNode);
            if (isSuccess)
                UpdateNodePayloadIndex(newNode.Id, null, newNode.Payload);

            return isSuccess;
        }

        public override bool UpdateNodePayload(DiagramNodeId nodeId, object newPayload)
        {
            // The old payload must be read before the base update. Afterwards the node holds the
            // new payload, and the old symbol ids could no longer be removed from the index.
            var oldNode = TryGetMutableNode(nodeId);
            var oldPayload = oldNode.HasValue ? oldNode.Value.Payload : null;
            var isSuccess = base.UpdateNodePayload(nodeId, newPayload);
            if (isSuccess && oldNode.HasValue)
                UpdateNodePayloadIndex(nodeId, oldPayload, newPayload);

            return isSuccess;
        }

        public override bool RemoveNode(DiagramNodeId nodeId)
        {
            // The payload is read before removal because the node cannot be looked up once it is
            // gone.
            var oldNode = TryGetMutableNode(nodeId);
            var oldPayload = oldNode.HasValue ? oldNode.Value.Payload : null;
            var isSuccess = base.RemoveNode(nodeId);
            if (isSuccess && oldNode.HasValue)
                UpdateNodePayloadIndex(nodeId, oldPayload, null);

            return isSuccess;
        }

        public override bool AddConnector(IDiagramConnector newConnector)
        {
            var isSuccess = base.AddConnector(newConnector);
            if (isSuccess)
                UpdateConnectorPayloadIndex(newConnector.Id, null, newConnector.Payload);

            return isSuccess;
        }

        public override bool UpdateConnectorPayload(DiagramConnectorId connectorId, object newPayload)
        {
            var oldConnector = TryGetMutableConnector(connectorId);
            var oldPayload = oldConnector.HasValue ? oldConnector.Value.Payload : null;
            var isSuccess = base.UpdateConnectorPayload(connectorId, newPayload);
            if (isSuccess && oldConnector.HasValue)
                UpdateConnectorPayloadIndex(connectorId, oldPayload, newPayload);

            return isSuccess;
        }

        public override bool RemoveConnector(DiagramConnectorId connectorId)
        {
            var oldConnector = TryGetMutableConnector(connectorId);
            var oldPayload = oldConnector.HasValue ? oldConnector.Value.Payload : null;
            var isSuccess = base.RemoveConnector(connectorId);
            // If the connector was not found, oldPayload is null and newPayload is null, so the
            // index update below does nothing.
            if (isSuccess)
                UpdateConnectorPayloadIndex(connectorId, oldPayload, null);

            return isSuccess;
        }

        /// <summary>
        /// Old symbols are removed before new ones are set, so a symbol in both payloads still maps
        /// to nodeId at the end. SetItem replaces any existing entry, so a symbol maps to the node
        /// that most recently received it. Payloads of another type, or with null SymbolIds, leave
        /// the index unchanged.
        /// </summary>
        private void UpdateNodePayloadIndex(DiagramNodeId nodeId, object oldPayload, object newPayload)
        {
            if (oldPayload is RoslynDiagramNodeDescriptor oldRoslynDiagramNodeDescriptor && oldRoslynDiagramNodeDescriptor.SymbolIds != null)
            {
                foreach (var oldRoslynSymbolId in oldRoslynDiagramNodeDescriptor.SymbolIds)
                    _nodePayloadIndex = _nodePayloadIndex.Remove(oldRoslynSymbolId);
            }

            if (newPayload is RoslynDiagramNodeDescriptor newRoslynDiagramNodeDescriptor && newRoslynDiagramNodeDescriptor.SymbolIds != null)
            {
                foreach (var newRoslynSymbolId in newRoslynDiagramNodeDescriptor.SymbolIds)
                    _nodePayloadIndex = _nodePayloadIndex.SetItem(newRoslynSymbolId, nodeId);
            }
        }

        /// <summary>
        /// Each connector has exactly one key, its RoslynConnectorId. Removing before setting keeps
        /// the entry when the old and new payloads share the same id.
        /// </summary>
        private void UpdateConnectorPayloadIndex(DiagramConnectorId connectorId, object oldPayload, object newPayload)
        {
            if (oldPayload is IRoslynDiagramConnectorDescriptor roslynConnector)
                _connectorPayloadIndex = _connectorPayloadIndex.Remove(roslynConnector.RoslynConnectorId);

            if (newPayload is IRoslynDiagramConnectorDescriptor newRoslynConnector)
            {
                _connectorPayloadIndex = _connectorPayloadIndex.SetItem(newRoslynConnector.RoslynConnectorId, connectorId);
            }
        }

        /// <summary>
        /// Finds the diagram node id for a given Roslyn symbol id.
        /// </summary>
        /// <param name="roslynSymbolId">A roslyn symbol id</param>
        /// <returns>A diagram node id or Nothing if the symbol id is not found.</returns>
        [NotNull]
        public Maybe<DiagramNodeId> TryGetDiagramNodeIdByRoslynSymbolId(RoslynSymbolId roslynSymbolId) =>
            _nodePayloadIndex.TryGetValue(roslynSymbolId);

        /// <summary>
        /// Finds the diagram connector id for a given Roslyn relationship id.
        /// </summary>
        /// <param name="roslynRelationshipId">A Roslyn relationship id</param>
        /// <returns>A diagram connector id or Nothing if the connector id is not found.</returns>
        [NotNull]
        public Maybe<DiagramConnectorId> TryGetConnectorIdByRoslynRelationshipId(RoslynRelationshipId roslynRelationshipId)
        {
            // The fast path is a hash lookup. The linear feature search below runs only when this
            // misses.
            var payload = roslynRelationshipId.ToRoslynConnectorId();

            var result = _connectorPayloadIndex.TryGetValue(payload);
            if (result.HasValue)
                return result;

            return TryGetConnectorIdByRoslynRelationshipFeatures(roslynRelationshipId);
        }

        /// <summary>
        /// Find connectors whose relationship matches the given roslyn relationship id by comparing the relationship features.
        /// This is slow, O(n) where n=number of connectors, so should be used only when necessary (e.g. roslyn solution states).
        /// Hence it's a private method that is called from the public TryGetConnectorIdByRoslynRelationshipId only
        /// if the relationship id is not found in the payload index.
        /// </summary>
        /// <param name="roslynRelationshipId">A Roslyn relationship id.</param>
        /// <returns>A diagram connector id or Nothing if the connector id is not found.</returns>
        [NotNull]
        private Maybe<DiagramConnectorId> TryGetConnectorIdByRoslynRelationshipFeatures(
            RoslynRelationshipId roslynRelationshipId)
        {
            // An id that cannot be split into source, type and target yields Nothing rather than
            // throwing.
            var relationshipFeatures = roslynRelationshipId.TrySplit();
            if (!relationshipFeatures.HasValue)
                return Maybe<DiagramConnectorId>.Nothing;

            var (sourceSymbolId, relationshipType, targetSymbolId) = relationshipFeatures.Value;

            var sourceDiagramNodeIdMaybe = TryGetDiagramNodeIdByRoslynSymbolId(sourceSymbolId);
            var targetDiagramNodeIdMaybe = TryGetDiagramNodeIdByRoslynSymbolId(targetSymbolId);
            // Both endpoint symbols must already be shown as nodes. Otherwise no connector can
            // join them.
            if (!sourceDiagramNodeIdMaybe.HasValue || !targetDiagramNodeIdMaybe.HasValue)
                return Maybe<DiagramConnectorId>.Nothing;

            var connectorsWithRelationshipType =GetConnectors(sourceDiagramNodeIdMaybe.Value, relationshipType, targetDiagramNodeIdMaybe.Value);

            // When several connectors match, the first one in the collection's order is returned.
            return connectorsWithRelationshipType.Any() ? connectorsWithRelationshipType.First().Id.ToMaybe() : Maybe<DiagramConnectorId>.Nothing;
        }

        /// <summary>
        /// The builder passes itself, so the search state reflects its current, possibly
        /// unsnapshotted, contents.
        /// </summary>
        public SearchState GetDiagramNodeSearchState(DiagramNodeId diagramNodeId) =>
            RoslynModelBasedDiagramStateExtensions.GetDiagramNodeSearchState(this, diagramNodeId);

        public SearchState GetRelatedNodeSearchState(DiagramNodeId diagramNodeId, DirectedRelationshipType directedRelationshipType) =>
            RoslynModelBasedDiagramStateExtensions.GetRelatedNodeSearchState(this, diagramNodeId, directedRelationshipType);
    }
}
