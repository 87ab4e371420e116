using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Graphs.TypeConstrained;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// An immutable object containing the current state of the diagram.
    /// </summary>
    public interface IDiagramState : IDiagramPathFinder
    {
        /// <summary>
        /// An incremental version number that reflects changes in the number of nodes and connectors.
        /// </summary>
        long Version { get; }

        /// <summary>
        /// All nodes in the diagram.
        /// </summary>
        IEnumerable<IDiagramNode> Nodes { get; }

        /// <summary>
        /// All connectors in the diagram.
        /// </summary>
        IEnumerable<IDiagramConnector> Connectors { get; }

        /// <summary>
        /// Fast access to diagram node IDs.
        /// </summary>
        IEnumerable<DiagramNodeId> NodeIds { get; }

        /// <summary>
        /// Fast access to diagram connector IDs.
        /// </summary>
        IEnumerable<DiagramConnectorId> ConnectorIds { get; }

        /// <summary>
        /// Maps a child-node id to its parent node id.
        /// </summary>
        IImmutableDictionary<DiagramNodeId, DiagramNodeId> ChildNodeIdToParentNodeIdMap { get; }

        /// <summary>
        /// A collection of name-value pairs that can be read anytime.
        /// </summary>
        IImmutableDictionary<string, object> Properties { get; }

        /// <summary>
        /// Encapsulates the available features, and their parameters, of this diagram.
        /// </summary>
        IDiagramFeatureProvider DiagramFeatureProvider { get; }

        /// <summary>
        /// Provides constraints about the connectors.
        /// </summary>
        IGraphConstraintProvider GraphConstraintProvider { get; }

        /// <summary>
        /// The overall spatial rectangle (abolute positions) of the diagram.
        /// </summary>
        Rect2D Rect { get; }

        /// <summary>
        /// Kept consistent with the Nodes and Connectors collections.
        /// </summary>
        int NodeCount { get; }
        int ConnectorCount { get; }
        /// <summary>
        /// True when the state has no nodes.
        /// </summary>
        bool IsEmpty { get; }

        bool ContainsNode(DiagramNodeId nodeId);
        bool ContainsConnector(DiagramConnectorId connectorId);

        /// <summary>
        /// GetNode expects the node to exist, while TryGetNode returns no value when it is missing.
        /// </summary>
        IDiagramNode GetNode(DiagramNodeId nodeId);
        Maybe<IDiagramNode> TryGetNode(DiagramNodeId nodeId);
        IDiagramConnector GetConnector(DiagramConnectorId connectorId);
        Maybe<IDiagramConnector> TryGetConnector(DiagramConnectorId connectorId);

        /// <summary>
        /// Connectors where the node is either the source or the target.
        /// </summary>
        IEnumerable<IDiagramConnector> GetConnectors(DiagramNodeId nodeId);
        /// <summary>
        /// Returns an empty collection when no connector matches.
        /// </summary>
        IReadOnlyCollection<IDiagramConnector> GetConnectors(DiagramNodeId sourceNodeId, string stereotype, DiagramNodeId targetNodeId);

        /// <summary>
        /// Root nodes are those with no entry in ChildNodeIdToParentNodeIdMap.
        /// </summary>
        IEnumerable<IDiagramNode> GetRootNodes();
        bool IsRootNode(DiagramNodeId nodeId);
        /// <summary>
        /// Returns no value for root nodes and unknown nodes.
        /// </summary>
        Maybe<DiagramNodeId> TryGetParentNodeId(DiagramNodeId nodeId);
        IEnumerable<DiagramNodeId> GetChildNodeIds(DiagramNodeId nodeId);
        IEnumerable<IDiagramNode> GetChildNodes(DiagramNodeId nodeId);
        bool IsDependentChildNode(DiagramNodeId nodeId);
        IReadOnlyCollection<IDiagramNode> GetDependentChildNodes(DiagramNodeId nodeId);

        /// <summary>
        /// Parents come before their children, so sizes can be derived from the top down.
        /// </summary>
        IEnumerable<IDiagramNode> GetNodesInTopDownOrder();

        /// <summary>
        /// The bounding rectangle, in absolute coordinates, of the given nodes.
        /// </summary>
        Rect2D GetRect(IEnumerable<DiagramNodeId> nodeIds);

        /// <summary>
        /// Returns no value when the property is missing.
        /// </summary>
        Maybe<T> TryGetProperty<T>(string name);
    }
}
