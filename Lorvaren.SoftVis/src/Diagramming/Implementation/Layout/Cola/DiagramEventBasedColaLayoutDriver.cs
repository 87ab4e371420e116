/*
 * Mirrors a diagram's nodes and connectors into a Cola layout adapter and drives its iterations as
 * diagram events arrive. IterateLayout applies a batch of events in order. Each event updates the
 * LayoutDriverNode and LayoutDriverConnector records held in two id-keyed maps and is forwarded to
 * IDiagramColaAdapter. The adapter then runs one or more iterations, whose results are merged into
 * one DiagramLayoutInfo. Dependent child nodes stay out of the layout, and their connectors are
 * rerouted to the nearest ancestor that is in it. Connector stereotypes decide whether a vertical
 * hierarchy or downward-pointing constraint is placed between sibling endpoints, and horizontal
 * sibling constraints keep hierarchy children in sorted order; every public entry point takes the
 * same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.Events;
using Lorvaren.SoftVis.Diagramming.Definition.Layout;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.Util;
using Lorvaren.Util.Logging;
using MoreLinq;
using Serilog.Events;

namespace Lorvaren.SoftVis.Diagramming.Implementation.Layout.Cola
{
    /// <summary>
    /// An iterative layout algorithm based on Cola/Adaptagrams.
    /// Functions as a 'driver' that feeds diagramming events (node/connector changed/removed) into the algorithm.
    /// </summary>
    /// <remarks>
    /// Even a simple expand/collapse of a node can initiate multiple relayouts.
    /// The first layout is a graph-based preview layout. 
    /// The second is a constraint-based specific layout, it tends to undo some of the effects of the first layout.
    /// Possible third is an automatic edge-length setting and selective constraint adding/removing after the first
    /// two layouts' have settled actual positions and sizes.
    ///
    /// A node can be in one of the following layout modes:
    ///   Automatic: part of the auto graph layout, has layout position contraints
    ///   Manual: part of the auto graph layout, edges are pulled towards them
    ///   Free: node's position is not effected by the layout algorithm and other nodes do not avoid it.
    /// </remarks>
    public sealed class DiagramEventBasedColaLayoutDriver : IIterativeLayoutAlgorithm
    {
        /// <summary>
        /// Relative change in width or height, measured against the last recorded size, above which
        /// a node's connector lengths are recalculated; IsSignificantChange shows how the threshold
        /// is formed from it.
        /// </summary>
        private const double SignificantGroupSizeChangeRatio = 0.1;

        /// <summary>
        /// Shared result for fewer than two auto-arranged children; code in this class only reads
        /// it, with Contains and enumeration, so one instance can serve every node.
        /// </summary>
        private static readonly HashSet<(DiagramNodeId, DiagramNodeId)> EmptyNodeIdPairHashSet = new HashSet<(DiagramNodeId, DiagramNodeId)>();

        /// <summary>
        /// Receives every node, group, link and constraint change made here and performs the
        /// iterations.
        /// </summary>
        private readonly IDiagramColaAdapter _diagramColaAdapter;
        private readonly IDiagramFeatureProvider _diagramFeatureProvider;
        /// <summary>
        /// Holds every diagram node, whether in the layout or not; a node must be here before its
        /// dependent children and its connectors, because both look up their parent or endpoints by
        /// id.
        /// </summary>
        private readonly Dictionary<DiagramNodeId, LayoutDriverNode> _diagramNodeIdToLayoutDriverNodeMap = new Dictionary<DiagramNodeId, LayoutDriverNode>();
        /// <summary>
        /// Holds every connector, including those whose layout endpoints were rerouted to an
        /// ancestor node.
        /// </summary>
        private readonly Dictionary<DiagramConnectorId, LayoutDriverConnector> _connectorIdToLayoutDriverConnectorMap = new Dictionary<DiagramConnectorId, LayoutDriverConnector>();
        /// <summary>
        /// Passed to every LayoutDriverConnector at creation; it is built from the two link
        /// distances given to the constructor.
        /// </summary>
        private readonly ILayoutDriverConnectorParameterProvider _layoutDriverConnectorParameterProvider;

        /// <summary>
        /// Last issued constraint id; ResetCore does not clear it, so ids stay unique across
        /// resets.
        /// </summary>
        private long _lastConstraintId;

        /// <summary>
        /// The Alpha variable of the layout algorithm.
        /// A higher alpha value is the sign of a better layout.
        /// Alpha == 0 means that the algorithm converged, it won't calculate new layouts anymore.
        /// </summary>
        public double Alpha { get; private set; }

        /// <summary>
        /// Vertical gap for both hierarchy and downward-pointing Y constraints; it holds the same
        /// value as hierarchyLinkDistance.
        /// </summary>
        public double HierarchyNodeDistance { get; }
        /// <summary>
        /// Horizontal gap for the X constraints placed between adjacent auto-arranged siblings.
        /// </summary>
        public double SiblingDistance { get; }

        /// <summary>
        /// Guards both maps and the adapter; C# locks are re-entrant, so Reset can run inside
        /// IterateLayout when a DiagramClearedEvent arrives on the same thread.
        /// </summary>
        private readonly object _iterationLockObject = new object();

        /// <summary>
        /// A null feature provider falls back to DefaultDiagramFeatureProvider.Instance.
        /// hierarchyLinkDistance is used twice: as a link length input to the parameter provider
        /// and as the vertical gap of Y constraints.
        /// </summary>
        public DiagramEventBasedColaLayoutDriver(IDiagramColaAdapter diagramColaAdapter, IDiagramFeatureProvider diagramFeatureProvider = null,
            double linkDistance = 100, double hierarchyLinkDistance = 50, double siblingDistance = 10)
        {
            _diagramColaAdapter = diagramColaAdapter;
            _diagramFeatureProvider = diagramFeatureProvider ?? DefaultDiagramFeatureProvider.Instance;

            _layoutDriverConnectorParameterProvider = new LayoutDriverConnectorParameterProvider(
                linkDistance,
                hierarchyLinkDistance);

            HierarchyNodeDistance = hierarchyLinkDistance;
            SiblingDistance = siblingDistance;
        }

        /// <summary>
        /// Drops all tracked nodes and connectors, sets Alpha to 0 and resets the adapter, all
        /// under the iteration lock.
        /// </summary>
        public void Reset()
        {
            lock (_iterationLockObject)
            {
                ResetCore();
            }
        }

        /// <summary>
        /// Rebuilds the layout model from a complete diagram state rather than from events.
        /// </summary>
        public void Initialize(IDiagramState diagramState)
        {
            lock (_iterationLockObject)
            {
                ResetCore();

                // Nodes arrive top-down, so each parent is already in the map when AddNode looks
                // it up to register a dependent child.
                foreach (var diagramNode in diagramState.GetNodesInTopDownOrder())
                    AddNode(diagramNode, diagramState.TryGetParentNodeId(diagramNode.Id).ToNullable());

                // Connectors are added only after all nodes, because creating one resolves both
                // endpoints and their nearest in-layout ancestors through the node map.
                foreach (var connector in diagramState.Connectors)
                    AddConnector(connector, diagramState);

                _diagramColaAdapter.Stop();
            }
        }

        /// <summary>
        /// The enumerable from ApplyDiagramChangesToLayoutAndIterate is lazy: events are applied
        /// and iterations run only when CombineLayoutChanges enumerates it, which still happens
        /// inside the lock. Cancellation is checked before any work and again after each adapter
        /// iteration, so a cancelled call may leave part of the batch applied.
        /// </summary>
        public Maybe<DiagramLayoutInfo> IterateLayout(Maybe<DiagramEventBatch> maybeDiagramEventBatch, CancellationToken cancellationToken)
        {
            using (var op = OperationEx.Begin(LogEventLevel.Verbose, nameof(IterateLayout)))
            {
                lock (_iterationLockObject)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    var maybeLayoutChanges = ApplyDiagramChangesToLayoutAndIterate(maybeDiagramEventBatch, cancellationToken);
                    op.Complete();
                    return CombineLayoutChanges(maybeLayoutChanges);
                }
            }
        }

        /// <summary>
        /// Forwarded under the iteration lock so it cannot interleave with an iteration or an event
        /// batch.
        /// </summary>
        public void SeparateConnectedComponents()
        {
            lock (_iterationLockObject)
            {
                _diagramColaAdapter.SeparateConnectedComponents();
            }
        }

        /// <summary>
        /// Same locking as SeparateConnectedComponents.
        /// </summary>
        public void Untangle()
        {
            lock (_iterationLockObject)
            {
                _diagramColaAdapter.Untangle();
            }
        }

        /// <summary>
        /// Called by Reset and Initialize, which already hold the lock; the constraint id counter
        /// is left as it is.
        /// </summary>
        private void ResetCore()
        {
            _diagramNodeIdToLayoutDriverNodeMap.Clear();
            _connectorIdToLayoutDriverConnectorMap.Clear();
            Alpha = 0;
            _diagramColaAdapter.Reset();
        }

        /// <summary>
        /// Without a batch this yields a single plain iteration; with one, it yields every
        /// iteration produced while applying the batch.
        /// </summary>
        private IEnumerable<Maybe<DiagramLayoutInfo>> ApplyDiagramChangesToLayoutAndIterate(Maybe<DiagramEventBatch> maybeDiagramEventBatch, CancellationToken cancellationToken)
        {
            if (maybeDiagramEventBatch.HasValue)
                foreach (var layoutChange in ApplyDiagramEventsAndIterateLayout(maybeDiagramEventBatch.Value, cancellationToken))
                    yield return layoutChange;
            else
                yield return Iterate(cancellationToken);
        }

        /// <summary>
        /// Events are handled strictly in batch order, all against the batch's final state, which
        /// connector and parent updates read for paths and structure. A batch yields one result per
        /// drag-finished event plus one final iteration that always follows. Event types not listed
        /// here are ignored.
        /// </summary>
        private IEnumerable<Maybe<DiagramLayoutInfo>> ApplyDiagramEventsAndIterateLayout(DiagramEventBatch diagramEventBatch, CancellationToken cancellationToken)
        {
            var newDiagramState = diagramEventBatch.NewState;

            foreach (var diagramEvent in diagramEventBatch.Events)
            {
                switch (diagramEvent)
                {
                    case DiagramNodeAddedEvent e:
                        AddNode(e.NewNode, e.ParentNodeId);
                        break;
                    case DiagramNodeRemovedEvent e:
                        RemoveNode(e.RemovedNodeId);
                        break;
                    case DiagramConnectorAddedEvent e:
                        AddConnector(e.NewConnector, newDiagramState);
                        break;
                    case DiagramConnectorRemovedEvent e:
                        RemoveConnector(e.RemovedConnectorId);
                        break;
                    case DiagramNodeParentChangedEvent e:
                        UpdateParentNode(e.ChildNodeId, e.NewParentNodeId, newDiagramState);
                        break;
                    case DiagramNodeLayoutModeChangedEvent e:
                        UpdateNodeLayoutMode(e.DiagramNodeId, e.NewValue, newDiagramState);
                        break;
                    // Iterates mid-batch so the dragged position is laid out before later events
                    // in the same batch are applied.
                    case DiagramNodeDragFinishedEvent _:
                        yield return Iterate(cancellationToken);
                        break;
                    case DiagramNodeAbsoluteTopLeftChangedEvent e:
                        UpdateNodeTopLeft(e.DiagramNodeId, e.NewValue, e.ConcurrencyToken, e.ChangeReason);
                        break;
                    case DiagramNodeTotalSizeChangedEvent e:
                        UpdateNodeSize(e.DiagramNodeId, e.NewValue, e.ConcurrencyToken, e.ChangeReason);
                        break;
                    case DiagramNodeChildrenAreaTopLeftChangedEvent e:
                        UpdateNodeChildrenAreaTopLeft(e.DiagramNodeId, e.NewValue);
                        break;
                    case DiagramNodePreferredHeaderSizeChanged e:
                        UpdateNodePreferredHeaderSize(e.DiagramNodeId, e.NewValue);
                        break;
                    // Reset takes the lock again; this works because the lock is re-entrant and
                    // the caller already holds it.
                    case DiagramClearedEvent _:
                        Reset();
                        break;
                }
            }

            yield return Iterate(cancellationToken);
        }

        /// <summary>
        /// Moves a node to a new parent and handles any change in its layout membership. A node
        /// that leaves the layout hands its links to the new parent. A node that joins the layout
        /// takes back, from its old parent, the links that originally ended at it. A node that
        /// stays in the layout just has its parent and constraints updated.
        /// </summary>
        private void UpdateParentNode(DiagramNodeId childNodeId, DiagramNodeId? newParentNodeId, IDiagramState diagramState)
        {
            var childNode = GetNode(childNodeId);

            // Read before ParentId changes, since membership depends on whether the node has a
            // parent.
            var wasInLayout = childNode.IsInLayout;

            // Modify model.
            var oldParentNodeId = childNode.ParentId;
            childNode.ParentId = newParentNodeId;

            // Modify subscription.
            childNode.IsInLayout = IsLayoutSubjectNode(childNode.Stereotype, childNode.ParentId.HasValue);

            // A node without a parent never leaves the layout, so a non-null new parent is always
            // there to receive the links here.
            if (wasInLayout && !childNode.IsInLayout && newParentNodeId != null)
            {
                // Links move before the node is removed, so no link still ends at the node when
                // the adapter drops it.
                TransferLinks(childNode, GetNode(newParentNodeId.Value), diagramState);
                RemoveNodeFromLayout(childNode);
            }
            else if (!wasInLayout && childNode.IsInLayout)
            {
                AddNodeToLayout(childNode);

                // Rerouted links are looked for on the old parent, and only those whose original
                // endpoint is this node are taken back.
                if (oldParentNodeId != null)
                    TransferLinksToOriginalOwner(GetNode(oldParentNodeId.Value), childNode, diagramState);
            }
            else if (wasInLayout && childNode.IsInLayout)
            {
                _diagramColaAdapter.UpdateNodeParent(childNodeId, newParentNodeId);
                // Constraints require both endpoints to share a parent, so every connector of the
                // node is re-evaluated.
                TryUpdateConnectorConstraints(childNode, diagramState);
            }

            // DependentChildNodes bookkeeping: a node that was outside the layout leaves its old
            // parent's list, and a node now outside the layout joins its new parent's list. Both
            // steps skip an unchanged parent, so the lists gain no duplicate and lose no valid
            // entry.
            if (!wasInLayout && oldParentNodeId != null && oldParentNodeId != newParentNodeId)
                GetNode(oldParentNodeId.Value).DependentChildNodes.Remove(childNode);

            if (!childNode.IsInLayout && newParentNodeId != null && oldParentNodeId != newParentNodeId)
                GetNode(newParentNodeId.Value).DependentChildNodes.Add(childNode);
        }

        /// <summary>
        /// Re-homes every link of oldLinkOwnerNode onto newLinkOwnerNode. The collections are
        /// copied with ToList because RemoveConnectorFromLayout removes from them during the loop.
        /// </summary>
        private void TransferLinks(LayoutDriverNode oldLinkOwnerNode, LayoutDriverNode newLinkOwnerNode, IDiagramState diagramState)
        {
            foreach (var connector in oldLinkOwnerNode.IncomingConnectors.ToList())
            {
                RemoveConnectorFromLayout(connector);
                AddConnectorToLayout(connector, connector.LayoutSource, newLinkOwnerNode, diagramState);
            }

            foreach (var connector in oldLinkOwnerNode.OutgoingConnectors.ToList())
            {
                RemoveConnectorFromLayout(connector);
                AddConnectorToLayout(connector, newLinkOwnerNode, connector.LayoutTarget, diagramState);
            }
        }

        /// <summary>
        /// Reverse of TransferLinks for one node: only links whose original endpoint is
        /// originalLinkOwner leave oldLinkOwnerNode and end at that node again, and all other links
        /// stay.
        /// </summary>
        private void TransferLinksToOriginalOwner(LayoutDriverNode oldLinkOwnerNode, LayoutDriverNode originalLinkOwner, IDiagramState diagramState)
        {
            foreach (var connector in oldLinkOwnerNode.IncomingConnectors.ToList())
            {
                if (connector.OriginalTarget == originalLinkOwner)
                {
                    RemoveConnectorFromLayout(connector);
                    AddConnectorToLayout(connector, connector.LayoutSource, connector.OriginalTarget, diagramState);
                }
            }

            foreach (var connector in oldLinkOwnerNode.OutgoingConnectors.ToList())
            {
                if (connector.OriginalSource == originalLinkOwner)
                {
                    RemoveConnectorFromLayout(connector);
                    AddConnectorToLayout(connector, connector.OriginalSource, connector.LayoutTarget, diagramState);
                }
            }
        }

        /// <summary>
        /// The mode is stored even for nodes outside the layout. The adapter and constraints are
        /// updated only for in-layout nodes, because CanHaveConstraint and the sibling selection
        /// both read the mode.
        /// </summary>
        private void UpdateNodeLayoutMode(DiagramNodeId diagramNodeId, DiagramShapeLayoutMode newLayoutMode, IDiagramState diagramState)
        {
            var node = GetNode(diagramNodeId);
            node.LayoutMode = newLayoutMode;

            if (node.IsInLayout)
            {
                _diagramColaAdapter.UpdateNodeLayoutMode(diagramNodeId, newLayoutMode);
                TryUpdateConnectorConstraints(node, diagramState);
            }
        }

        /// <summary>
        /// The position is always recorded. It is forwarded only for in-layout nodes and only when
        /// the change did not come from the automatic layout, so the adapter's own results are not
        /// fed back to it.
        /// </summary>
        private void UpdateNodeTopLeft(DiagramNodeId diagramNodeId, Point2D newTopLeft, int newConcurrencyToken, DiagramNodeChangeReason changeReason)
        {
            var node = GetNode(diagramNodeId);
            node.AbsoluteTopLeft = newTopLeft;
            node.PositionConcurrencyToken = newConcurrencyToken;

            if (node.IsInLayout && changeReason != DiagramNodeChangeReason.AutomaticLayout)
                _diagramColaAdapter.UpdateNodeTopLeft(diagramNodeId, newTopLeft, newConcurrencyToken);
        }

        /// <summary>
        /// Filters the same way as UpdateNodeTopLeft. A group's minimum size is recomputed as well,
        /// because CalculateGroupMinSize bounds it by the current total size.
        /// </summary>
        private void UpdateNodeSize(DiagramNodeId diagramNodeId, Size2D newSize, int newConcurrencyToken, DiagramNodeChangeReason changeReason)
        {
            var node = GetNode(diagramNodeId);
            node.NodeTotalSize = newSize;
            node.SizeConcurrencyToken = newConcurrencyToken;

            if (node.IsInLayout && changeReason != DiagramNodeChangeReason.AutomaticLayout)
            {
                _diagramColaAdapter.UpdateNodeSize(diagramNodeId, newSize, newConcurrencyToken);

                if (IsGroupNode(node))
                {
                    var groupNodeMinSize = CalculateGroupMinSize(node);
                    _diagramColaAdapter.UpdateGroupMinSize(diagramNodeId, groupNodeMinSize);
                }
            }
        }

        /// <summary>
        /// The children area's vertical offset serves as the header height, from which both the
        /// group margin and the minimum size are derived, so both are sent again.
        /// </summary>
        private void UpdateNodeChildrenAreaTopLeft(DiagramNodeId diagramNodeId, Vector2D newChildrenAreaTopLeft)
        {
            var node = GetNode(diagramNodeId);
            node.ChildrenAreaTopLeft = newChildrenAreaTopLeft;

            if (node.IsInLayout && IsGroupNode(node))
            {
                var groupNodeMargin = GetGroupMargin(newChildrenAreaTopLeft.Dy);
                _diagramColaAdapter.UpdateGroupNodeMargin(diagramNodeId, groupNodeMargin);

                var groupNodeMinSize = CalculateGroupMinSize(node);
                _diagramColaAdapter.UpdateGroupMinSize(diagramNodeId, groupNodeMinSize);
            }
        }

        /// <summary>
        /// The preferred header width can widen a group's minimum size, so the minimum size is
        /// recomputed for in-layout groups.
        /// </summary>
        private void UpdateNodePreferredHeaderSize(DiagramNodeId diagramNodeId, Size2D newPreferredHeaderSize)
        {
            var node = GetNode(diagramNodeId);
            node.PreferredHeaderSize = newPreferredHeaderSize;

            if (node.IsInLayout && IsGroupNode(node))
            {
                var groupNodeMinSize = CalculateGroupMinSize(node);
                _diagramColaAdapter.UpdateGroupMinSize(diagramNodeId, groupNodeMinSize);
            }
        }

        /// <summary>
        /// Runs one adapter iteration and copies its Alpha. The cancellation check comes after the
        /// iteration, so a cancelled result is dropped before it can change link lengths.
        /// </summary>
        private Maybe<DiagramLayoutInfo> Iterate(CancellationToken cancellationToken)
        {
            using (OperationEx.Time(LogEventLevel.Verbose, nameof(Iterate)))
            {
                var layoutChanges = _diagramColaAdapter.Iterate(cancellationToken);
                Alpha = _diagramColaAdapter.Alpha;

                cancellationToken.ThrowIfCancellationRequested();

                // Nodes whose laid-out size changed significantly get their connector lengths
                // recomputed before the next iteration.
                if (layoutChanges.HasValue)
                    UpdateLinkLengthsForSignificantSizeChanges(layoutChanges.Value);

                return layoutChanges;
            }
        }

        /// <summary>
        /// Keeps only iterations that produced changes: none gives Nothing, one is returned as it
        /// is, and several are merged.
        /// </summary>
        private static Maybe<DiagramLayoutInfo> CombineLayoutChanges(IEnumerable<Maybe<DiagramLayoutInfo>> maybeLayoutChanges)
        {
            var layoutChanges = maybeLayoutChanges.Where(i => i.HasValue).Select(i => i.Value).ToList();

            return
                layoutChanges.Count == 0 ? Maybe<DiagramLayoutInfo>.Nothing :
                layoutChanges.Count == 1 ? layoutChanges.First().ToMaybe() :
                CreateMergedDiagramLayoutInfo(layoutChanges).ToMaybe();
        }

        /// <summary>
        /// Merges by node id, and later iterations win: if node A appears in the first and second
        /// result, the rect and tokens from the second are used. Groups and plain nodes are merged
        /// separately.
        /// </summary>
        private static DiagramLayoutInfo CreateMergedDiagramLayoutInfo(IReadOnlyCollection<DiagramLayoutInfo> layoutChanges)
        {
            var mergedNodeInfos = layoutChanges.SelectMany(i => i.Nodes)
                .GroupBy(i => i.DiagramNodeId)
                .Select(i => new NodeLayoutInfo(i.Key, i.Last().NewRect, i.Last().PositionConcurrencyToken));

            var mergedGroupInfos = layoutChanges.SelectMany(i => i.Groups)
                .GroupBy(i => i.DiagramNodeId)
                .Select(i => new GroupLayoutInfo(i.Key, i.Last().NewRect, i.Last().PositionConcurrencyToken, i.Last().SizeConcurrencyToken, i.Last().ChildrenAreaRect));

            return new DiagramLayoutInfo(mergedNodeInfos, mergedGroupInfos);
        }

        /// <summary>
        /// Groups and plain nodes go through the same per-id size check; the third tuple element is
        /// ignored.
        /// </summary>
        private void UpdateLinkLengthsForSignificantSizeChanges(DiagramLayoutInfo layoutInfo)
        {
            foreach (var (diagramNodeId, newRect, _) in layoutInfo.Groups)
                UpdateLinkLengthsForSignificantSizeChanges(diagramNodeId, newRect);

            foreach (var (diagramNodeId, newRect, _) in layoutInfo.Nodes)
                UpdateLinkLengthsForSignificantSizeChanges(diagramNodeId, newRect);
        }

        /// <summary>
        /// PreviousSize is updated only when a change counts as significant. A run of small changes
        /// is therefore measured against the last size that triggered an update and eventually
        /// crosses the threshold.
        /// </summary>
        private void UpdateLinkLengthsForSignificantSizeChanges(DiagramNodeId diagramNodeId, Rect2D newRect)
        {
            var node = GetNode(diagramNodeId);
            var newSize = newRect.Size;

            if (IsSignificantSizeChange(node.PreviousSize, newSize))
            {
                node.PreviousSize = newSize;
                foreach (var connector in node.AllConnectors)
                {
                    connector.UpdateLength();
                    _diagramColaAdapter.UpdateLinkLength(connector.Id, connector.Length);
                }
            }
        }

        /// <summary>
        /// Registers the node. A layout subject must have a defined position and size, and is then
        /// added to the adapter as a node or group; any other node is only listed in its parent's
        /// DependentChildNodes. Dictionary.Add throws on a duplicate id, and a dependent node's
        /// parent must already be registered.
        /// </summary>
        private void AddNode(IDiagramNode diagramNode, DiagramNodeId? parentNodeId)
        {
            var layoutDriverNode = LayoutDriverNode.Create(diagramNode, parentNodeId);

            _diagramNodeIdToLayoutDriverNodeMap.Add(diagramNode.Id, layoutDriverNode);

            if (IsLayoutSubjectNode(layoutDriverNode.Stereotype, layoutDriverNode.ParentId.HasValue))
            {
                layoutDriverNode.IsInLayout = true;
                AssertNodeIsWellDefined(layoutDriverNode);
                AddNodeToLayout(layoutDriverNode);
            }
            else
            {
                if (parentNodeId != null)
                    GetNode(parentNodeId.Value).DependentChildNodes.Add(layoutDriverNode);
            }
        }

        /// <summary>
        /// Only in-layout nodes have an adapter entry to remove; dependent nodes are only dropped
        /// from the map.
        /// </summary>
        private void RemoveNode(DiagramNodeId diagramNodeId)
        {
            var node = GetNode(diagramNodeId);

            if (node.IsInLayout)
                RemoveNodeFromLayout(node);

            _diagramNodeIdToLayoutDriverNodeMap.Remove(diagramNodeId);
        }

        /// <summary>
        /// Groups and plain nodes are separate kinds in the adapter, so removal must match how
        /// AddNodeToLayout added the node.
        /// </summary>
        private void RemoveNodeFromLayout(LayoutDriverNode node)
        {
            if (IsGroupNode(node))
                _diagramColaAdapter.RemoveGroup(node.Id);
            else
                _diagramColaAdapter.RemoveNode(node.Id);
        }

        /// <summary>
        /// Throws on an undefined position or size. A group also needs a defined children area
        /// offset, because its margin and minimum size are computed from it.
        /// </summary>
        private void AssertNodeIsWellDefined(LayoutDriverNode node)
        {
            if (node.AbsoluteTopLeft.IsUndefined)
                throw new InvalidOperationException("Diagram node with undefined position cannot be added to layout.");

            if (node.NodeTotalSize.IsUndefined)
                throw new InvalidOperationException("Diagram node with undefined size cannot be added to layout.");

            if (IsGroupNode(node))
                if (node.ChildrenAreaTopLeft.IsUndefined)
                    throw new InvalidOperationException("Group diagram node with undefined ChildrenAreaTopLeft cannot be added to layout.");
        }

        private void AddNodeToLayout(LayoutDriverNode node)
        {
            if (IsGroupNode(node))
                AddGroupToLayout(node);
            else
                _diagramColaAdapter.AddNode(node.Id, node.AbsoluteRect, node.LayoutMode, node.PositionConcurrencyToken, node.ParentId);
        }

        /// <summary>
        /// A group is sent with a margin and minimum size derived from the children area offset and
        /// the feature provider, and with both of its concurrency tokens.
        /// </summary>
        private void AddGroupToLayout(LayoutDriverNode node)
        {
            var groupNodeMargin = GetGroupMargin(node.ChildrenAreaTopLeft.Dy);
            var groupNodeMinSize = CalculateGroupMinSize(node);

            _diagramColaAdapter.AddGroup(node.Id, node.AbsoluteRect, groupNodeMargin, groupNodeMinSize, node.LayoutMode,
                node.PositionConcurrencyToken, node.SizeConcurrencyToken, node.ParentId);
        }

        /// <summary>
        /// The margin combines the feature provider's children area border with the header height.
        /// </summary>
        private Margin GetGroupMargin(double headerHeight) =>
            GroupNodeHelper.GetGroupNodeMargin(_diagramFeatureProvider.ChildrenAreaBorder, headerHeight);

        /// <summary>
        /// Size2D.Min of the computed size and the node's current total size, so the node's own
        /// size bounds the minimum sent to the adapter.
        /// </summary>
        private Size2D CalculateGroupMinSize(LayoutDriverNode node) =>
            Size2D.Min(CalculateGroupSizeBasedOnChildrenAreaMinSizeAndPreferredHeaderSize(node), node.NodeTotalSize);

        /// <summary>
        /// Pads the configured minimum children area with the group margin, then raises the width
        /// to the preferred header width if that is larger. The height comes from the padded area
        /// alone: a padded size 120 wide with a 150-wide preferred header becomes 150 wide with the
        /// padded height kept.
        /// </summary>
        private Size2D CalculateGroupSizeBasedOnChildrenAreaMinSizeAndPreferredHeaderSize(LayoutDriverNode node)
        {
            var groupNodeChildrenAreaMinSize = _diagramFeatureProvider.GroupNodeChildrenAreaMinSize;
            var groupNodeMargin = GetGroupMargin(node.ChildrenAreaTopLeft.Dy);

            var groupNodeMinSize = groupNodeChildrenAreaMinSize.WithMargin(groupNodeMargin);
            return new Size2D(Math.Max(node.PreferredHeaderSize.Width, groupNodeMinSize.Width), groupNodeMinSize.Height);
        }

        /// <summary>
        /// Creates the connector record from the node map, then attaches it to the nearest
        /// in-layout ancestor of each original endpoint, which is the endpoint itself when it is in
        /// the layout.
        /// </summary>
        private void AddConnector(IDiagramConnector connector, IDiagramState diagramState)
        {
            var layoutDriverConnector = LayoutDriverConnector.Create(_layoutDriverConnectorParameterProvider, _diagramNodeIdToLayoutDriverNodeMap, connector);
            _connectorIdToLayoutDriverConnectorMap.Add(connector.Id, layoutDriverConnector);

            var layoutSource = GetLayoutSubjectAncestorNode(layoutDriverConnector.OriginalSource);
            var layoutTarget = GetLayoutSubjectAncestorNode(layoutDriverConnector.OriginalTarget);

            AddConnectorToLayout(layoutDriverConnector, layoutSource, layoutTarget, diagramState);
        }

        /// <summary>
        /// The connector is registered on both layout endpoints and as an adapter link before its
        /// constraint is evaluated, because the constraint logic reads these endpoints and their
        /// connector lists.
        /// </summary>
        private void AddConnectorToLayout(LayoutDriverConnector connector, LayoutDriverNode layoutSource, LayoutDriverNode layoutTarget, IDiagramState diagramState)
        {
            connector.LayoutSource = layoutSource;
            connector.LayoutTarget = layoutTarget;

            connector.LayoutSource.OutgoingConnectors.Add(connector);
            connector.LayoutTarget.IncomingConnectors.Add(connector);

            _diagramColaAdapter.AddLink(connector.Id, connector.LayoutSource.Id, connector.LayoutTarget.Id, connector.Length, 1);
            TryUpdateConnectorConstraint(connector, diagramState);
        }

        private void RemoveConnectorFromLayout(LayoutDriverConnector connector)
        {
            connector.LayoutSource.OutgoingConnectors.Remove(connector);
            connector.LayoutTarget.IncomingConnectors.Remove(connector);

            // The constraint is removed before the layout endpoints go back to the original ones,
            // so TryRemoveConnectorConstraint rebuilds siblings under the layout target that the
            // connector leaves.
            TryRemoveConnectorConstraint(connector);

            connector.LayoutSource = connector.OriginalSource;
            connector.LayoutTarget = connector.OriginalTarget;

            _diagramColaAdapter.RemoveLink(connector.Id);
        }

        /// <summary>
        /// Hierarchy wins when a stereotype qualifies as both kinds. Both kinds need sibling
        /// endpoints with at least one in automatic mode. Downward-pointing is skipped when the
        /// diagram already has a path back from target to source, since Y constraints along a cycle
        /// could not all hold.
        /// </summary>
        private ConstraintType GetConstraintType(LayoutDriverConnector connector, IDiagramState diagramState)
        {
            if (IsHierarchyConnector(connector) && CanHaveConstraint(connector))
                return ConstraintType.Hierarchy;

            if (IsDownwardPointingConnector(connector) && CanHaveConstraint(connector) && !IsCircular(connector, diagramState))
                return ConstraintType.DownwardPointing;

            return ConstraintType.None;
        }

        /// <summary>
        /// Looks for a path of the same stereotype from the original target back to the original
        /// source, using original endpoints rather than rerouted ones.
        /// </summary>
        private static bool IsCircular(LayoutDriverConnector connector, IDiagramState diagramState)
            => diagramState.ContainsPath(connector.OriginalTarget.Id, connector.OriginalSource.Id, connector.Stereotype);

        private static bool CanHaveConstraint(LayoutDriverConnector connector)
        {
            var source = connector.LayoutSource;
            var target = connector.LayoutTarget;

            // At least one of the nodes must be in automatic layout mode to have constraints.
            if (source.LayoutMode != DiagramShapeLayoutMode.Automatic && target.LayoutMode != DiagramShapeLayoutMode.Automatic)
                return false;

            // Nodes that are not siblings cannot have constraints.
            if (source.ParentId != target.ParentId)
                return false;

            return true;
        }

        /// <summary>
        /// Re-evaluates each connector in the node's AllConnectors.
        /// </summary>
        private void TryUpdateConnectorConstraints(LayoutDriverNode node, IDiagramState diagramState)
        {
            foreach (var connector in node.AllConnectors)
                TryUpdateConnectorConstraint(connector, diagramState);
        }

        /// <summary>
        /// Adds or removes the connector's constraint only when the type from GetConstraintType
        /// differs from the recorded one. For hierarchy connectors, the sibling order under the
        /// target is resynced even when the type is unchanged, because a sibling's mode or parent
        /// may have changed. The resync only adds missing pairs and removes stale ones, so repeated
        /// calls are harmless.
        /// </summary>
        private void TryUpdateConnectorConstraint(LayoutDriverConnector connector, IDiagramState diagramState)
        {
            var currentConstraintType = connector.ConstraintType;
            var newConstraintType = GetConstraintType(connector, diagramState);

            if (currentConstraintType != newConstraintType)
            {
                switch (newConstraintType)
                {
                    case ConstraintType.None:
                        RemoveConnectorConstraint(connector);
                        break;

                    case ConstraintType.DownwardPointing:
                        AddDownwardPointingConstraint(connector);
                        break;

                    case ConstraintType.Hierarchy:
                        AddHierarchyConstraint(connector);
                        TryUpdateChildrenSiblingConstraints(connector.LayoutTarget);
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }

            if (newConstraintType == ConstraintType.Hierarchy)
                TryUpdateChildrenSiblingConstraints(connector.LayoutTarget);
        }

        /// <summary>
        /// Passes target and source to AddYConstraint in the opposite order from
        /// AddDownwardPointingConstraint, records the constraint on the connector, resends the link
        /// length, then adds the new child to the target's sibling ordering.
        /// </summary>
        private void AddHierarchyConstraint(LayoutDriverConnector connector)
        {
            var constraintId = CreateConstraintId();
            _diagramColaAdapter.AddYConstraint(constraintId, connector.LayoutTarget.Id, connector.LayoutSource.Id, HierarchyNodeDistance);

            connector.SetConstraint(ConstraintType.Hierarchy, constraintId);
            _diagramColaAdapter.UpdateLinkLength(connector.Id, connector.Length);

            TryUpdateChildrenSiblingConstraints(connector.LayoutTarget);
        }

        private void AddDownwardPointingConstraint(LayoutDriverConnector connector)
        {
            var constraintId = CreateConstraintId();
            _diagramColaAdapter.AddYConstraint(constraintId, connector.LayoutSource.Id, connector.LayoutTarget.Id, HierarchyNodeDistance);

            connector.SetConstraint(ConstraintType.DownwardPointing, constraintId);
            _diagramColaAdapter.UpdateLinkLength(connector.Id, connector.Length);
        }

        /// <summary>
        /// Strict variant, used when the type changes to None: there a missing id means
        /// ConstraintType and ConstraintId disagree, so it throws.
        /// </summary>
        private void RemoveConnectorConstraint(LayoutDriverConnector connector)
        {
            if (connector.ConstraintId == null)
                throw new InvalidOperationException($"Cannot remove hierarchy constraint from connector {connector.Id} because there is none associated.");

            TryRemoveConnectorConstraint(connector);
        }

        /// <summary>
        /// Lenient variant, used when a link is removed, where having no constraint is normal.
        /// After removal, the sibling ordering under the current layout target is rebuilt, so the
        /// departing child's X constraints go away.
        /// </summary>
        private void TryRemoveConnectorConstraint(LayoutDriverConnector connector)
        {
            if (connector.ConstraintId == null)
                return;

            _diagramColaAdapter.RemoveConstraint(connector.ConstraintId.Value);
            connector.ClearConstraint();

            _diagramColaAdapter.UpdateLinkLength(connector.Id, connector.Length);

            TryUpdateChildrenSiblingConstraints(connector.LayoutTarget);
        }

        /// <summary>
        /// Keeps the X constraints between adjacent auto-arranged children in step with the node's
        /// pair map. Children named B, A, C sort to A, B, C and give pairs (A,B) and (B,C). If B
        /// goes, (A,C) is added and both old pairs are removed.
        /// </summary>
        private void TryUpdateChildrenSiblingConstraints(LayoutDriverNode node)
        {
            var autoArrangedDescendantNodes = GetAutoArrangedDescendantNodes(node);
            var autoArrangedDescendantNodeIdPairs = GetAutoArrangedDescendantNodeIdPairs(autoArrangedDescendantNodes);

            // Add missing sibling constraints.
            foreach (var tuple in autoArrangedDescendantNodeIdPairs)
            {
                if (!node.ChildNodeIdPairToSiblingConstraintIdMap.ContainsKey(tuple))
                {
                    var constraintId = CreateConstraintId();
                    _diagramColaAdapter.AddXConstraint(constraintId, tuple.Item1, tuple.Item2, SiblingDistance);
                    node.ChildNodeIdPairToSiblingConstraintIdMap.Add(tuple, constraintId);
                }
            }

            // Remove unnecessary sibling constraints.
            foreach (var tuple in node.ChildNodeIdPairToSiblingConstraintIdMap.Keys.ToList())
            {
                if (!autoArrangedDescendantNodeIdPairs.Contains(tuple))
                {
                    var constraintId = node.ChildNodeIdPairToSiblingConstraintIdMap[tuple];
                    _diagramColaAdapter.RemoveConstraint(constraintId);
                    node.ChildNodeIdPairToSiblingConstraintIdMap.Remove(tuple);
                }
            }
        }

        /// <summary>
        /// Children are the automatic-mode sources of incoming hierarchy connectors that can have
        /// constraints. They are sorted by name, with the numeric id as a tie breaker, so the order
        /// is stable between calls.
        /// </summary>
        private List<LayoutDriverNode> GetAutoArrangedDescendantNodes(LayoutDriverNode node) =>
            node.IncomingConnectors
                .Where(IsHierarchyConnector)
                .Where(CanHaveConstraint)
                .Select(i => i.LayoutSource)
                .Where(i => i.LayoutMode == DiagramShapeLayoutMode.Automatic)
                .OrderBy(i => i.Name)
                .ThenBy(i => (int)(long)i.Id)
                .ToList();

        /// <summary>
        /// Pairs each child with the next one in order, giving n-1 pairs for n children; fewer than
        /// two children give the shared empty set.
        /// </summary>
        private static HashSet<(DiagramNodeId, DiagramNodeId)> GetAutoArrangedDescendantNodeIdPairs(IReadOnlyCollection<LayoutDriverNode> autoArrangedDescendantNodes)
            => autoArrangedDescendantNodes.Count <= 1
                ? EmptyNodeIdPairHashSet
                : new HashSet<(DiagramNodeId, DiagramNodeId)>(autoArrangedDescendantNodes
                    .SkipLast(1)
                    .Zip(
                        autoArrangedDescendantNodes.Skip(1),
                        (i, j) => (i.Id, j.Id)));

        /// <summary>
        /// The link and its constraint leave the layout before the connector is forgotten.
        /// </summary>
        private void RemoveConnector(DiagramConnectorId connectorId)
        {
            var connector = GetConnector(connectorId);
            RemoveConnectorFromLayout(connector);
            _connectorIdToLayoutDriverConnectorMap.Remove(connectorId);
        }

        /// <summary>
        /// Walks up the parent chain to the first in-layout node. Parentless nodes are always
        /// layout subjects, so the throw marks a node whose membership flag disagrees with that
        /// rule.
        /// </summary>
        private LayoutDriverNode GetLayoutSubjectAncestorNode(LayoutDriverNode node)
        {
            while (true)
            {
                if (node.IsInLayout)
                    return node;

                if (node.ParentId == null)
                    throw new Exception($"{node.Id} is not in layout and has no parent.");

                node = GetNode(node.ParentId.Value);
            }
        }

        private Maybe<LayoutDriverNode> TryGetNode(DiagramNodeId diagramNodeId)
            => _diagramNodeIdToLayoutDriverNodeMap.TryGetValue(diagramNodeId, out var layoutDriverNode)
                ? layoutDriverNode.ToMaybe()
                : Maybe<LayoutDriverNode>.Nothing;

        /// <summary>
        /// Throws InvalidOperationException for an unknown id, so every event must name a node that
        /// is already registered.
        /// </summary>
        private LayoutDriverNode GetNode(DiagramNodeId diagramNodeId) =>
            TryGetNode(diagramNodeId).ToValueOrThrow(() => new InvalidOperationException($"Diagram node {diagramNodeId} not found."));

        private LayoutDriverConnector GetConnector(DiagramConnectorId connectorId) =>
            TryGetConnector(connectorId).ToValueOrThrow(() => new InvalidOperationException($"Diagram connector {connectorId} not found."));

        private Maybe<LayoutDriverConnector> TryGetConnector(DiagramConnectorId connectorId)
            => _connectorIdToLayoutDriverConnectorMap.TryGetValue(connectorId, out var layoutDriverConnector)
                ? layoutDriverConnector.ToMaybe()
                : Maybe<LayoutDriverConnector>.Nothing;

        /// <summary>
        /// A size change is significant if either the width or the height changes significantly.
        /// </summary>
        private static bool IsSignificantSizeChange(Size2D oldSize, Size2D newSize)
            => IsSignificantChange(oldSize.Width, newSize.Width, SignificantGroupSizeChangeRatio)
                || IsSignificantChange(oldSize.Height, newSize.Height, SignificantGroupSizeChangeRatio);

        /// <summary>
        /// The threshold is the smaller of the old absolute value and the new absolute value times
        /// the ratio. Going from 100 to 120 gives a delta of 20 against min(100, 12) = 12, which is
        /// significant. Going from 100 to 105 gives 5 against 10.5, which is not. Starting from 0,
        /// any change counts, because the threshold is 0.
        /// </summary>
        private static bool IsSignificantChange(double value1, double value2, double thresholdRatio)
        {
            var delta = Math.Abs(value1 - value2);
            var threshold = Math.Min(Math.Abs(value1), Math.Abs(value2) * thresholdRatio);
            return delta > threshold;
        }

        /// <summary>
        /// A node is a layout subject unless it has a dependent stereotype and also has a parent.
        /// </summary>
        private bool IsLayoutSubjectNode(string stereotype, bool hasParent) => !_diagramFeatureProvider.IsDependentNode(stereotype) || !hasParent;
        private bool IsGroupNode(LayoutDriverNode layoutDriverNode) => _diagramFeatureProvider.IsGroupNode(layoutDriverNode.Stereotype);
        private bool IsHierarchyConnector(LayoutDriverConnector connector) => _diagramFeatureProvider.IsTypeHierarchyConnector(connector.Stereotype);
        private bool IsDownwardPointingConnector(LayoutDriverConnector connector) => _diagramFeatureProvider.IsDownwardPointingConnector(connector.Stereotype);

        /// <summary>
        /// Interlocked.Increment gives ids that start at 1 and grow by one with each call.
        /// </summary>
        private ConstraintId CreateConstraintId() => new ConstraintId(Interlocked.Increment(ref _lastConstraintId));
    }
}
