/*
 * Wraps a model-based diagram snapshot together with two immutable lookup indexes: one maps Roslyn
 * symbol ids to diagram node ids, and the other maps Roslyn connector ids to diagram connector
 * ids. Instances come only from the static Create and Empty factories. The builder's
 * CreateSnapshot passes the base snapshot and its current indexes to Create. Almost every member
 * forwards to the wrapped state, and only the two Roslyn lookups read the indexes. The wrapped
 * state and the dictionaries are immutable, so a snapshot keeps the same contents after the
 * builder goes on changing.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Diagramming.Implementation.ModelBased;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Graphs.TypeConstrained;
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
    /// Represents the state of a Roslyn-based model-based diagram.
    /// Encapsulates an instance of a ModelBasedDiagramState,
    /// exposes the same API and adds some Roslyn-related extensions.
    /// Immutable thread-safe snapshot of all mutable portions of the diagram (nodes, node hierarchy, connectors, diagram properties, etc).
    /// </summary>
    public sealed class RoslynModelBasedDiagramState : IRoslynModelBasedDiagramState
    {
        /// <summary>
        /// The wrapped base snapshot, which all non-Roslyn members delegate to. The two indexes
        /// below are stored as given, not copied. Sharing them with the builder holds up because
        /// the builder's Remove and SetItem calls produce new dictionaries instead of altering ones
        /// already handed over. In the node index, each symbol id of a node descriptor maps to that
        /// node, so one node can appear under several keys.
        /// </summary>
        private readonly ModelBasedDiagramState _modelBasedDiagramState;

        // This index contains diagram node ids indexed by their payloads.
        private readonly ImmutableDictionaryOfPayloadToNodeId _nodePayloadIndex;

        // This index contains connector ids indexed by their payloads.
        private readonly ImmutableDictionaryOfPayloadToConnectorId _connectorPayloadIndex;

        /// <summary>
        /// Casts the wrapped model state. If that state does not implement IRoslynModelState, this
        /// throws InvalidCastException when the property is read, not when the snapshot is
        /// constructed.
        /// </summary>
        [NotNull] public IRoslynModelState ModelState => (IRoslynModelState) _modelBasedDiagramState.ModelState;
        /// <summary>
        /// Explicit interface implementation that returns the same object uncast, so callers
        /// holding the base interface never reach the cast above.
        /// </summary>
        [NotNull] IModelState IModelBasedDiagramState.ModelState => _modelBasedDiagramState.ModelState;

        /// <summary>
        /// Builds an empty base state from the given factory, providers and properties, and pairs
        /// it with empty indexes. Both Roslyn lookups therefore return Nothing until a builder adds
        /// nodes or connectors.
        /// </summary>
        [NotNull]
        public static RoslynModelBasedDiagramState Empty(
            [NotNull] IModelStateFactory modelStateFactory,
            [CanBeNull] IDiagramFeatureProvider diagramFeatureProvider = null,
            [CanBeNull] IGraphConstraintProvider graphConstraintProvider = null,
            params (string name, object value)[] properties)
            => Create(
                ModelBasedDiagramState.Empty(
                    modelStateFactory,
                    diagramFeatureProvider,
                    graphConstraintProvider,
                    properties),
                ImmutableDictionary<RoslynSymbolId, DiagramNodeId>.Empty,
                ImmutableDictionary<RoslynConnectorId, DiagramConnectorId>.Empty);

        /// <summary>
        /// The indexes must describe the same nodes and connectors as the base state. Nothing here
        /// checks that, so the builder that keeps them in step is the expected caller.
        /// </summary>
        [NotNull]
        public static RoslynModelBasedDiagramState Create(
            [NotNull] ModelBasedDiagramState modelBasedDiagramState,
            [NotNull] ImmutableDictionaryOfPayloadToNodeId nodePayloadIndex,
            [NotNull] ImmutableDictionaryOfPayloadToConnectorId connectorPayloadIndex) =>
            new RoslynModelBasedDiagramState(modelBasedDiagramState, nodePayloadIndex, connectorPayloadIndex);

        /// <summary>
        /// Private, so all construction goes through Create or Empty.
        /// </summary>
        private RoslynModelBasedDiagramState(
            [NotNull] ModelBasedDiagramState modelBasedDiagramState, 
            [NotNull] ImmutableDictionaryOfPayloadToNodeId nodePayloadIndex,
            [NotNull] ImmutableDictionaryOfPayloadToConnectorId connectorPayloadIndex)
        {
            _modelBasedDiagramState = modelBasedDiagramState;
            _nodePayloadIndex = nodePayloadIndex;
            _connectorPayloadIndex = connectorPayloadIndex;
        }

        /// <summary>
        /// Finds a diagram node id based on a Roslyn symbol id.
        /// </summary>
        /// <param name="roslynSymbolId">A Roslyn symbol id/</param>
        /// <returns>A diagram node id if found, Nothing otherwise.</returns>
        [NotNull]
        public Maybe<DiagramNodeId> TryGetDiagramNodeIdByRoslynSymbolId(RoslynSymbolId roslynSymbolId) =>
            _nodePayloadIndex.TryGetValue(roslynSymbolId);

        /// <summary>
        /// Finds a diagram connector id based on a Roslyn relationship id.
        /// Uses the payload index.
        /// </summary>
        /// <param name="roslynRelationshipId">A Roslyn relationship id</param>
        /// <returns>A diagram connector id if found, Nothing otherwise.</returns>
        [NotNull]
        public Maybe<DiagramConnectorId> TryGetConnectorIdByRoslynRelationshipId(RoslynRelationshipId roslynRelationshipId)
        {
            // The relationship id is converted to the connector id key used by the index. The
            // builder stores keys taken from IRoslynDiagramConnectorDescriptor.RoslynConnectorId,
            // so a lookup hits only when both produce equal ids.
            var connectorId = roslynRelationshipId.ToRoslynConnectorId();
            var result = _connectorPayloadIndex.TryGetValue(connectorId);
            // Unlike the builder's method of the same name, a miss here returns Nothing directly.
            // It does not fall back to matching the source node, relationship type and target
            // node.
            if (result.HasValue)
                return result;

            return Maybe<DiagramConnectorId>.Nothing;
        }

        /// <summary>
        /// Delegates to a static helper, passing this snapshot as the state to search.
        /// </summary>
        public SearchState GetDiagramNodeSearchState(DiagramNodeId diagramNodeId) =>
            RoslynModelBasedDiagramStateExtensions.GetDiagramNodeSearchState(this, diagramNodeId);

        /// <summary>
        /// Same delegation, with the directed relationship type passed through unchanged.
        /// </summary>
        public SearchState GetRelatedNodeSearchState(DiagramNodeId diagramNodeId, DirectedRelationshipType directedRelationshipType) =>
            RoslynModelBasedDiagramStateExtensions.GetRelatedNodeSearchState(this, diagramNodeId, directedRelationshipType);

        /// <summary>
        /// Includes the version, the model state and the wrapped state's own text, but not the
        /// contents of the two indexes.
        /// </summary>
        public override string ToString() => 
            $"{nameof(RoslynModelBasedDiagramState)} {{ v={Version}, {nameof(ModelState)}={ModelState}, DiagramState={_modelBasedDiagramState} }}";

        /// <summary>
        /// From here on each member forwards to the wrapped base snapshot unchanged, so none of
        /// their results consult the Roslyn indexes.
        /// </summary>
        public long Version => _modelBasedDiagramState.Version;
        public IEnumerable<IDiagramNode> Nodes => _modelBasedDiagramState.Nodes;
        public IEnumerable<IDiagramConnector> Connectors => _modelBasedDiagramState.Connectors;
        public IEnumerable<DiagramNodeId> NodeIds => _modelBasedDiagramState.NodeIds;
        public IEnumerable<DiagramConnectorId> ConnectorIds => _modelBasedDiagramState.ConnectorIds;
        public IImmutableDictionary<DiagramNodeId, DiagramNodeId> ChildNodeIdToParentNodeIdMap => _modelBasedDiagramState.ChildNodeIdToParentNodeIdMap;
        public IImmutableDictionary<string, object> Properties => _modelBasedDiagramState.Properties;
        public IDiagramFeatureProvider DiagramFeatureProvider => _modelBasedDiagramState.DiagramFeatureProvider;
        public IGraphConstraintProvider GraphConstraintProvider => _modelBasedDiagramState.GraphConstraintProvider;
        public Rect2D Rect => _modelBasedDiagramState.Rect;
        public int NodeCount => _modelBasedDiagramState.NodeCount;
        public int ConnectorCount => _modelBasedDiagramState.ConnectorCount;
        public bool IsEmpty => _modelBasedDiagramState.IsEmpty;
        public bool ContainsNode(DiagramNodeId nodeId) => _modelBasedDiagramState.ContainsNode(nodeId);
        public bool ContainsConnector(DiagramConnectorId connectorId) => _modelBasedDiagramState.ContainsConnector(connectorId);
        public bool ContainsPath(DiagramNodeId sourceNodeId, DiagramNodeId targetNodeId, string stereotype) => _modelBasedDiagramState.ContainsPath(sourceNodeId, targetNodeId, stereotype);
        public bool IsConnectorRedundant(IDiagramConnector connector) => _modelBasedDiagramState.IsConnectorRedundant(connector);
        public bool WouldConnectorBeRedundant(DiagramNodeId sourceNodeId, DiagramNodeId targetNodeId, string stereotype) => _modelBasedDiagramState.WouldConnectorBeRedundant(sourceNodeId, targetNodeId, stereotype);
        public IDiagramNode GetNode(DiagramNodeId nodeId) => _modelBasedDiagramState.GetNode(nodeId);
        public Maybe<IDiagramNode> TryGetNode(DiagramNodeId nodeId) => _modelBasedDiagramState.TryGetNode(nodeId);
        public IDiagramConnector GetConnector(DiagramConnectorId connectorId) => _modelBasedDiagramState.GetConnector(connectorId);
        public Maybe<IDiagramConnector> TryGetConnector(DiagramConnectorId connectorId) => _modelBasedDiagramState.TryGetConnector(connectorId);
        public IEnumerable<IDiagramConnector> GetConnectors(DiagramNodeId nodeId) => _modelBasedDiagramState.GetConnectors(nodeId);
        public IReadOnlyCollection<IDiagramConnector> GetConnectors(DiagramNodeId sourceNodeId, string stereotype, DiagramNodeId targetNodeId) => _modelBasedDiagramState.GetConnectors(sourceNodeId, stereotype, targetNodeId);
        public IEnumerable<IDiagramNode> GetRootNodes() => _modelBasedDiagramState.GetRootNodes();
        public bool IsRootNode(DiagramNodeId nodeId) => _modelBasedDiagramState.IsRootNode(nodeId);
        public Maybe<DiagramNodeId> TryGetParentNodeId(DiagramNodeId nodeId) => _modelBasedDiagramState.TryGetParentNodeId(nodeId);
        public IEnumerable<DiagramNodeId> GetChildNodeIds(DiagramNodeId nodeId) => _modelBasedDiagramState.GetChildNodeIds(nodeId);
        public IEnumerable<IDiagramNode> GetChildNodes(DiagramNodeId nodeId) => _modelBasedDiagramState.GetChildNodes(nodeId);
        public bool IsDependentChildNode(DiagramNodeId nodeId) => _modelBasedDiagramState.IsDependentChildNode(nodeId);
        public IReadOnlyCollection<IDiagramNode> GetDependentChildNodes(DiagramNodeId nodeId) => _modelBasedDiagramState.GetDependentChildNodes(nodeId);
        public IEnumerable<IDiagramNode> GetNodesInTopDownOrder() => _modelBasedDiagramState.GetNodesInTopDownOrder();
        public Rect2D GetRect(IEnumerable<DiagramNodeId> nodeIds) => _modelBasedDiagramState.GetRect(nodeIds);
        public Maybe<T> TryGetProperty<T>(string name) => _modelBasedDiagramState.TryGetProperty<T>(name);
        public bool ContainsModelNode(ModelNodeId modelNodeId) => _modelBasedDiagramState.ContainsModelNode(modelNodeId);
        public bool ContainsRelationship(ModelRelationshipId relationshipId) => _modelBasedDiagramState.ContainsRelationship(relationshipId);
        public IEnumerable<ModelNodeId> GetModelNodeIds(DiagramNodeId diagramNodeId) => _modelBasedDiagramState.GetModelNodeIds(diagramNodeId);
        public IEnumerable<ModelRelationshipId> GetModelRelationshipIds(DiagramConnectorId connectorId) => _modelBasedDiagramState.GetModelRelationshipIds(connectorId);
        /// <summary>
        /// Resolves model node ids through the base state's own lookup. Roslyn symbol ids go
        /// through TryGetDiagramNodeIdByRoslynSymbolId instead.
        /// </summary>
        public Maybe<DiagramNodeId> TryGetDiagramNodeIdByModelNodeId(ModelNodeId modelNodeId) => _modelBasedDiagramState.TryGetDiagramNodeIdByModelNodeId(modelNodeId);
        public Maybe<DiagramConnectorId> TryGetConnectorIdByRelationshipId(ModelRelationshipId relationshipId) => _modelBasedDiagramState.TryGetConnectorIdByRelationshipId(relationshipId);
        /// <summary>
        /// Answered by the base state's rules alone; the connector payload index plays no part in
        /// the result.
        /// </summary>
        public bool CanBeAddedAsConnector(IModelRelationship relationship) => _modelBasedDiagramState.CanBeAddedAsConnector(relationship);
    }
}
