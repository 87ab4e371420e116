/*
 * Holds a diagram's nodes, connectors and parent links in immutable dictionaries and answers
 * queries over them. Nodes and connectors are found by id. The hierarchy is kept only as a
 * child-to-parent map, so finding children scans the whole map, and a node with no entry in it is
 * a root. Connector queries likewise scan all connectors. Directed path searches over one
 * stereotype back the redundancy checks, which apply only to stereotypes the feature provider
 * calls transitive.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Graphs.TypeConstrained;
using Lorvaren.Util;
using Lorvaren.Util.Collections;

namespace Lorvaren.SoftVis.Diagramming.Implementation
{
    /// <summary>
    /// Immutable snapshot of a diagram: nodes, node hierarchy, connectors and properties.
    /// A builder makes changed copies of it, so a snapshot handed out never changes.
    /// </summary>
    public record DiagramState : IDiagramState
    {
        /// <summary>
        /// The maps hold the concrete records, while the public members hand them out as
        /// interfaces.
        /// </summary>
        internal ImmutableDictionary<DiagramNodeId, DiagramNode> NodeMap { get; init; }
        internal ImmutableDictionary<DiagramConnectorId, DiagramConnector> ConnectorMap { get; init; }
        /// <summary>
        /// Maps child id to parent id. A root has no entry, and because keys are unique a node has
        /// at most one parent.
        /// </summary>
        internal ImmutableDictionary<DiagramNodeId, DiagramNodeId> ParentMap { get; init; }

        /// <summary>
        /// Nothing in this type changes it; here it is read only by ToString.
        /// </summary>
        public long Version { get; internal init; }
        public IImmutableDictionary<string, object> Properties { get; internal init; }
        public IDiagramFeatureProvider DiagramFeatureProvider { get; }
        public IGraphConstraintProvider GraphConstraintProvider { get; }

        /// <summary>
        /// Starts with no nodes. A null feature provider is replaced by the default one, while the
        /// constraint provider may stay null. A duplicate property name makes ToImmutableDictionary
        /// throw.
        /// </summary>
        public DiagramState(IDiagramFeatureProvider diagramFeatureProvider = null, IGraphConstraintProvider graphConstraintProvider = null,
            params (string name, object value)[] properties)
        {
            NodeMap = ImmutableDictionary<DiagramNodeId, DiagramNode>.Empty;
            ConnectorMap = ImmutableDictionary<DiagramConnectorId, DiagramConnector>.Empty;
            ParentMap = ImmutableDictionary<DiagramNodeId, DiagramNodeId>.Empty;
            Properties = properties.ToImmutableDictionary(i => i.name, i => i.value);
            DiagramFeatureProvider = diagramFeatureProvider ?? DefaultDiagramFeatureProvider.Instance;
            GraphConstraintProvider = graphConstraintProvider;
        }

        public IEnumerable<IDiagramNode> Nodes => NodeMap.Values;
        public IEnumerable<IDiagramConnector> Connectors => ConnectorMap.Values;
        public IEnumerable<DiagramNodeId> NodeIds => NodeMap.Keys;
        public IEnumerable<DiagramConnectorId> ConnectorIds => ConnectorMap.Keys;
        public IImmutableDictionary<DiagramNodeId, DiagramNodeId> ChildNodeIdToParentNodeIdMap => ParentMap;
        public Rect2D Rect => GetRect(NodeIds);
        public int NodeCount => NodeMap.Count;
        public int ConnectorCount => ConnectorMap.Count;
        /// <summary>
        /// Looks at nodes only, so a state with properties but no nodes is still empty.
        /// </summary>
        public bool IsEmpty => NodeMap.IsEmpty;

        public bool ContainsNode(DiagramNodeId nodeId) => NodeMap.ContainsKey(nodeId);
        public bool ContainsConnector(DiagramConnectorId connectorId) => ConnectorMap.ContainsKey(connectorId);

        /// <summary>
        /// An unknown id throws KeyNotFoundException; TryGetNode returns no value instead.
        /// </summary>
        public IDiagramNode GetNode(DiagramNodeId nodeId) => NodeMap[nodeId];
        public Maybe<IDiagramNode> TryGetNode(DiagramNodeId nodeId) => NodeMap.TryGetValue(nodeId).Select(i => (IDiagramNode)i);
        public IDiagramConnector GetConnector(DiagramConnectorId connectorId) => ConnectorMap[connectorId];
        public Maybe<IDiagramConnector> TryGetConnector(DiagramConnectorId connectorId) => ConnectorMap.TryGetValue(connectorId).Select(i => (IDiagramConnector)i);

        /// <summary>
        /// A self-loop, whose source and target are both the node, appears once.
        /// </summary>
        public IEnumerable<IDiagramConnector> GetConnectors(DiagramNodeId nodeId)
            => ConnectorMap.Values.Where(i => i.SourceId == nodeId || i.TargetId == nodeId);

        public IReadOnlyCollection<IDiagramConnector> GetConnectors(DiagramNodeId sourceNodeId, string stereotype, DiagramNodeId targetNodeId)
            => ConnectorMap.Values.Where(i => i.SourceId == sourceNodeId && i.Stereotype == stereotype && i.TargetId == targetNodeId).ToList();

        public IEnumerable<IDiagramNode> GetRootNodes() => NodeMap.Values.Where(i => IsRootNode(i.Id));
        public bool IsRootNode(DiagramNodeId nodeId) => !ParentMap.ContainsKey(nodeId);
        public Maybe<DiagramNodeId> TryGetParentNodeId(DiagramNodeId nodeId) => ParentMap.TryGetValue(nodeId);
        /// <summary>
        /// Scans every parent link; the order of the returned ids follows the dictionary, not the
        /// order of insertion.
        /// </summary>
        public IEnumerable<DiagramNodeId> GetChildNodeIds(DiagramNodeId nodeId) => ParentMap.Where(i => i.Value == nodeId).Select(i => i.Key);
        public IEnumerable<IDiagramNode> GetChildNodes(DiagramNodeId nodeId) => GetChildNodeIds(nodeId).Select(GetNode);

        /// <summary>
        /// A child node is dependent when its stereotype says so: it is positioned by its parent, not by the layout.
        /// </summary>
        public bool IsDependentChildNode(DiagramNodeId nodeId)
            => ParentMap.ContainsKey(nodeId) && DiagramFeatureProvider.IsDependentNode(NodeMap[nodeId].Stereotype);

        /// <summary>
        /// Keeps the children that IsDependentChildNode accepts; a childless or unknown node gives
        /// an empty list.
        /// </summary>
        public IReadOnlyCollection<IDiagramNode> GetDependentChildNodes(DiagramNodeId nodeId)
            => GetChildNodeIds(nodeId).Where(IsDependentChildNode).Select(GetNode).ToList();

        /// <summary>
        /// Breadth-first from every root, so each node comes after its parent, and all nodes of one
        /// level come before the next.
        /// </summary>
        public IEnumerable<IDiagramNode> GetNodesInTopDownOrder()
        {
            var nodeIds = new Queue<DiagramNodeId>(GetRootNodes().Select(i => i.Id));
            while (nodeIds.Count > 0)
            {
                var nodeId = nodeIds.Dequeue();
                // Indexing NodeMap directly requires every id in ParentMap to be a node as well.
                yield return NodeMap[nodeId];

                foreach (var childNodeId in GetChildNodeIds(nodeId))
                    nodeIds.Enqueue(childNodeId);
            }
        }

        /// <summary>
        /// Each id must be a node, since NodeMap is indexed directly; Rect applies this to all
        /// nodes.
        /// </summary>
        public Rect2D GetRect(IEnumerable<DiagramNodeId> nodeIds) => nodeIds.Select(i => NodeMap[i].AbsoluteRect).Union();

        /// <summary>
        /// A value of another type gives no value, just as a missing name does; for example, a
        /// stored string read as bool yields Nothing.
        /// </summary>
        public Maybe<T> TryGetProperty<T>(string name)
            => Properties.TryGetValue(name, out var value) && value is T typedValue ? typedValue.ToMaybe() : Maybe<T>.Nothing;

        /// <summary>
        /// Excludes no connector, so a single direct connector between the two nodes already counts
        /// as a path.
        /// </summary>
        public bool ContainsPath(DiagramNodeId sourceNodeId, DiagramNodeId targetNodeId, string stereotype)
            => ContainsPath(sourceNodeId, targetNodeId, stereotype, excludedConnectorId: null);

        /// <summary>
        /// A transitive connector is redundant when the diagram shows a path of the same stereotype
        /// between its ends without it.
        /// </summary>
        public bool IsConnectorRedundant(IDiagramConnector connector)
            => DiagramFeatureProvider.IsTransitiveConnector(connector.Stereotype) &&
               ContainsPath(connector.SourceId, connector.TargetId, connector.Stereotype, connector.Id);

        /// <summary>
        /// Nothing is excluded, because the connector does not exist yet: with A→B and B→C of the
        /// stereotype present, a new A→C would be redundant.
        /// </summary>
        public bool WouldConnectorBeRedundant(DiagramNodeId sourceNodeId, DiagramNodeId targetNodeId, string stereotype)
            => DiagramFeatureProvider.IsTransitiveConnector(stereotype) &&
               ContainsPath(sourceNodeId, targetNodeId, stereotype);

        /// <summary>
        /// Breadth-first search along connectors of the stereotype, in their direction.
        /// </summary>
        private bool ContainsPath(DiagramNodeId sourceNodeId, DiagramNodeId targetNodeId, string stereotype, DiagramConnectorId? excludedConnectorId)
        {
            // The source starts as visited, so a loop back to it is not expanded again, and the
            // queue starts with the source alone.
            var visitedNodeIds = new HashSet<DiagramNodeId> { sourceNodeId };
            var nodeIds = new Queue<DiagramNodeId>(visitedNodeIds);
            while (nodeIds.Count > 0)
            {
                var nodeId = nodeIds.Dequeue();
                // Follows only outgoing connectors of the stereotype. In IsConnectorRedundant the
                // connector itself is skipped so that it cannot prove its own path; a null
                // exclusion never equals an id, so then nothing is skipped.
                var nextNodeIds = ConnectorMap.Values
                    .Where(i => i.SourceId == nodeId && i.Stereotype == stereotype && i.Id != excludedConnectorId)
                    .Select(i => i.TargetId);

                foreach (var nextNodeId in nextNodeIds)
                {
                    // Checked before the visited test, so meeting the target ends the search at
                    // once. Source A, target C, connectors A→B and B→C: A's step enqueues B, and
                    // B's step finds C. When source equals target, only a cycle back to it returns
                    // true.
                    if (nextNodeId == targetNodeId)
                        return true;

                    // Add returns false for a node already seen, so each node is expanded at most
                    // once and cycles end.
                    if (visitedNodeIds.Add(nextNodeId))
                        nodeIds.Enqueue(nextNodeId);
                }
            }

            // The queue ran out without meeting the target, for example when the source has no
            // outgoing connector of the stereotype.
            return false;
        }

        /// <summary>
        /// Sealed, so derived records keep this summary instead of generating their own member
        /// listing.
        /// </summary>
        public sealed override string ToString() => $"{GetType().Name} {{ v={Version}, nodes={NodeCount}, connectors={ConnectorCount} }}";
    }
}
