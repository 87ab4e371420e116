/*
 * Keeps a diagram as one immutable DiagramState record and edits it by swapping in changed copies
 * built with with-expressions and immutable-collection operations. Nodes, connectors, parent links
 * and properties sit in separate maps. Removing a node first removes its connectors through
 * RemoveConnector, and a connector is only added when both end nodes exist. Version rises only
 * when nodes or connectors are added or removed, and GetSnapshot stamps that count onto the copy
 * it returns. Node size and position changes come in forced and guarded pairs linked by per-node
 * concurrency tokens, and all queries read whatever state is held at the time of the call.
 */
using System;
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
    /// Mutable diagram state. Each update replaces the held immutable state with a changed copy,
    /// so snapshots are cheap and never change afterwards. Not thread-safe.
    /// Every update returns false, and changes nothing, when its target is missing or already
    /// holds the new value.
    /// </summary>
    public class DiagramStateBuilder : IDiagramStateBuilder
    {
        /// <summary>
        /// The current contents; its runtime type is that of the state the factory created.
        /// </summary>
        protected DiagramState State { get; set; }

        /// <summary>
        /// Counts structural changes only: node and connector additions and removals. Parent, field
        /// and property updates change State but leave this number as it is.
        /// </summary>
        public long Version { get; private set; }

        public DiagramStateBuilder(IDiagramStateFactory diagramStateFactory)
        {
            // The cast needs the factory to return a DiagramState; any other IDiagramState throws
            // here. The starting Version is taken from that empty state.
            State = (DiagramState)diagramStateFactory.CreateEmpty();
            Version = State.Version;
        }

        public IDiagramState GetSnapshot() => CreateSnapshot(Version);

        /// <summary>
        /// A with-expression copies the record's runtime type, so a state subclass made by the
        /// factory stays that subclass in snapshots.
        /// </summary>
        protected virtual IDiagramState CreateSnapshot(long version) => State with { Version = version };

        public virtual bool AddNode(IDiagramNode newNode)
        {
            // A duplicate id is refused rather than overwritten, because Add on the immutable map
            // would throw.
            if (State.NodeMap.ContainsKey(newNode.Id))
                return false;

            State = State with { NodeMap = State.NodeMap.Add(newNode.Id, DiagramNode.From(newNode)) };
            Version++;
            return true;
        }

        /// <summary>
        /// Refuses a parent that is missing or that is the node itself or one of its descendants.
        /// </summary>
        public bool UpdateNodeParent(DiagramNodeId childNodeId, DiagramNodeId? newParentNodeId)
        {
            // This also catches a request to clear the parent of a root node: null equals null, so
            // nothing changes and false is returned.
            if (!ContainsNode(childNodeId) || TryGetParentNodeId(childNodeId).ToNullable() == newParentNodeId)
                return false;

            if (newParentNodeId == null)
            {
                // Reaching here means the child had a parent, so the removal always changes the
                // map.
                State = State with { ParentMap = State.ParentMap.Remove(childNodeId) };
                return true;
            }

            // This refuses cycles. Example: A is the parent of B, and A is asked to move under B.
            // The walk from B reaches A, so the request is refused.
            if (!ContainsNode(newParentNodeId.Value) || IsSelfOrDescendant(newParentNodeId.Value, childNodeId))
                return false;

            State = State with { ParentMap = State.ParentMap.SetItem(childNodeId, newParentNodeId.Value) };
            return true;
        }

        /// <summary>
        /// Walks upward from nodeId through parent links until a root is reached. It ends because
        /// UpdateNodeParent never stores a link that would close a cycle.
        /// </summary>
        private bool IsSelfOrDescendant(DiagramNodeId nodeId, DiagramNodeId ancestorNodeId)
        {
            for (DiagramNodeId? i = nodeId; i != null; i = TryGetParentNodeId(i.Value).ToNullable())
            {
                if (i == ancestorNodeId)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Each setter returns false for an unknown node or a value equal to the current one,
        /// because UpdateNode compares the old and new records.
        /// </summary>
        public bool UpdateNodeName(DiagramNodeId nodeId, string newName) => UpdateNode(nodeId, i => i with { Name = newName });
        public bool UpdateNodeStereotype(DiagramNodeId nodeId, string newStereotype) => UpdateNode(nodeId, i => i with { Stereotype = newStereotype });
        public bool UpdateNodeTooltip(DiagramNodeId nodeId, string newTooltip) => UpdateNode(nodeId, i => i with { Tooltip = newTooltip });
        public virtual bool UpdateNodePayload(DiagramNodeId nodeId, object newPayload) => UpdateNode(nodeId, i => i with { Payload = newPayload });
        public bool UpdatePreferredHeaderSize(DiagramNodeId nodeId, Size2D newSize) => UpdateNode(nodeId, i => i with { PreferredHeaderSize = newSize });
        public bool UpdateNodeChildrenAreaTopLeft(DiagramNodeId nodeId, Vector2D newChildrenAreaTopLeft) => UpdateNode(nodeId, i => i with { ChildrenAreaTopLeft = newChildrenAreaTopLeft });
        public bool UpdateNodeChildrenAreaSize(DiagramNodeId nodeId, Size2D newChildrenAreaSize) => UpdateNode(nodeId, i => i with { ChildrenAreaSize = newChildrenAreaSize });
        public bool UpdateNodeHeaderSize(DiagramNodeId nodeId, Size2D newHeaderSize) => UpdateNode(nodeId, i => i with { HeaderSize = newHeaderSize });
        public bool UpdateNodeLayoutMode(DiagramNodeId nodeId, DiagramShapeLayoutMode newLayoutMode) => UpdateNode(nodeId, i => i with { LayoutMode = newLayoutMode });

        public bool ForcedUpdateNodeSizeWithFixedTopLeft(DiagramNodeId nodeId, Size2D newSize, out int concurrencyToken)
        {
            // The change is applied only when the size differs. Each applied change raises the
            // size token by one, which makes earlier guarded updates stale.
            var isUpdated = UpdateNode(nodeId, i => i with { NodeTotalSize = newSize, SizeConcurrencyToken = i.SizeConcurrencyToken + 1 }, i => i.NodeTotalSize != newSize);
            // This reports the token after the call, whether or not it changed. For a missing
            // node, Maybe's default value is used.
            concurrencyToken = TryGetMutableNode(nodeId).Select(i => i.SizeConcurrencyToken).ToValueOrDefault();
            return isUpdated;
        }

        /// <summary>
        /// Applied only while the node's size token still equals the one the caller holds. Example:
        /// a forced update moves the token from 3 to 4, so a guarded update carrying 3 is refused.
        /// This method does not change the token.
        /// </summary>
        public bool GuardedUpdateNodeSizeWithFixedTopLeft(DiagramNodeId nodeId, Size2D newSize, int concurrencyToken)
            => UpdateNode(nodeId, i => i with { NodeTotalSize = newSize }, i => i.SizeConcurrencyToken == concurrencyToken);

        public bool ForcedUpdateNodeAbsoluteTopLeft(DiagramNodeId nodeId, Point2D newTopLeft, out int concurrencyToken)
        {
            // Same scheme as the size pair, using the separate position token, so moves and
            // resizes never invalidate each other.
            var isUpdated = UpdateNode(nodeId, i => i with { AbsoluteTopLeft = newTopLeft, PositionConcurrencyToken = i.PositionConcurrencyToken + 1 }, i => i.AbsoluteTopLeft != newTopLeft);
            concurrencyToken = TryGetMutableNode(nodeId).Select(i => i.PositionConcurrencyToken).ToValueOrDefault();
            return isUpdated;
        }

        public bool GuardedUpdateNodeAbsoluteTopLeft(DiagramNodeId nodeId, Point2D newTopLeft, int concurrencyToken)
            => UpdateNode(nodeId, i => i with { AbsoluteTopLeft = newTopLeft }, i => i.PositionConcurrencyToken == concurrencyToken);

        /// <summary>
        /// Applies the update when the node exists and the condition holds; reports whether the node changed.
        /// </summary>
        private bool UpdateNode(DiagramNodeId nodeId, Func<DiagramNode, DiagramNode> update, Func<DiagramNode, bool> condition = null)
        {
            // With no condition given, the null-conditional result is null rather than false, so
            // the update goes ahead.
            if (!State.NodeMap.TryGetValue(nodeId, out var node) || condition?.Invoke(node) == false)
                return false;

            var newNode = update(node);
            // Record equality makes an update that produces an identical node a no-op that reports
            // false.
            if (newNode == node)
                return false;

            State = State with { NodeMap = State.NodeMap.SetItem(nodeId, newNode) };
            return true;
        }

        /// <summary>
        /// The node's connectors are removed first; its children become root nodes.
        /// </summary>
        public virtual bool RemoveNode(DiagramNodeId nodeId)
        {
            if (!ContainsNode(nodeId))
                return false;

            // Each connector is removed through the virtual RemoveConnector, so overrides run and
            // Version rises once per connector, before the node's own increment.
            foreach (var connectorId in GetConnectors(nodeId).Select(i => i.Id).ToList())
                RemoveConnector(connectorId);

            var childNodeIds = GetChildNodeIds(nodeId).ToList();
            State = State with
            {
                NodeMap = State.NodeMap.Remove(nodeId),
                ParentMap = State.ParentMap.Remove(nodeId).RemoveRange(childNodeIds)
            };
            Version++;
            return true;
        }

        /// <summary>
        /// Both ends must be in the diagram.
        /// </summary>
        public virtual bool AddConnector(IDiagramConnector newConnector)
        {
            // Duplicate ids and connectors with a missing source or target are refused.
            if (ContainsConnector(newConnector.Id) || !ContainsNode(newConnector.SourceId) || !ContainsNode(newConnector.TargetId))
                return false;

            State = State with { ConnectorMap = State.ConnectorMap.Add(newConnector.Id, DiagramConnector.From(newConnector)) };
            Version++;
            return true;
        }

        public bool UpdateConnectorRoute(DiagramConnectorId connectorId, Route newRoute) => UpdateConnector(connectorId, i => i with { Route = newRoute });
        public virtual bool UpdateConnectorPayload(DiagramConnectorId connectorId, object newPayload) => UpdateConnector(connectorId, i => i with { Payload = newPayload });

        private bool UpdateConnector(DiagramConnectorId connectorId, Func<DiagramConnector, DiagramConnector> update)
        {
            // The connector version of UpdateNode, without a condition. It returns false for a
            // missing connector or an equal result.
            if (!State.ConnectorMap.TryGetValue(connectorId, out var connector))
                return false;

            var newConnector = update(connector);
            if (newConnector == connector)
                return false;

            State = State with { ConnectorMap = State.ConnectorMap.SetItem(connectorId, newConnector) };
            return true;
        }

        public virtual bool RemoveConnector(DiagramConnectorId connectorId)
        {
            if (!ContainsConnector(connectorId))
                return false;

            // Removing a connector does not touch the nodes or the parent links.
            State = State with { ConnectorMap = State.ConnectorMap.Remove(connectorId) };
            Version++;
            return true;
        }

        public bool AddOrUpdateProperty(string name, object value)
        {
            // Object.Equals handles null on either side. An existing key holding an equal value
            // counts as unchanged, while a new key is always added, even with a null value.
            if (State.Properties.TryGetValue(name, out var oldValue) && Equals(oldValue, value))
                return false;

            State = State with { Properties = State.Properties.SetItem(name, value) };
            return true;
        }

        public bool RemoveProperty(string name)
        {
            if (!State.Properties.ContainsKey(name))
                return false;

            // Properties never change Version.
            State = State with { Properties = State.Properties.Remove(name) };
            return true;
        }

        /// <summary>
        /// This returns the concrete record rather than the interface, so subclasses can read
        /// fields such as the concurrency tokens.
        /// </summary>
        protected Maybe<DiagramNode> TryGetMutableNode(DiagramNodeId nodeId) => State.NodeMap.TryGetValue(nodeId);
        protected Maybe<DiagramConnector> TryGetMutableConnector(DiagramConnectorId connectorId) => State.ConnectorMap.TryGetValue(connectorId);

        /// <summary>
        /// Each member forwards to the State held at the moment of the call. An enumerable obtained
        /// earlier keeps reading that older immutable state after later updates.
        /// </summary>
        public IEnumerable<IDiagramNode> Nodes => State.Nodes;
        public IEnumerable<IDiagramConnector> Connectors => State.Connectors;
        public IEnumerable<DiagramNodeId> NodeIds => State.NodeIds;
        public IEnumerable<DiagramConnectorId> ConnectorIds => State.ConnectorIds;
        public IImmutableDictionary<DiagramNodeId, DiagramNodeId> ChildNodeIdToParentNodeIdMap => State.ChildNodeIdToParentNodeIdMap;
        public IImmutableDictionary<string, object> Properties => State.Properties;
        public IDiagramFeatureProvider DiagramFeatureProvider => State.DiagramFeatureProvider;
        public IGraphConstraintProvider GraphConstraintProvider => State.GraphConstraintProvider;
        public Rect2D Rect => State.Rect;
        public int NodeCount => State.NodeCount;
        public int ConnectorCount => State.ConnectorCount;
        public bool IsEmpty => State.IsEmpty;
        public bool ContainsNode(DiagramNodeId nodeId) => State.ContainsNode(nodeId);
        public bool ContainsConnector(DiagramConnectorId connectorId) => State.ContainsConnector(connectorId);
        public bool ContainsPath(DiagramNodeId sourceNodeId, DiagramNodeId targetNodeId, string stereotype) => State.ContainsPath(sourceNodeId, targetNodeId, stereotype);
        public bool IsConnectorRedundant(IDiagramConnector connector) => State.IsConnectorRedundant(connector);
        public bool WouldConnectorBeRedundant(DiagramNodeId sourceNodeId, DiagramNodeId targetNodeId, string stereotype) => State.WouldConnectorBeRedundant(sourceNodeId, targetNodeId, stereotype);
        public IDiagramNode GetNode(DiagramNodeId nodeId) => State.GetNode(nodeId);
        public Maybe<IDiagramNode> TryGetNode(DiagramNodeId nodeId) => State.TryGetNode(nodeId);
        public IDiagramConnector GetConnector(DiagramConnectorId connectorId) => State.GetConnector(connectorId);
        public Maybe<IDiagramConnector> TryGetConnector(DiagramConnectorId connectorId) => State.TryGetConnector(connectorId);
        public IEnumerable<IDiagramConnector> GetConnectors(DiagramNodeId nodeId) => State.GetConnectors(nodeId);
        public IReadOnlyCollection<IDiagramConnector> GetConnectors(DiagramNodeId sourceNodeId, string stereotype, DiagramNodeId targetNodeId) => State.GetConnectors(sourceNodeId, stereotype, targetNodeId);
        public IEnumerable<IDiagramNode> GetRootNodes() => State.GetRootNodes();
        public bool IsRootNode(DiagramNodeId nodeId) => State.IsRootNode(nodeId);
        public Maybe<DiagramNodeId> TryGetParentNodeId(DiagramNodeId nodeId) => State.TryGetParentNodeId(nodeId);
        public IEnumerable<DiagramNodeId> GetChildNodeIds(DiagramNodeId nodeId) => State.GetChildNodeIds(nodeId);
        public IEnumerable<IDiagramNode> GetChildNodes(DiagramNodeId nodeId) => State.GetChildNodes(nodeId);
        public bool IsDependentChildNode(DiagramNodeId nodeId) => State.IsDependentChildNode(nodeId);
        public IReadOnlyCollection<IDiagramNode> GetDependentChildNodes(DiagramNodeId nodeId) => State.GetDependentChildNodes(nodeId);
        public IEnumerable<IDiagramNode> GetNodesInTopDownOrder() => State.GetNodesInTopDownOrder();
        public Rect2D GetRect(IEnumerable<DiagramNodeId> nodeIds) => State.GetRect(nodeIds);
        public Maybe<T> TryGetProperty<T>(string name) => State.TryGetProperty<T>(name);
    }
}
