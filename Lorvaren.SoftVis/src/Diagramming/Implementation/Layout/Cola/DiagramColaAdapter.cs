/*
 * Keeps an editable model of diagram nodes, groups, connectors and separation constraints, turns
 * it into input for a ColaLayout solver, and reads the solved positions back as DiagramLayoutInfo.
 * Each plain diagram node becomes one cola node. Each group becomes a cola group framed by four
 * virtual corner nodes, plus a virtual anchor node that connectors and anchor links attach to.
 * Mutating methods only change the model and set flags under one lock. Iterate rebuilds the solver
 * input and restarts the solver when a flag asks for it, runs at most one tick per call, and
 * records whether more calls are worthwhile. Special restart passes can wrap connected components
 * in temporary virtual groups, or stretch connector lengths at random before the real lengths are
 * restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Cola;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.Util;
using QuikGraph;
using QuikGraph.Algorithms;

//
// This class incrementally builds a layout description which is eventually passed to the layout algorithm (ColaLayout).
// Besides standard layout parameters such as nodes, groups, links and constraints, it also provides methods to affect
// certain aspects of the layout result such as fixing node positions, dragging a node to a new position or breaking
// the graph into disconnected components.
//

namespace Lorvaren.SoftVis.Diagramming.Implementation.Layout.Cola
{
    /// <summary>
    /// Decorates a ColaLayout instance.
    /// </summary>
    public sealed class DiagramColaAdapter : IDiagramColaAdapter
    {
        /// <summary>
        /// Cola-level padding of the group corner nodes to the outside of the group. Half of this will be the pwadding of the group.
        /// </summary>
        private const double GroupPadding = 1;

        /// <summary>
        /// Size of each group's anchor node. The anchor only carries links, so it is kept to a
        /// one-unit square.
        /// </summary>
        private static readonly Size2D GroupAnchorNodeSize = new Size2D(1, 1);
        /// <summary>
        /// Offsets the top-left corner node from the group rectangle's top-left by GroupPadding on
        /// both axes in CreateGroup.
        /// </summary>
        private static readonly Vector2D GroupPaddingVector = new Vector2D(GroupPadding, GroupPadding);
        /// <summary>
        /// Weight of the four virtual links from a group's corners to its anchor, half the default
        /// connector weight of 1 taken by AddLink.
        /// </summary>
        private const double GroupAnchorLinkWeight = 0.5;
        /// <summary>
        /// Stiffness given to the virtual groups that wrap connected components, far below the
        /// default GroupStiffness of 0.01, so they hold their contents only loosely.
        /// </summary>
        private const double UntanglingGroupStiffness = 0.000001;

        /// <summary>
        /// This value is used to make a node fixed at a certain point of view.
        /// Low-medium values drag the node under the cursor, huge values completely stop nodes moving in connected components.
        /// </summary>
        private const double DraggedNodeWeight = 1000000;

        /// <summary>
        /// Source of the random multipliers that stretch connector lengths during an untangling
        /// restart.
        /// </summary>
        private readonly Random _random = new Random();
        /// <summary>
        /// Guards all model state and the solver, and every public method locks it. C# locks are
        /// reentrant, so Reset can call Stop and Clear, which lock again.
        /// </summary>
        private readonly object _stateChangeLockObject = new object();

        // The underlying Cola layout algorithm instance.
        private readonly ColaLayout _colaLayout;

        // Cola nodes (all non-virtual) (both kinds of nodes with two anchor points or with no anchor points).
        private List<GraphNode> _diagramNodeColaNodes = new List<GraphNode>();
        // Cola nodes of groups (virtual) (node with 4 anchor points).
        private List<GraphNode> _groupCornerColaNodes = new List<GraphNode>();
        // Cola nodes of groups (virtual) (node with no anchor points).
        private List<GraphNode> _groupAnchorColaNodes = new List<GraphNode>();
        // Cola groups.
        private List<Group> _diagramNodeColaGroups = new List<Group>();

        // Mapping containing all cola nodes that correspond to a DiagramNode.
        private Dictionary<DiagramNodeId, GraphNode> _diagramNodeIdToColaNodeMap = new Dictionary<DiagramNodeId, GraphNode>();
        // Reverse for _diagramNodeIdToColaNodeMap.
        private Dictionary<GraphNode, DiagramNodeId> _colaNodeToDiagramNodeIdMap = new Dictionary<GraphNode, DiagramNodeId>();
        // Mapping containing all cola groups that correspond to a diagram node.
        private Dictionary<DiagramNodeId, Group> _diagramNodeIdToColaGroupMap = new Dictionary<DiagramNodeId, Group>();
        // Reverse for _diagramNodeIdToColaGroupMap.
        private Dictionary<Group, DiagramNodeId> _colaGroupToDiagramNodeIdMap = new Dictionary<Group, DiagramNodeId>();
        // Mapping from diagram node id to the node's last modified concurrency token.
        private Dictionary<DiagramNodeId, int> _diagramNodeIdToPositionConcurrencyTokenMap = new Dictionary<DiagramNodeId, int>();
        // Mapping from diagram node id to the node's last modified concurrency token.
        private Dictionary<DiagramNodeId, int> _diagramNodeIdToSizeConcurrencyTokenMap = new Dictionary<DiagramNodeId, int>();

        // Mapping from diagram node id to parent diagram node id.
        private Dictionary<DiagramNodeId, DiagramNodeId?> _diagramNodeIdToParentIdMap = new Dictionary<DiagramNodeId, DiagramNodeId?>();
        // Mapping from diagram node id to margin.
        private Dictionary<DiagramNodeId, Margin> _diagramNodeIdToMarginMap = new Dictionary<DiagramNodeId, Margin>();

        // Mapping from cola group to a size that defines the minimum distance between the two corner nodes.
        private Dictionary<Group, Size2D> _groupToMinCornerNodeDistanceMap = new Dictionary<Group, Size2D>();

        // Contains cola links (between cola nodes and anchor points) that correspond to diagram connectors.
        private List<Link<OneOf.OneOf<INode, int>>> _diagramConnectorColaLinks = new List<Link<OneOf.OneOf<INode, int>>>();
        // Mapping from connector id to the source and target diagram node ids.
        private Dictionary<DiagramConnectorId, (DiagramNodeId sourceNodeId, DiagramNodeId targetNodeId)> _diagramConnectorIdToDiagramNodeIdPairMap = new Dictionary<DiagramConnectorId, (DiagramNodeId, DiagramNodeId)>();
        // Mapping from connector id to a cola link.
        private Dictionary<DiagramConnectorId, Link<OneOf.OneOf<INode, int>>> _diagramConnectorIdToColaLinkMap = new Dictionary<DiagramConnectorId, Link<OneOf.OneOf<INode, int>>>();

        // Mapping from constraint id to constraint specification.
        private Dictionary<ConstraintId, ConstraintSpecification> _constraintIdToConstraintSpecificationMap = new Dictionary<ConstraintId, ConstraintSpecification>();

        //--------------------------------------------------------------------------------------------------------------
        // State fields

        // Set when the Cola layout is in a state that needs restarting.
        private bool _needsRestart;
        // Set when the Cola layout is in a state that needs resuming.
        private bool _needsResume;
        // Set when the iteration has to lay out connected components individually.
        private bool _separateConnectedComponents;
        // Set when the iteration has to uncross connectors that belong to different groups.
        private bool _needsUntangle;
        // Set when the cola graph has changed.
        private bool _hasGraphChanged;
        // Set when the current layout has converged.
        private bool _hasConverged;
        // The number of iterations run since the last restart or resume.
        private int _iterations;
        // Indicates whether more calls to Iterate() are needed to reach an acceptable level of convergence.
        private bool _keepIterating;

        //--------------------------------------------------------------------------------------------------------------
        // Cola layout parameters

        /// <summary>
        /// Layout parameter. Specifies the padding of cola groups, in diagram units.
        /// Larger value creates larger gap around child nodes.
        /// </summary>
        public double OverlapGap { get; }

        /// <summary>
        /// Layout parameter. Specifies the stiffness of cola groups.
        /// Larger value makes the boundary of the groups more rigid to the inside.
        /// </summary>
        public double GroupStiffness { get; }

        /// <summary>
        /// Layout parameter. Specifies the padding between the edge of a group and its children.
        /// Larger value creates larger gap around child nodes.
        /// </summary>
        public double ChildrenAreaPadding { get; }

        /// <summary>
        /// Layout parameter. Specifies the desired accuracy of the layout.
        /// When two consecutive iterations diverge to a fraction less than this value then the iteration has converged.
        /// </summary>
        public double ConvergenceThreshold { get; }

        /// <summary>
        /// Layout parameter. Specifies the alpha value at which to stop the iteration even if it has not yet converged.
        /// Larger value makes the iteration stop earlier.
        /// </summary>
        public double AlphaThreshold { get; }

        /// <summary>
        /// Layout parameter. Specifies the maximum number of iterations allowed to run until converging.
        /// Larger value makes the iteration stop earlier.
        /// </summary>
        public double MaxIterations { get; }

        /// <summary>
        /// Adapts the IDiagramColaAdapter to the ColaLayout class which has its own idiosyncracies and deviations from a clean design.
        /// </summary>
        /// <param name="diagramFeatureProvider">Provides features related to the diagram. If null, default options will be used.</param>
        /// <param name="overlapGap">See the corresponding public property.</param>
        /// <param name="groupStiffness">See the corresponding public property.</param>
        /// <param name="convergenceThreshold">See the corresponding public property.</param>
        /// <param name="alphaThreshold">See the corresponding public property.</param>
        /// <param name="maxIterations">See the corresponding public property.</param>
        public DiagramColaAdapter(
            IDiagramFeatureProvider diagramFeatureProvider = null,
            double overlapGap = 1,
            double groupStiffness = 0.01,
            double convergenceThreshold = 0.01,
            double alphaThreshold = 1,
            int maxIterations = 100)
        {
            // A null provider falls back to the default one, which then supplies
            // ChildrenAreaPadding.
            diagramFeatureProvider ??= DefaultDiagramFeatureProvider.Instance;

            OverlapGap = overlapGap;
            GroupStiffness = groupStiffness;
            ChildrenAreaPadding = diagramFeatureProvider.GroupChildrenAreaPadding;
            ConvergenceThreshold = convergenceThreshold;

            AlphaThreshold = alphaThreshold;
            MaxIterations = maxIterations;

            // Overlap avoidance, overlap gap and convergence threshold are set once here. Nodes,
            // links, groups and constraints are supplied later by InitializeColaLayout on each
            // restart.
            _colaLayout = new ColaLayout(null)
                .avoidOverlaps(true)
                .avoidOverlapGap(OverlapGap)
                .convergenceThreshold(ConvergenceThreshold);

            // Starts from an empty model with every flag cleared.
            Reset();
        }

        /// <inheritdoc />
        public double Alpha => _colaLayout.alpha();

        /// <inheritdoc />
        public void AddGroup(DiagramNodeId nodeId, Rect2D rect, Margin margin, Size2D minSize, DiagramShapeLayoutMode layoutMode, int positionConcurrencyToken = 0, int sizeConcurrencyToken = 0, DiagramNodeId? parentNodeId = null)
        {
            lock (_stateChangeLockObject)
            {
                // CreateGroup also registers the group's four corner nodes and its anchor node in
                // the corner and anchor lists, and stores its minimum corner distance.
                var group = CreateGroup(rect, margin, minSize, layoutMode);

                _diagramNodeColaGroups.Add(group);
                // Each id may be added once; a repeated id makes Dictionary.Add throw.
                _diagramNodeIdToColaGroupMap.Add(nodeId, group);
                _colaGroupToDiagramNodeIdMap.Add(group, nodeId);
                _diagramNodeIdToPositionConcurrencyTokenMap.Add(nodeId, positionConcurrencyToken);
                _diagramNodeIdToSizeConcurrencyTokenMap.Add(nodeId, sizeConcurrencyToken);
                _diagramNodeIdToMarginMap.Add(nodeId, margin);
                _diagramNodeIdToParentIdMap.Add(nodeId, parentNodeId);

                // The group is placed in its parent only if the parent is already registered as a
                // group; otherwise AddDiagramNodeToGroup does nothing. The parent id is still kept
                // in the parent map, which the component levels use.
                if (parentNodeId != null)
                    AddDiagramNodeToGroup(nodeId, parentNodeId.Value);

                // Structural changes set both flags, so the next Iterate call rebuilds the solver
                // input and restarts it.
                _needsRestart = true;
                _hasGraphChanged = true;
            }
        }

        /// <inheritdoc />
        public void AddNode(DiagramNodeId nodeId, Rect2D rect, DiagramShapeLayoutMode layoutMode, int positionConcurrencyToken = 0, DiagramNodeId? parentNodeId = null)
        {
            lock (_stateChangeLockObject)
            {
                // The cola node is centred on rect with rect's size, and its layout mode decides
                // whether it is fixed.
                var diagramColaNode = CreateColaNode(rect, layoutMode);

                _diagramNodeColaNodes.Add(diagramColaNode);
                _diagramNodeIdToColaNodeMap.Add(nodeId, diagramColaNode);
                _colaNodeToDiagramNodeIdMap.Add(diagramColaNode, nodeId);
                _diagramNodeIdToPositionConcurrencyTokenMap.Add(nodeId, positionConcurrencyToken);
                // Plain nodes start with size token 0. GetLayoutInfo reports a size token only for
                // groups.
                _diagramNodeIdToSizeConcurrencyTokenMap.Add(nodeId, 0);
                _diagramNodeIdToParentIdMap.Add(nodeId, parentNodeId);

                if (parentNodeId != null)
                    AddDiagramNodeToGroup(nodeId, parentNodeId.Value);

                _needsRestart = true;
                _hasGraphChanged = true;
            }
        }

        /// <inheritdoc />
        public void RemoveGroup(DiagramNodeId nodeId)
        {
            lock (_stateChangeLockObject)
            {
                // Throws InvalidOperationException when the id is not a group.
                var group = GetColaGroup(nodeId);

                // Detaches the group from its parent's groups list before its own references are
                // dropped.
                if (group.parent != null)
                    RemoveColaGroupFromGroup(group, group.parent);

                // Removing all references between the node and the adapter.
                _groupCornerColaNodes.Remove(group.topLeftCornerNode);
                _groupCornerColaNodes.Remove(group.topRightCornerNode);
                _groupCornerColaNodes.Remove(group.bottomLeftCornerNode);
                _groupCornerColaNodes.Remove(group.bottomRightCornerNode);
                // The anchor node is not one of the group's leaves, so it is removed from the
                // anchor list separately.
                _groupAnchorColaNodes.Remove(group.anchorNode);
                _diagramNodeColaGroups.Remove(group);
                // Keeps the per-group tables in step with _diagramNodeColaGroups, which the next
                // initialisation iterates.
                _groupToMinCornerNodeDistanceMap.Remove(group);
                _colaGroupToDiagramNodeIdMap.Remove(group);
                _diagramNodeIdToColaGroupMap.Remove(nodeId);
                _diagramNodeIdToPositionConcurrencyTokenMap.Remove(nodeId);
                _diagramNodeIdToSizeConcurrencyTokenMap.Remove(nodeId);
                _diagramNodeIdToMarginMap.Remove(nodeId);
                _diagramNodeIdToParentIdMap.Remove(nodeId);

                _needsRestart = true;
                _hasGraphChanged = true;
            }
        }

        /// <inheritdoc />
        public void RemoveNode(DiagramNodeId nodeId)
        {
            lock (_stateChangeLockObject)
            {
                // Throws InvalidOperationException when the id is not a plain node; groups go
                // through RemoveGroup instead.
                var node = GetColaNode(nodeId);

                // A node still listed under a group is removed from that group's leaves, so it is
                // no longer laid out as a child.
                if (node.parent != null)
                    RemoveColaNodeFromGroup(node, node.parent);

                // Removing all references between the node and the adapter.
                _diagramNodeColaNodes.Remove(node);
                _diagramNodeIdToColaNodeMap.Remove(nodeId);
                _colaNodeToDiagramNodeIdMap.Remove(node);
                _diagramNodeIdToPositionConcurrencyTokenMap.Remove(nodeId);
                _diagramNodeIdToSizeConcurrencyTokenMap.Remove(nodeId);
                _diagramNodeIdToParentIdMap.Remove(nodeId);

                _needsRestart = true;
                _hasGraphChanged = true;
            }
        }

        /// <inheritdoc />
        public void AddLink(DiagramConnectorId connectorId, DiagramNodeId sourceNodeId, DiagramNodeId targetNodeId, double length, double weight = 1)
        {
            lock (_stateChangeLockObject)
            {
                // A connector that ends at a group attaches to the group's anchor node, so the
                // link pulls on the group's centre. Both ends must be registered first, or a plain
                // Exception is thrown.
                var sourceColaNode = GetColaNodeOrGroupAnchorNodeByDiagramNodeId(sourceNodeId);
                var targetColaNode = GetColaNodeOrGroupAnchorNodeByDiagramNodeId(targetNodeId);

                // Endpoints are stored as node objects (the INode case of OneOf), not as indices.
                var link = CreateColaLink(sourceColaNode, targetColaNode, length, weight);

                _diagramConnectorColaLinks.Add(link);
                _diagramConnectorIdToColaLinkMap.Add(connectorId, link);
                // The node-id pair is kept so the connected-component graph can be built when
                // components are separated.
                _diagramConnectorIdToDiagramNodeIdPairMap.Add(connectorId, (sourceNodeId, targetNodeId));

                _needsRestart = true;
                _hasGraphChanged = true;
            }
        }

        /// <inheritdoc />
        public void RemoveLink(DiagramConnectorId connectorId)
        {
            lock (_stateChangeLockObject)
            {
                // Throws InvalidOperationException for an unknown connector id.
                var link = GetLink(connectorId);
                _diagramConnectorColaLinks.Remove(link);
                _diagramConnectorIdToColaLinkMap.Remove(connectorId);
                _diagramConnectorIdToDiagramNodeIdPairMap.Remove(connectorId);

                _needsRestart = true;
                _hasGraphChanged = true;
            }
        }

        /// <inheritdoc />
        public void AddXConstraint(ConstraintId constraintId, DiagramNodeId leftNodeId, DiagramNodeId rightNodeId, double separation)
        {
            lock (_stateChangeLockObject)
            {
                // Only the specification is stored here. Node ids are turned into cola constraints
                // on each initialisation, so an unknown id surfaces as an Exception from the next
                // restarting Iterate call, not from this call.
                var constraintSpecification = new ConstraintSpecification(Axis.X, leftNodeId, rightNodeId, separation);
                _constraintIdToConstraintSpecificationMap.Add(constraintId, constraintSpecification);

                _needsRestart = true;
                _hasGraphChanged = true;
            }
        }

        /// <inheritdoc />
        public void AddYConstraint(ConstraintId constraintId, DiagramNodeId topNodeId, DiagramNodeId bottomNodeId, double separation)
        {
            lock (_stateChangeLockObject)
            {
                // Stored like an X constraint: the top and bottom ids are resolved lazily during
                // the next restart.
                var constraintSpecification = new ConstraintSpecification(Axis.Y, topNodeId, bottomNodeId, separation);
                _constraintIdToConstraintSpecificationMap.Add(constraintId, constraintSpecification);

                _needsRestart = true;
                _hasGraphChanged = true;
            }
        }

        /// <inheritdoc />
        public void RemoveConstraint(ConstraintId constraintId)
        {
            lock (_stateChangeLockObject)
            {
                // Dictionary.Remove ignores an unknown constraint id.
                _constraintIdToConstraintSpecificationMap.Remove(constraintId);
                _needsRestart = true;
            }
        }

        /// <inheritdoc />
        public void UpdateNodeParent(DiagramNodeId childNodeId, DiagramNodeId? newParentNodeId)
        {
            lock (_stateChangeLockObject)
            {
                Group oldParentColaGroup;
                // The old parent is read from the cola parent reference, not from the parent map.
                if (TryGetParentGroup(childNodeId, out oldParentColaGroup) && oldParentColaGroup != null)
                {
                    RemoveDiagramNodeFromGroup(childNodeId, oldParentColaGroup);
                }

                if (newParentNodeId != null)
                {
                    // If the new parent is not a registered group, the child is left uncontained,
                    // yet the parent map below still records that parent.
                    AddDiagramNodeToGroup(childNodeId, newParentNodeId.Value);
                }

                // The indexer adds or overwrites, so this also works for an id that had no entry.
                _diagramNodeIdToParentIdMap[childNodeId] = newParentNodeId;

                _needsRestart = true;
                _hasGraphChanged = true;
            }
        }

        /// <inheritdoc />
        public void UpdateNodeTopLeft(DiagramNodeId diagramNodeId, Point2D newTopLeft, int concurrencyToken)
        {
            lock (_stateChangeLockObject)
            {
                if (_diagramNodeIdToColaNodeMap.TryGetValue(diagramNodeId, out var colaNode))
                {
                    // The move is the requested top-left minus the current bounds' top-left. For
                    // example, bounds starting at (10, 20) and newTopLeft (15, 20) give a move of
                    // (5, 0).
                    var moveVector = newTopLeft - new Point2D(colaNode.bounds._x1, colaNode.bounds._y1);
                    MoveColaNode(colaNode, moveVector);
                }
                else if (_diagramNodeIdToColaGroupMap.TryGetValue(diagramNodeId, out var colaGroup))
                {
                    var moveVector = newTopLeft - new Point2D(colaGroup.bounds._x1, colaGroup.bounds._y1);
                    // A group moves its bounds, all four corner nodes and its anchor node by the
                    // same vector.
                    MoveColaGroup(colaGroup, moveVector);
                }
                else
                {
                    throw new InvalidOperationException($"No cola node or group found for {diagramNodeId}");
                }

                // The token is echoed back with this node's rectangle in GetLayoutInfo.
                _diagramNodeIdToPositionConcurrencyTokenMap[diagramNodeId] = concurrencyToken;

                // A move leaves the graph unchanged, so only a restart is requested; that restart
                // still reinitialises the solver input.
                _needsRestart = true;
            }
        }

        /// <inheritdoc />
        public void UpdateNodeSize(DiagramNodeId diagramNodeId, Size2D newSize, int concurrencyToken)
        {
            lock (_stateChangeLockObject)
            {
                if (_diagramNodeIdToColaNodeMap.TryGetValue(diagramNodeId, out var colaNode))
                {
                    // The node keeps its top-left and grows or shrinks towards the right and
                    // bottom.
                    colaNode.UpdateSizeWithFixedTopLeft(newSize.Width, newSize.Height);
                }
                else if (_diagramNodeIdToColaGroupMap.TryGetValue(diagramNodeId, out var colaGroup))
                {
                    // Resizing a group shifts its right and bottom corner nodes by the size
                    // difference and recentres its anchor.
                    UpdateGroupSizeWithFixedTopLeft(colaGroup, newSize);
                }
                else
                {
                    throw new InvalidOperationException($"No cola node or group found for {diagramNodeId}");
                }

                _diagramNodeIdToSizeConcurrencyTokenMap[diagramNodeId] = concurrencyToken;

                _needsRestart = true;
            }
        }

        /// <inheritdoc />
        public void UpdateGroupMinSize(DiagramNodeId diagramNodeId, Size2D newMinSize)
        {
            lock (_stateChangeLockObject)
            {
                var colaGroup = GetColaGroup(diagramNodeId);
                var margin = _diagramNodeIdToMarginMap[diagramNodeId];
                // The minimum size is converted into the minimum distance between corner nodes,
                // the form that CreateGroupConstraints and GetAnchorDistance read.
                var newCornerNodeDistance = CalculateCornerNodeDistance(newMinSize, margin);

                // An unchanged distance returns without requesting a restart.
                if (_groupToMinCornerNodeDistanceMap[colaGroup] == newCornerNodeDistance)
                    return;

                _groupToMinCornerNodeDistanceMap[colaGroup] = newCornerNodeDistance;
                // The group only grows to meet the new minimum. A smaller minimum keeps the
                // current size and only relaxes the group constraints on the next restart.
                EnlargeGroupSizeWithFixedTopLeft(colaGroup, newMinSize);

                _needsRestart = true;
            }
        }

        /// <inheritdoc />
        public void UpdateGroupNodeMargin(DiagramNodeId diagramNodeId, Margin newMargin)
        {
            lock (_stateChangeLockObject)
            {
                // Throws KeyNotFoundException for an id with no stored margin, which includes
                // every plain node.
                var oldMargin = _diagramNodeIdToMarginMap[diagramNodeId];
                if (oldMargin == newMargin)
                    return;

                // The stored margin is updated here, so GetLayoutInfo subtracts the new margin
                // when it computes the children area.
                _diagramNodeIdToMarginMap[diagramNodeId] = newMargin;

                var colaGroup = GetColaGroup(diagramNodeId);
                // The corner nodes are resized by the per-side difference between the old and new
                // margin, not rebuilt.
                UpdateGroupNodeMargin(colaGroup, oldMargin, newMargin);

                _needsRestart = true;
            }
        }

        /// <inheritdoc />
        public void UpdateNodeLayoutMode(DiagramNodeId diagramNodeId, DiagramShapeLayoutMode layoutMode)
        {
            lock (_stateChangeLockObject)
            {
                if (_diagramNodeIdToColaNodeMap.TryGetValue(diagramNodeId, out var colaNode))
                {
                    // Fixes or frees the node, and sets the drag weight when the mode is Dragged.
                    UpdateColaNodeLayoutMode(colaNode, layoutMode);
                    _needsRestart = true;
                    return;
                }

                if (_diagramNodeIdToColaGroupMap.TryGetValue(diagramNodeId, out var colaGroup))
                {
                    // A group's mode is applied to its four corner nodes; its anchor node stays
                    // automatic.
                    UpdateColaGroupLayoutMode(colaGroup, layoutMode);
                    _needsRestart = true;
                    return;
                }

                throw new InvalidOperationException($"No cola node or group found for {diagramNodeId}");
            }
        }

        /// <inheritdoc />
        public void DragNodeTo(DiagramNodeId diagramNodeId, Point2D newCenter)
        {
            lock (_stateChangeLockObject)
            {
                if (_diagramNodeIdToColaNodeMap.TryGetValue(diagramNodeId, out var colaNode))
                {
                    // A cola node's x and y are its centre, so the move is newCenter minus the
                    // current centre.
                    var moveVector = newCenter - new Point2D(colaNode.x, colaNode.y);
                    MoveColaNode(colaNode, moveVector);
                    _needsRestart = true;
                    return;
                }

                if (_diagramNodeIdToColaGroupMap.TryGetValue(diagramNodeId, out var colaGroup))
                {
                    // For a group, the centre is taken from its bounds, and the whole frame moves
                    // by the resulting vector.
                    var moveVector = newCenter - new Point2D(colaGroup.bounds.cx(), colaGroup.bounds.cy());
                    MoveColaGroup(colaGroup, moveVector);
                    _needsRestart = true;
                    return;
                }

                throw new InvalidOperationException($"Cola node or group not found for {diagramNodeId}");
            }
        }

        /// <inheritdoc />
        public void UpdateLinkLength(DiagramConnectorId connectorId, double length)
        {
            lock (_stateChangeLockObject)
            {
                // Throws InvalidOperationException for an unknown connector. The new length takes
                // effect from the next restart.
                GetLink(connectorId).length = length;
                _needsRestart = true;
            }
        }

        /// <inheritdoc />
        public void SeparateConnectedComponents()
        {
            lock (_stateChangeLockObject)
            {
                // The separation runs only once, inside the next restarting Iterate call, which
                // clears the flag.
                _needsRestart = true;
                _separateConnectedComponents = true;
            }
        }

        /// <inheritdoc />
        public void Untangle()
        {
            lock (_stateChangeLockObject)
            {
                // Like component separation, the untangling pass runs once, on the next Iterate
                // call.
                _needsRestart = true;
                _needsUntangle = true;
            }
        }

        /// <inheritdoc />
        public Maybe<DiagramLayoutInfo> Iterate(CancellationToken cancellationToken)
        {
            lock (_stateChangeLockObject)
            {
                // With no restart or resume pending and the last tick not asking for more, the
                // call does no work and returns Nothing.
                if (!_keepIterating && !_needsRestart && !_needsResume)
                    return Maybe<DiagramLayoutInfo>.Nothing;

                // Cancellation is checked both before and after the restart work, which may run
                // several full start passes while the lock is held.
                cancellationToken.ThrowIfCancellationRequested();

                // A restart runs the optional special passes first, then always ends with a fresh
                // initialisation and start. Those passes therefore only shape the positions this
                // final start begins from.
                if (_needsRestart)
                {
                    if (_separateConnectedComponents)
                    {
                        // Passing true wraps each connected component of the connector graph in a
                        // temporary virtual group before this start.
                        InitializeColaLayout(_separateConnectedComponents);
                        _colaLayout.start(10, 10, 10, 0, true, true);
                        _separateConnectedComponents = false;
                    }

                    if (_needsUntangle)
                    {
                        InitializeColaLayout();

                        var originalLinkLengths = new List<double>();
                        // Only connector links are stretched. The virtual corner-to-anchor links
                        // keep their lengths, so group frames keep their shape.
                        var nonVirtualLinks = _colaLayout.links().Where(i => !i.isVirtual).ToList();

                        foreach (var link in nonVirtualLinks)
                        {
                            originalLinkLengths.Add(link.length);

                            // Set a random length.
                            var multiplier = _random.Next(10) + 5;
                            // Random.Next(10) returns 0 to 9, so each connector is stretched by a
                            // factor from 5 to 14. For example, a length of 50 with a draw of 3
                            // becomes 400.
                            link.length *= multiplier;
                        }

                        // The first start uses the stretched lengths. The second start, after the
                        // lengths are restored, begins from the positions the first one produced.
                        _colaLayout.start(100, 100, 100, 0, true, true);

                        // Lengths are restored by position in the same list, so both loops must
                        // walk nonVirtualLinks in the same order.
                        var index = 0;
                        foreach (var link in nonVirtualLinks)
                        {
                            link.length = originalLinkLengths[index];
                            index++;
                        }

                        _colaLayout.start(100, 100, 100, 0, true, true);
                        _needsUntangle = false;
                    }

                    if (_hasGraphChanged)
                    {
                        // Rebuilding the input dissolves any virtual component groups left by the
                        // separation pass before the final start.
                        InitializeColaLayout();
                        _colaLayout.start(0, 1, 20, 0, true, true);
                        _hasGraphChanged = false;
                    }
                    else
                    {
                        InitializeColaLayout();
                        _colaLayout.start(0, 1, 20, 0, true, true);
                    }

                    // The counters start over, so MaxIterations counts ticks since this restart.
                    _needsRestart = false;
                    _hasConverged = false;
                    _iterations = 0;
                }
                else if (_needsResume)
                {
                    // A resume continues from the existing solver state without rebuilding the
                    // input.
                    _colaLayout.resume();
                    _needsResume = false;
                    _hasConverged = false;
                    _iterations = 0;
                }

                cancellationToken.ThrowIfCancellationRequested();

                // At most one tick runs per call. After convergence no further tick runs until a
                // restart or resume.
                if (!_hasConverged)
                {
                    // The result of tick is kept as the converged flag for this and later calls.
                    _hasConverged = _colaLayout.tick();
                    _iterations++;
                }

                // More calls are worthwhile only while the layout is unconverged, alpha is above
                // AlphaThreshold, and fewer than MaxIterations ticks have run. With the defaults 1
                // and 100, alpha 1.4 after 3 ticks keeps iterating, while alpha 0.8 stops.
                _keepIterating = !_hasConverged && _colaLayout.alpha() > AlphaThreshold && _iterations < MaxIterations;

                // Positions are reported after every call that reaches this point, including the
                // one whose tick converges.
                return GetLayoutInfo().ToMaybe();
            }
        }

        /// <inheritdoc />
        public void Reset()
        {
            lock (_stateChangeLockObject)
            {
                // Stopping first clears every flag, so a later Iterate returns Nothing until
                // something new is added.
                Stop();
                Clear();
            }
        }

        /// <inheritdoc />
        public void Stop()
        {
            lock (_stateChangeLockObject)
            {
                // Only the solver and the flags are reset. Nodes, groups, links and constraints
                // stay, so a later change restarts with the same model.
                _colaLayout.stop();
                _needsRestart = false;
                _needsResume = false;
                _separateConnectedComponents = false;
                _needsUntangle = false;
                _hasGraphChanged = false;
                _hasConverged = false;
                _iterations = 0;
                _keepIterating = false;
            }
        }

        private void Clear()
        {
            lock (_stateChangeLockObject)
            {
                // Fresh collections are created rather than clearing the existing ones.
                _diagramNodeColaNodes = new List<GraphNode>();
                _groupCornerColaNodes = new List<GraphNode>();
                _groupAnchorColaNodes = new List<GraphNode>();
                _diagramNodeColaGroups = new List<Group>();
                _diagramNodeIdToColaNodeMap = new Dictionary<DiagramNodeId, GraphNode>();
                _colaNodeToDiagramNodeIdMap = new Dictionary<GraphNode, DiagramNodeId>();
                _diagramNodeIdToColaGroupMap = new Dictionary<DiagramNodeId, Group>();
                _colaGroupToDiagramNodeIdMap = new Dictionary<Group, DiagramNodeId>();
                _diagramNodeIdToPositionConcurrencyTokenMap = new Dictionary<DiagramNodeId, int>();
                _diagramNodeIdToSizeConcurrencyTokenMap = new Dictionary<DiagramNodeId, int>();
                _diagramNodeIdToMarginMap = new Dictionary<DiagramNodeId, Margin>();
                _diagramNodeIdToParentIdMap = new Dictionary<DiagramNodeId, DiagramNodeId?>();
                _groupToMinCornerNodeDistanceMap = new Dictionary<Group, Size2D>();
                _diagramConnectorColaLinks = new List<Link<OneOf.OneOf<INode, int>>>();
                _diagramConnectorIdToColaLinkMap = new Dictionary<DiagramConnectorId, Link<OneOf.OneOf<INode, int>>>();
                _diagramConnectorIdToDiagramNodeIdPairMap = new Dictionary<DiagramConnectorId, (DiagramNodeId, DiagramNodeId)>();
                _constraintIdToConstraintSpecificationMap = new Dictionary<ConstraintId, ConstraintSpecification>();
            }
        }

        /// <inheritdoc />
        public bool ContainsNode(DiagramNodeId diagramNodeId)
        {
            lock (_stateChangeLockObject)
            {
                // An id counts if it belongs either to a plain node or to a group.
                return _diagramNodeIdToColaNodeMap.ContainsKey(diagramNodeId)
                       || _diagramNodeIdToColaGroupMap.ContainsKey(diagramNodeId);
            }
        }

        /// <inheritdoc />
        public Maybe<DiagramNodeId> TryGetParentNodeId(DiagramNodeId diagramNodeId)
        {
            lock (_stateChangeLockObject)
            {
                // Maps the child's cola parent group back to its diagram id. A top-level item, an
                // unknown id, or a parent group with no diagram id, such as a virtual group, gives
                // Nothing.
                return TryGetParentGroup(diagramNodeId, out var colaGroup)
                       && colaGroup != null
                       && _colaGroupToDiagramNodeIdMap.TryGetValue(colaGroup, out var parentDiagramNodeId)
                    ? parentDiagramNodeId.ToMaybe()
                    : Maybe<DiagramNodeId>.Nothing;
            }
        }

        /// <inheritdoc />
        public IEnumerable<DiagramNodeId> GetChildren(DiagramNodeId diagramNodeId)
        {
            lock (_stateChangeLockObject)
            {
                // Throws InvalidOperationException when the id is not a group.
                var group = GetColaGroup(diagramNodeId);

                // Virtual leaves and virtual groups, meaning corners and untangling groups, are
                // left out, so only diagram nodes are returned. They are listed under the lock.
                return group.leaves.Where(i => !i.isVirtual).Select(GetDiagramNodeId)
                    .Concat(group.groups.Where(i => !i.isVirtual).Select(GetDiagramNodeId))
                    .ToList();
            }
        }

        /// <inheritdoc />
        public Rect2D GetRect(DiagramNodeId diagramNodeId)
        {
            lock (_stateChangeLockObject)
            {
                // Plain nodes are checked before groups. An id found in neither map throws after
                // the lock has been released.
                if (_diagramNodeIdToColaNodeMap.TryGetValue(diagramNodeId, out var colaNode))
                    return colaNode.bounds.ToRect2D();

                if (_diagramNodeIdToColaGroupMap.TryGetValue(diagramNodeId, out var colaGroup))
                    return colaGroup.bounds.ToRect2D();
            }

            throw new InvalidOperationException($"No cola node or group found for {diagramNodeId}");
        }

        /// <inheritdoc />
        public DiagramShapeLayoutMode GetLayoutMode(DiagramNodeId diagramNodeId)
        {
            lock (_stateChangeLockObject)
            {
                if (_diagramNodeIdToColaNodeMap.TryGetValue(diagramNodeId, out var colaNode))
                    return GetLayoutMode(colaNode);

                if (_diagramNodeIdToColaGroupMap.TryGetValue(diagramNodeId, out var colaGroup))
                    return GetLayoutMode(colaGroup.topLeftCornerNode);
            }

            throw new InvalidOperationException($"No cola node or group found for {diagramNodeId}");
        }

        /// <inheritdoc />
        public double GetLinkLength(DiagramConnectorId connectorId)
        {
            // An unknown connector id makes the dictionary indexer throw KeyNotFoundException.
            lock (_stateChangeLockObject)
                return _diagramConnectorIdToColaLinkMap[connectorId].length;
        }

        /// <summary>
        /// Reverses UpdateColaNodeLayoutMode. A fixed node carrying the drag weight is Dragged, any
        /// other fixed node is Pinned, and a free node is Automatic.
        /// </summary>
        private static DiagramShapeLayoutMode GetLayoutMode(GraphNode colaNode)
        {
            // The stored weight is compared with DraggedNodeWeight within DoubleHelper's
            // tolerance, not for exact equality.
            if (colaNode.isfixed && colaNode.fixedWeight.HasValue &&
                DoubleHelper.IsEqualWithTolerance(colaNode.fixedWeight.GetValueOrDefault(), DraggedNodeWeight))
                return DiagramShapeLayoutMode.Dragged;

            return colaNode.isfixed ? DiagramShapeLayoutMode.Pinned : DiagramShapeLayoutMode.Automatic;
        }

        /// <summary>
        /// These lookups throw InvalidOperationException for unknown keys; the Try variants further
        /// down return null instead.
        /// </summary>
        private GraphNode GetColaNode(DiagramNodeId diagramNodeId)
        {
            if (!_diagramNodeIdToColaNodeMap.TryGetValue(diagramNodeId, out var colaNode))
                throw new InvalidOperationException($"No ColaNode found for {diagramNodeId}");

            return colaNode;
        }

        private Group GetColaGroup(DiagramNodeId diagramNodeId)
        {
            if (!_diagramNodeIdToColaGroupMap.TryGetValue(diagramNodeId, out var colaGroup))
                throw new InvalidOperationException($"No ColaGroup found for {diagramNodeId}");

            return colaGroup;
        }

        /// <summary>
        /// Reverse lookup used by GetChildren. Corner and anchor nodes have no entry here and would
        /// throw.
        /// </summary>
        private DiagramNodeId GetDiagramNodeId(GraphNode colaNode)
        {
            if (!_colaNodeToDiagramNodeIdMap.TryGetValue(colaNode, out var diagramNodeId))
                throw new InvalidOperationException($"No DiagramNodeId found for {colaNode}");

            return diagramNodeId;
        }

        /// <summary>
        /// Virtual groups have no entry here, so GetChildren filters them out before calling this.
        /// </summary>
        private DiagramNodeId GetDiagramNodeId(Group colaGroup)
        {
            if (!_colaGroupToDiagramNodeIdMap.TryGetValue(colaGroup, out var diagramNodeId))
                throw new InvalidOperationException($"No DiagramNodeId found for {colaGroup}");

            return diagramNodeId;
        }

        /// <summary>
        /// Used by RemoveLink and UpdateLinkLength, and throws for an unknown connector id.
        /// </summary>
        private Link<OneOf.OneOf<INode, int>> GetLink(DiagramConnectorId connectorId)
        {
            if (!_diagramConnectorIdToColaLinkMap.TryGetValue(connectorId, out var link))
                throw new InvalidOperationException($"No cola link found for {connectorId}");

            return link;
        }

        /// <summary>
        /// Plain nodes are checked before groups. An unknown id, or an item with no parent, yields
        /// false with a null group.
        /// </summary>
        private bool TryGetParentGroup(DiagramNodeId childNodeId, out Group parentGroup)
        {
            if (_diagramNodeIdToColaNodeMap.TryGetValue(childNodeId, out var colaNode))
            {
                parentGroup = colaNode.parent;
                return parentGroup != null;
            }

            if (_diagramNodeIdToColaGroupMap.TryGetValue(childNodeId, out var colaGroup))
            {
                parentGroup = colaGroup.parent;
                return parentGroup != null;
            }

            parentGroup = null;
            return false;
        }

        /// <summary>
        /// Rebuilds the whole solver input from the model. It dissolves virtual component groups,
        /// renumbers nodes and groups, and pushes group corners out around their children. It then
        /// builds constraints and links. It must run before every start, because constraints refer
        /// to the node indices assigned here.
        /// </summary>
        private void InitializeColaLayout(bool createGroupsForConnectedComponents = false)
        {
            // Virtual groups left from an earlier component separation are dissolved first, and
            // their members return to their parents.
            RemoveVirtualGroups(_colaLayout.groups());

            // Parent links of diagram nodes and non-virtual groups are cleared before the groups
            // are handed to the layout. Each group's leaves and groups lists stay intact.
            ClearParentReferences(_diagramNodeColaNodes, _diagramNodeColaGroups);

            // IMPORTANT: The numbering of cola nodes is assumed and used everywhere, including the containment constraints.
            // Every node and link involved in the layout must be included in the data structures passed into the
            // ColaLayout.nodes(), ColaLayout.links() and ColaLayout.groups() methods.
            var allNodesExceptAnchors = _diagramNodeColaNodes
                .Concat(_groupCornerColaNodes)
                .ToList();

            // Indices run over diagram nodes first, then corner nodes, then anchors. For example,
            // 3 nodes and one group give nodes 0–2, corners 3–6 and the anchor 7. Anchors are
            // numbered even though they are not passed to nodes().
            var index = 0;
            foreach (var node in allNodesExceptAnchors.Concat(_groupAnchorColaNodes))
            {
                node.id = index;
                node.index = index;
                index++;
            }

            // Corners are pushed outward so each group's frame encloses its children before the
            // solver starts.
            AdjustGroupCornerNodePositionsToIncludeAllChildren(_diagramNodeColaGroups);

            // If there are disconnected sub-graphs, we can get the layout alg to layout them individually and then
            // compact them to reduce the area of the diagram. This is done by setting the userConstraint parameter
            // of the start method to true. This has the side effect that any constraints declared on the layout
            // are ignored. To hack around this limitation, we can add virtual groups for each of the disconnected
            // sub-graphs.
            var untanglingGroups = createGroupsForConnectedComponents
                ? CreateGroupsForConnectedComponents()
                : Array.Empty<Group>();

            // Diagram groups take the lower ids, and any component groups follow them.
            var allGroups = _diagramNodeColaGroups
                .Concat(untanglingGroups)
                .ToList();

            index = 0;
            foreach (var group in allGroups)
            {
                group.id = index;
                index++;
            }

            // User separation constraints come first. An id that is no longer registered throws
            // when its lazy iterator runs in the loop below.
            var constraints = new List<Constraint>();
            foreach (var constraintSpecification in _constraintIdToConstraintSpecificationMap.Values)
            {
                foreach (var constraint in CreateConstraints(constraintSpecification.Axis, constraintSpecification.Node1Id, constraintSpecification.Node2Id, constraintSpecification.Separation))
                {
                    constraints.Add(constraint);
                }
            }

            // Each group adds six constraints that keep its corners on a rectangle at least as
            // large as its minimum corner distance.
            foreach (var group in _diagramNodeColaGroups)
            {
                constraints.AddRange(CreateGroupConstraints(group));
            }
            // Containment adds four constraints per child node, and four per corner of each child
            // group.
            foreach (var group in _diagramNodeColaGroups)
            {
                constraints.AddRange(CreateChildrenInGroupConstraints(group));
            }

            // Every group contributes four virtual links from its corners to its anchor, appended
            // after the connector links.
            var anchorLinks = _diagramNodeColaGroups.SelectMany(CreateGroupAnchorLinks);
            var allLinks = _diagramConnectorColaLinks.Concat(anchorLinks);

            // Only diagram nodes and corner nodes are passed as nodes; anchor nodes take part
            // through the anchor links.
            _colaLayout
                .nodes(allNodesExceptAnchors)
                .groups(allGroups)
                .links(allLinks)
                .constraints(constraints);

            // Group bounds are recomputed from the root group once the new groups are in place.
            VPSC.computeGroupBounds(_colaLayout.GetRootGroup());
        }

        /// <summary>
        /// Dissolves the virtual groups in the given collection. Their leaves and subgroups move
        /// back into the parent, and each virtual group is dropped from the collection; non-virtual
        /// groups are kept.
        /// </summary>
        private static void RemoveVirtualGroups(ICollection<Group> groups)
        {
            foreach (var group in groups.ToList()) // NOTE: Iteration must be on a copy of the collection.
            {
                if (!group.isVirtual)
                    continue;

                if (group.parent != null)
                {
                    // Members are appended to the parent before the virtual group itself is
                    // removed from the parent's groups.
                    group.parent.leaves.AddRange(group.leaves);
                    group.parent.groups.AddRange(group.groups);
                    group.parent.groups.Remove(group);
                }

                groups.Remove(group);
            }
        }

        /// <summary>
        /// Only diagram nodes and non-virtual groups are reset. Corner and anchor nodes keep their
        /// group as parent.
        /// </summary>
        private static void ClearParentReferences(List<GraphNode> allNodesExceptAnchors, List<Group> groups)
        {
            foreach (var node in allNodesExceptAnchors)
                node.parent = null;

            foreach (var group in groups)
                group.parent = null;
        }

        /// <summary>
        /// Dispatches on axis. The returned sequences are lazy, so node lookups happen only when
        /// the caller enumerates them.
        /// </summary>
        private IEnumerable<Constraint> CreateConstraints(Axis axis, DiagramNodeId node1Id, DiagramNodeId node2Id, double separation)
        {
            return axis switch
            {
                Axis.X => CreateXSeparationConstraints(node1Id, node2Id, separation),
                Axis.Y => CreateYSeparationConstraints(node1Id, node2Id, separation),
                _ => throw new ArgumentOutOfRangeException(nameof(axis), axis, null)
            };
        }

        /// <summary>
        /// Finds the connected components of the connector graph and wraps each one in a virtual
        /// group inserted under a parent group.
        /// </summary>
        private IEnumerable<Group> CreateGroupsForConnectedComponents()
        {
            var vertexConnectedComponentDictionary = new Dictionary<UntanglingVertex, int>();

            var graph = CreateUntanglingGraph();
            // QuikGraph fills the dictionary with a component number for each vertex. Only nodes
            // that are ends of some connector become vertices, so unconnected nodes join no
            // component group.
            graph.ConnectedComponents(vertexConnectedComponentDictionary);

            // Vertices are grouped by component number, giving one untangling group per component.
            var groups = vertexConnectedComponentDictionary
                .GroupBy(i => i.Value)
                .Select(i => i.Select(j => j.Key).ToList())
                .Select(CreateUntanglingGroup)
                .ToList();

            // Insertion moves the members out of the parent group, so they sit only under the
            // virtual group.
            foreach (var group in groups)
                InsertGroup(group);

            return groups;
        }

        /// <summary>
        /// Builds a virtual group for one component at the component's shallowest nesting level,
        /// lifting deeper vertices to their ancestor at that level.
        /// </summary>
        private Group CreateUntanglingGroup(List<UntanglingVertex> vertices)
        {
            // Level counts ancestors, so the minimum picks the shallowest vertices of the
            // component.
            var minLevel = vertices.Min(i => i.Level);
            Group parentGroup = null;

            var leaves = new List<GraphNode>();
            var groups = new List<Group>();

            foreach (var vertex in vertices)
            {
                // The parent comes from the first vertex found at the minimum level. It is null
                // when that vertex is top-level.
                if (parentGroup == null && vertex.Level == minLevel)
                {
                    parentGroup = GetParentGroup(vertex);
                }

                var id = vertex.Id;
                // Walks up Level − minLevel parents. For example, a vertex at level 3 in a
                // component whose minimum level is 1 climbs twice, to its grandparent.
                for (var i = 0; i < vertex.Level - minLevel; i++)
                {
                    var parentId = _diagramNodeIdToParentIdMap[id];
                    if (parentId != null)
                        id = parentId.Value;
                }

                // The lifted id is either a plain node, added as a leaf, or a group, added once
                // even when several vertices lift to it.
                if (_diagramNodeIdToColaNodeMap.TryGetValue(id, out var leaf))
                    leaves.Add(leaf);

                if (_diagramNodeIdToColaGroupMap.TryGetValue(id, out var group))
                {
                    if (!groups.Contains(group))
                        groups.Add(group);
                }
            }

            // Padding matches the diagram groups, while stiffness is the very low untangling
            // value. isVirtual lets later initialisations find and dissolve the group.
            return new Group
            {
                leaves = leaves,
                groups = groups,
                parent = parentGroup,
                padding = GroupPadding,
                stiffness = UntanglingGroupStiffness,
                isVirtual = true
            };
        }

        /// <summary>
        /// Without a parent, the group's members stay where they are and nothing is moved.
        /// </summary>
        private static void InsertGroup(Group group)
        {
            var parent = group.parent;
            if (parent == null)
                return;

            if (group.leaves != null)
            {
                foreach (var child in group.leaves)
                {
                    parent.leaves.Remove(child);
                }
            }

            if (group.groups != null)
            {
                foreach (var child in group.groups)
                {
                    parent.groups.Remove(child);
                }
            }

            // The virtual group takes its members' place in the parent's child lists.
            parent.groups.Add(group);
        }

        /// <summary>
        /// Throws KeyNotFoundException if the recorded parent id is not a registered group.
        /// </summary>
        private Group GetParentGroup(UntanglingVertex untanglingVertex)
        {
            if (untanglingVertex.ParentId == null)
                return null;

            return _diagramNodeIdToColaGroupMap[untanglingVertex.ParentId.Value];
        }

        /// <summary>
        /// Builds an undirected graph whose edges are the connectors, with one vertex per diagram
        /// node id carrying its parent id and nesting level.
        /// </summary>
        private IUndirectedGraph<UntanglingVertex, Edge<UntanglingVertex>> CreateUntanglingGraph()
        {
            var undirectedGraph = new UndirectedGraph<UntanglingVertex, Edge<UntanglingVertex>>();

            // One vertex instance is made per id in the parent map, so connectors that share an
            // end node share the same vertex object.
            var parentReferences = _diagramNodeIdToParentIdMap
                .ToDictionary(i => i.Key, i => new UntanglingVertex(i.Key, i.Value, GetNodeLevel(i.Key)));

            foreach (var (sourceDiagramNodeId, targetDiagramNodeId) in _diagramConnectorIdToDiagramNodeIdPairMap.Values)
                undirectedGraph.AddVerticesAndEdge(new Edge<UntanglingVertex>(parentReferences[sourceDiagramNodeId], parentReferences[targetDiagramNodeId]));

            return undirectedGraph;
        }

        /// <summary>
        /// Being a record, a vertex also compares by its Id, ParentId and Level.
        /// </summary>
        private sealed record UntanglingVertex(DiagramNodeId Id, DiagramNodeId? ParentId, int Level);

        /// <summary>
        /// Counts ancestors through the parent map: a top-level id gives 0, and a child of a
        /// top-level group gives 1. A parent id with no entry in the map makes the indexer throw.
        /// </summary>
        private int GetNodeLevel(DiagramNodeId diagramNodeId)
        {
            var result = 0;

            while (true)
            {
                var parentNodeId = _diagramNodeIdToParentIdMap[diagramNodeId];

                if (parentNodeId == null)
                    break;

                diagramNodeId = parentNodeId.Value;
                result++;
            }

            return result;
        }

        /// <summary>
        /// Cola nodes are positioned by their centre, so the rect's centre and size are passed; the
        /// layout mode then sets the fixed state.
        /// </summary>
        private static GraphNode CreateColaNode(Rect2D rect, DiagramShapeLayoutMode layoutMode = DiagramShapeLayoutMode.Automatic, bool isVirtual = false, Group parent = null)
        {
            var colaNode = new GraphNode(rect.Center.X, rect.Center.Y, rect.Width, rect.Height) { isVirtual = isVirtual, parent = parent };
            UpdateColaNodeLayoutMode(colaNode, layoutMode);
            return colaNode;
        }

        /// <summary>
        /// Diagram groups share GroupPadding and the configured GroupStiffness, and start with
        /// empty child lists.
        /// </summary>
        private Group CreateColaGroup(Rectangle bounds)
        {
            return new Group
            {
                padding = GroupPadding,
                leaves = new List<GraphNode>(),
                groups = new List<Group>(),
                stiffness = GroupStiffness,
                bounds = bounds
            };
        }

        /// <summary>
        /// Does nothing when the parent is not a group or the child is unknown.
        /// </summary>
        private void AddDiagramNodeToGroup(DiagramNodeId childNodeId, DiagramNodeId parentNodeId)
        {
            if (!_diagramNodeIdToColaGroupMap.TryGetValue(parentNodeId, out var parentGroup))
                return;

            if (_diagramNodeIdToColaNodeMap.ContainsKey(childNodeId))
            {
                AddColaNodeToGroup(_diagramNodeIdToColaNodeMap[childNodeId], parentGroup);
            }
            else if (_diagramNodeIdToColaGroupMap.ContainsKey(childNodeId))
            {
                AddColaGroupToGroup(_diagramNodeIdToColaGroupMap[childNodeId], parentGroup);
            }
        }

        /// <summary>
        /// Does nothing when the child id is neither a plain node nor a group.
        /// </summary>
        private void RemoveDiagramNodeFromGroup(DiagramNodeId childNodeId, Group parentColaGroup)
        {
            if (_diagramNodeIdToColaNodeMap.ContainsKey(childNodeId))
            {
                RemoveColaNodeFromGroup(_diagramNodeIdToColaNodeMap[childNodeId], parentColaGroup);
            }
            else if (_diagramNodeIdToColaGroupMap.ContainsKey(childNodeId))
            {
                RemoveColaGroupFromGroup(_diagramNodeIdToColaGroupMap[childNodeId], parentColaGroup);
            }
        }

        /// <summary>
        /// These helpers keep the parent's child list and the child's parent reference in step.
        /// </summary>
        private static void AddColaNodeToGroup(GraphNode childColaNode, Group parentColaGroup)
        {
            parentColaGroup.leaves.Add(childColaNode);
            childColaNode.parent = parentColaGroup;
        }

        private static void AddColaGroupToGroup(Group childColaGroup, Group parentColaGroup)
        {
            parentColaGroup.groups.Add(childColaGroup);
            childColaGroup.parent = parentColaGroup;
        }

        private static void RemoveColaNodeFromGroup(GraphNode childColaNode, Group parentColaGroup)
        {
            parentColaGroup.leaves.Remove(childColaNode);
            childColaNode.parent = null;
        }

        private static void RemoveColaGroupFromGroup(Group childColaGroup, Group parentColaGroup)
        {
            parentColaGroup.groups.Remove(childColaGroup);
            childColaGroup.parent = null;
        }

        /// <summary>
        /// Pinned and Dragged both fix the node; only Dragged gets the heavy fixed weight.
        /// </summary>
        private static void UpdateColaNodeLayoutMode(GraphNode colaNode, DiagramShapeLayoutMode layoutMode)
        {
            colaNode.isfixed = layoutMode != DiagramShapeLayoutMode.Automatic;
            colaNode.fixedWeight = layoutMode.IsDragged() ? DraggedNodeWeight : (double?)null;

            // Returning to Automatic clears the pinned position by setting it to NaN.
            if (layoutMode == DiagramShapeLayoutMode.Automatic)
            {
                colaNode.px = double.NaN;
                colaNode.py = double.NaN;
            }
        }

        /// <summary>
        /// A group's virtual leaves are its four corner nodes, so setting their mode fixes or frees
        /// the whole frame.
        /// </summary>
        private static void UpdateColaGroupLayoutMode(Group colaGroup, DiagramShapeLayoutMode layoutMode)
        {
            foreach (var cornerNode in colaGroup.leaves.Where(i => i.isVirtual))
            {
                UpdateColaNodeLayoutMode(cornerNode, layoutMode);
            }
        }

        /// <summary>
        /// Shifts the centre and recomputes the bounds. A fixed node also gets its pinned position
        /// updated, so it stays where it was moved.
        /// </summary>
        private static void MoveColaNode(GraphNode colaNode, Vector2D moveVector)
        {
            colaNode.x += moveVector.Dx;
            colaNode.y += moveVector.Dy;
            if (colaNode.isfixed)
            {
                colaNode.px = colaNode.x;
                colaNode.py = colaNode.y;
            }
            colaNode.RecalculateBounds();
        }

        private static void MoveColaGroup(Group colaGroup, Vector2D moveVector)
        {
            // Both x edges move by Dx and both y edges by Dy, so the group keeps its size.
            colaGroup.ChangeBoundsBy(moveVector.Dx, moveVector.Dx, moveVector.Dy, moveVector.Dy);

            foreach (var cornerNode in colaGroup.leaves.Where(i => i.isVirtual))
            {
                MoveColaNode(cornerNode, moveVector);
            }

            // The anchor is not a leaf of the group, so it is moved separately.
            MoveColaNode(colaGroup.anchorNode, moveVector);
        }

        /// <summary>
        /// Creates a group of constraints that ensure a minimal horizontal distance between two diagram nodes.
        /// </summary>
        /// <param name="leftNodeId">The node id of the left node.</param>
        /// <param name="rightNodeId">The node id of the right node.</param>
        /// <param name="separation">The horizontal distance between the right edge of the left node and the left edge of the right node.</param>
        /// <returns>A group of constraints that ensure a minimal horizontal distance between two diagram nodes.</returns>
        private IEnumerable<Constraint> CreateXSeparationConstraints(DiagramNodeId leftNodeId, DiagramNodeId rightNodeId, double separation)
        {
            // A plain node gives one cola node and a group gives two corners. A group-to-group
            // constraint therefore yields four constraints, and a node-to-group constraint yields
            // two.
            var leftColaNodes = TryGetXConstraintLeftNodesByDiagramNodeId(leftNodeId);
            var rightColaNodes = TryGetXConstraintRightNodesByDiagramNodeId(rightNodeId).ToList(); // Needs to be materialized or else we'll get an exception.

            foreach (var leftColaNode in leftColaNodes)
            foreach (var rightColaNode in rightColaNodes)
                yield return CreateSeparationConstraintX(leftColaNode, rightColaNode, separation);
        }

        /// <summary>
        /// For a group on the left side, its right-hand corners are the ones kept left of the other
        /// item.
        /// </summary>
        private IEnumerable<GraphNode> TryGetXConstraintLeftNodesByDiagramNodeId(DiagramNodeId diagramNodeId)
        {
            var node = TryGetColaNodeByDiagramNodeId(diagramNodeId);
            if (node != null)
            {
                yield return node;
                yield break;
            }

            var colaGroup = TryGetColaGroupByDiagramNodeId(diagramNodeId);
            if (colaGroup != null)
            {
                yield return colaGroup.topRightCornerNode;
                yield return colaGroup.bottomRightCornerNode;
                yield break;
            }

            throw new Exception($"Cola node or group not found for {diagramNodeId}");
        }

        /// <summary>
        /// For a group on the right side, its left-hand corners are the ones kept right of the
        /// other item.
        /// </summary>
        private IEnumerable<GraphNode> TryGetXConstraintRightNodesByDiagramNodeId(DiagramNodeId diagramNodeId)
        {
            var node = TryGetColaNodeByDiagramNodeId(diagramNodeId);
            if (node != null)
            {
                yield return node;
                yield break;
            }

            var colaGroup = TryGetColaGroupByDiagramNodeId(diagramNodeId);
            if (colaGroup != null)
            {
                yield return colaGroup.topLeftCornerNode;
                yield return colaGroup.bottomLeftCornerNode;
                yield break;
            }

            throw new Exception($"Cola node or group not found for {diagramNodeId}");
        }

        /// <summary>
        /// Cola positions are centres, so half of each width is added to the edge separation. For
        /// example, widths 20 and 30 with separation 10 give a centre gap of 35.
        /// </summary>
        private static Constraint CreateSeparationConstraintX(GraphNode leftColaNode, GraphNode rightColaNode, double separation)
        {
            var gap = leftColaNode.width / 2 + separation + rightColaNode.width / 2;
            return CreateConstraintX(leftColaNode, rightColaNode, gap);
        }

        /// <summary>
        /// A gap of 0 with the equality flag puts both centres on the same x.
        /// </summary>
        private static Constraint CreateEqualityConstraintX(GraphNode leftColaNode, GraphNode rightColaNode)
        {
            return CreateConstraintX(leftColaNode, rightColaNode, 0, true);
        }

        /// <summary>
        /// Constraints refer to nodes by index, so they hold only for the numbering made by the
        /// current InitializeColaLayout.
        /// </summary>
        private static Constraint CreateConstraintX(GraphNode leftColaNode, GraphNode rightColaNode, double gap, bool equality = false)
        {
            return new Constraint("x", leftColaNode.index, rightColaNode.index, gap, equality);
        }

        /// <summary>
        /// Creates a group of constraints that ensure a minimal vertical distance between two diagram nodes.
        /// </summary>
        /// <param name="topNodeId">The node id of the top node.</param>
        /// <param name="bottomNodeId">The node id of the bottom node.</param>
        /// <param name="separation">The vertical distance between the bottom edge of the top node and the top edge of the bottom node.</param>
        /// <returns>A group of constraints that ensure a minimal vertical distance between two diagram nodes.</returns>
        private IEnumerable<Constraint> CreateYSeparationConstraints(DiagramNodeId topNodeId, DiagramNodeId bottomNodeId, double separation)
        {
            // Mirrors the X case: a group contributes its bottom corners when it is on top, and
            // its top corners when it is below.
            var topColaNodes = TryGetYConstraintTopNodesByDiagramNodeId(topNodeId);
            var bottomColaNodes = TryGetYConstraintBottomNodesByDiagramNodeId(bottomNodeId).ToList(); // Needs to be materialized or else we'll get an exception.

            foreach (var topColaNode in topColaNodes)
            foreach (var bottomColaNode in bottomColaNodes)
                yield return CreateSeparationConstraintY(topColaNode, bottomColaNode, separation);
        }

        private IEnumerable<GraphNode> TryGetYConstraintTopNodesByDiagramNodeId(DiagramNodeId diagramNodeId)
        {
            var node = TryGetColaNodeByDiagramNodeId(diagramNodeId);
            if (node != null)
            {
                yield return node;
                yield break;
            }

            var colaGroup = TryGetColaGroupByDiagramNodeId(diagramNodeId);
            if (colaGroup != null)
            {
                yield return colaGroup.bottomLeftCornerNode;
                yield return colaGroup.bottomRightCornerNode;
                yield break;
            }

            throw new Exception($"Cola node or group not found for {diagramNodeId}");
        }

        private IEnumerable<GraphNode> TryGetYConstraintBottomNodesByDiagramNodeId(DiagramNodeId diagramNodeId)
        {
            var node = TryGetColaNodeByDiagramNodeId(diagramNodeId);
            if (node != null)
            {
                yield return node;
                yield break;
            }

            var colaGroup = TryGetColaGroupByDiagramNodeId(diagramNodeId);
            if (colaGroup != null)
            {
                yield return colaGroup.topLeftCornerNode;
                yield return colaGroup.topRightCornerNode;
                yield break;
            }

            throw new Exception($"Cola node or group not found for {diagramNodeId}");
        }

        /// <summary>
        /// Half heights are added to the separation, as half widths are on the x axis.
        /// </summary>
        private static Constraint CreateSeparationConstraintY(GraphNode topColaNode, GraphNode bottomColaNode, double separation)
        {
            var gap = topColaNode.height / 2 + separation + bottomColaNode.height / 2;
            return CreateConstraintY(topColaNode, bottomColaNode, gap);
        }

        private static Constraint CreateEqualityConstraintY(GraphNode leftColaNode, GraphNode rightColaNode)
        {
            return CreateConstraintY(leftColaNode, rightColaNode, 0, true);
        }

        private static Constraint CreateConstraintY(GraphNode topColaNode, GraphNode bottomColaNode, double gap, bool equality = false)
        {
            return new Constraint("y", topColaNode.index, bottomColaNode.index, gap, equality);
        }

        /// <summary>
        /// Builds a cola group whose frame is four virtual corner nodes, placed from rect, margin
        /// and ChildrenAreaPadding, plus an anchor node at the centre.
        /// </summary>
        private Group CreateGroup(Rect2D rect, Margin margin, Size2D minSize, DiagramShapeLayoutMode layoutMode)
        {
            // The size given by Size2D.Max of rect's size and minSize sets the initial bounds.
            var size = Size2D.Max(rect.Size, minSize);

            // Rectangle takes left, right, top, bottom, so the bounds keep rect's top-left and
            // take the chosen size.
            var bounds = new Rectangle(rect.Left, rect.Left + size.Width, rect.Top, rect.Top + size.Height);
            var colaGroup = CreateColaGroup(bounds);

            // Corner node distance is applied at the center of nodes. Only at design time it works with group node size that includes the margin.
            var cornerNodeDistance = CalculateCornerNodeDistance(size, margin);
            // The minimum distance is stored for the group constraints and the anchor link length;
            // the current distance only places the bottom-right corner.
            var minCornerNodeDistance = CalculateCornerNodeDistance(minSize, margin);
            _groupToMinCornerNodeDistanceMap.Add(colaGroup, minCornerNodeDistance);

            // Top-left corner node
            var topLeftCornerNodePos = rect.TopLeft + GroupPaddingVector;
            // Corner size is margin plus ChildrenAreaPadding minus twice GroupPadding. For
            // example, a left margin of 10 and ChildrenAreaPadding of 4 give a width of 12.
            var topLeftCornerNodeSize = new Size2D(margin.Left + ChildrenAreaPadding - 2 * GroupPadding, margin.Top + ChildrenAreaPadding - 2 * GroupPadding);
            var topLeftCornerNodeRect = new Rect2D(topLeftCornerNodePos, topLeftCornerNodeSize);
            var topLeftCornerNode = CreateColaNode(topLeftCornerNodeRect, layoutMode, true, parent: colaGroup);
            colaGroup.topLeftCornerNode = topLeftCornerNode;
            AddColaNodeToGroup(topLeftCornerNode, colaGroup);
            _groupCornerColaNodes.Add(topLeftCornerNode);

            // Bottom-right corner node
            var bottomRightCornerNodeSize = new Size2D(margin.Right + ChildrenAreaPadding - 2 * GroupPadding, margin.Bottom + ChildrenAreaPadding - 2 * GroupPadding);
            // The bottom-right corner rectangle starts cornerNodeDistance beyond the bottom-right
            // of the top-left corner rectangle.
            var bottomRightCornerNodePos = topLeftCornerNodeRect.BottomRight + cornerNodeDistance;
            var bottomRightCornerNodeRect = new Rect2D(bottomRightCornerNodePos, bottomRightCornerNodeSize);
            var bottomRightCornerNode = CreateColaNode(bottomRightCornerNodeRect, layoutMode, true, parent: colaGroup);
            colaGroup.bottomRightCornerNode = bottomRightCornerNode;
            AddColaNodeToGroup(bottomRightCornerNode, colaGroup);
            _groupCornerColaNodes.Add(bottomRightCornerNode);

            // Top-right corner node
            var topRightCornerNode = CreateColaNode(new Rect2D((bottomRightCornerNodeRect.Left, topLeftCornerNodeRect.Top), topLeftCornerNodeSize), layoutMode, true, parent: colaGroup);
            // The top-right corner takes its x from bottom-right and its y and size from top-left;
            // bottom-left mirrors this.
            colaGroup.topRightCornerNode = topRightCornerNode;
            AddColaNodeToGroup(topRightCornerNode, colaGroup);
            _groupCornerColaNodes.Add(topRightCornerNode);

            // Bottom-left corner node
            var bottomLeftCornerNode = CreateColaNode(new Rect2D((topLeftCornerNodeRect.Left, bottomRightCornerNodeRect.Top), bottomRightCornerNodeSize), layoutMode, true, parent: colaGroup);
            colaGroup.bottomLeftCornerNode = bottomLeftCornerNode;
            AddColaNodeToGroup(bottomLeftCornerNode, colaGroup);
            _groupCornerColaNodes.Add(bottomLeftCornerNode);

            // Group anchor node
            var anchorNodeRect = Rect2D.CreateFromCenterAndSize(new Rect2D(topLeftCornerNodeRect.Center, bottomRightCornerNodeRect.Center).Center, GroupAnchorNodeSize);
            // The anchor sits midway between the top-left and bottom-right corner centres. It is
            // always automatic and is not added to the group's leaves.
            var anchorNode = CreateColaNode(anchorNodeRect, DiagramShapeLayoutMode.Automatic, true, colaGroup);
            colaGroup.anchorNode = anchorNode;
            _groupAnchorColaNodes.Add(anchorNode);

            return colaGroup;
        }

        /// <summary>
        /// Shrinks a group size by its margin, then by ChildrenAreaPadding − GroupPadding on every
        /// side, giving the distance kept between corner nodes.
        /// </summary>
        private Size2D CalculateCornerNodeDistance(Size2D size, Margin margin)
        {
            return size
                .WithoutMargin(margin)
                .WithoutMargin(new Margin(ChildrenAreaPadding - GroupPadding));
        }

        /// <summary>
        /// Resizes each corner node by the margin change on the sides facing the group's interior.
        /// Top-left grows right and down, top-right left and down, bottom-left right and up, and
        /// bottom-right left and up. For example, a left margin going from 4 to 6 widens both left
        /// corners by 2.
        /// </summary>
        private static void UpdateGroupNodeMargin(Group colaGroup, Margin oldMargin, Margin newMargin)
        {
            var leftDelta = newMargin.Left - oldMargin.Left;
            var rightDelta = newMargin.Right - oldMargin.Right;
            var topDelta = newMargin.Top - oldMargin.Top;
            var bottomDelta = newMargin.Bottom - oldMargin.Bottom;

            colaGroup.topLeftCornerNode.ChangeBoundsBy(0, leftDelta, 0, topDelta);
            colaGroup.topRightCornerNode.ChangeBoundsBy(-rightDelta, 0, 0, topDelta);
            colaGroup.bottomLeftCornerNode.ChangeBoundsBy(0, leftDelta, -bottomDelta, 0);
            colaGroup.bottomRightCornerNode.ChangeBoundsBy(-rightDelta, 0, -bottomDelta, 0);

            // Corner centres moved, so the anchor is recentred between them.
            UpdateAnchorNodeCenter(colaGroup);
        }

        /// <summary>
        /// The shifts are the new size minus the current bounds size. For example, a width going
        /// from 100 to 120 gives xShift 20, and a smaller size gives a negative shift that shrinks
        /// the group.
        /// </summary>
        private static void UpdateGroupSizeWithFixedTopLeft(Group colaGroup, Size2D newSize)
        {
            var xShift = newSize.Width - colaGroup.bounds.width();
            var yShift = newSize.Height - colaGroup.bounds.height();

            UpdateGroupSizeWithFixedTopLeft(colaGroup, xShift, yShift);
        }

        /// <summary>
        /// Works like UpdateGroupSizeWithFixedTopLeft, but negative shifts are clamped to 0. For
        /// example, width 100 with a new minimum of 80 keeps the width at 100.
        /// </summary>
        private static void EnlargeGroupSizeWithFixedTopLeft(Group colaGroup, Size2D newSize)
        {
            // Calculate delta but ensure that group only enlarges.
            var xShift = Math.Max(0, newSize.Width - colaGroup.bounds.width());
            var yShift = Math.Max(0, newSize.Height - colaGroup.bounds.height());

            UpdateGroupSizeWithFixedTopLeft(colaGroup, xShift, yShift);
        }

        /// <summary>
        /// Top-left stays put, top-right moves right, bottom-left moves down and bottom-right moves
        /// both, each by the shift. The bounds' right and bottom edges follow.
        /// </summary>
        private static void UpdateGroupSizeWithFixedTopLeft(Group colaGroup, double xShift, double yShift)
        {
            colaGroup.ChangeBoundsBy(0, xShift, 0, yShift);

            colaGroup.topRightCornerNode.ChangeBoundsBy(xShift, xShift, 0, 0);

            colaGroup.bottomLeftCornerNode.ChangeBoundsBy(0, 0, yShift, yShift);

            colaGroup.bottomRightCornerNode.ChangeBoundsBy(xShift, xShift, yShift, yShift);

            UpdateAnchorNodeCenter(colaGroup);
        }

        private static void UpdateAnchorNodeCenter(Group colaGroup)
        {
            var newCenter = new Rect2D(colaGroup.topLeftCornerNode.x, colaGroup.topLeftCornerNode.y, colaGroup.bottomRightCornerNode.x, colaGroup.bottomRightCornerNode.y).Center;
            colaGroup.anchorNode.ChangeCenterTo(newCenter.X, newCenter.Y);
        }

        /// <summary>
        /// Top-left must stay left of and above bottom-right by at least the minimum corner
        /// distance plus half their sizes. Equalities line the corners up in two columns and two
        /// rows, so together they form a rectangle.
        /// </summary>
        private IEnumerable<Constraint> CreateGroupConstraints(Group group)
        {
            var minCornerNodeDistance = _groupToMinCornerNodeDistanceMap[group];

            // Horizontal group size constraints
            yield return CreateSeparationConstraintX(group.topLeftCornerNode, group.bottomRightCornerNode, minCornerNodeDistance.Width);
            yield return CreateEqualityConstraintX(group.topRightCornerNode, group.bottomRightCornerNode);
            yield return CreateEqualityConstraintX(group.topLeftCornerNode, group.bottomLeftCornerNode);

            // Vertical group size constraints
            yield return CreateSeparationConstraintY(group.topLeftCornerNode, group.bottomRightCornerNode, minCornerNodeDistance.Height);
            yield return CreateEqualityConstraintY(group.topLeftCornerNode, group.topRightCornerNode);
            yield return CreateEqualityConstraintY(group.bottomLeftCornerNode, group.bottomRightCornerNode);
        }

        /// <summary>
        /// Creates 4 virtual link between the group anchor and the four corner nodes.
        /// </summary>
        /// <param name="group">The group that contains the nodes to be connected.</param>
        /// <returns>A group of links to be layout out the corner node relative to the anchor node, thus creating a group that has the anchor node in its center.</returns>
        private IEnumerable<Link<OneOf.OneOf<INode, int>>> CreateGroupAnchorLinks(Group group)
        {
            // Group bounds are refreshed before the anchor distance is measured.
            group.computeGroupBounds();
            // All four links share this single length.
            var anchorLinkLength = GetAnchorDistance(group);

            yield return CreateGroupAnchorLink(group.topLeftCornerNode, group.anchorNode, anchorLinkLength);
            yield return CreateGroupAnchorLink(group.topRightCornerNode, group.anchorNode, anchorLinkLength);
            yield return CreateGroupAnchorLink(group.bottomRightCornerNode, group.anchorNode, anchorLinkLength);
            yield return CreateGroupAnchorLink(group.bottomLeftCornerNode, group.anchorNode, anchorLinkLength);
        }

        // Create a cola layout link (x and y coordinates + dimensions) to describe the diagram's initial state.
        private static Link<OneOf.OneOf<INode, int>> CreateColaLink(INode sourceColaNode, INode targetColaNode, double length, double weight, bool isVirtual = false)
        {
            // Both endpoints are wrapped as the INode case of OneOf.
            return new Link<OneOf.OneOf<INode, int>>(OneOf.OneOf<INode, int>.FromT0(sourceColaNode), OneOf.OneOf<INode, int>.FromT0(targetColaNode))
            {
                weight = weight,
                isVirtual = isVirtual,
                length = length
            };
        }

        /// <summary>
        /// Anchor links are virtual, which keeps them out of the untangling stretch in Iterate.
        /// </summary>
        private static Link<OneOf.OneOf<INode, int>> CreateGroupAnchorLink(GraphNode node1, GraphNode node2, double linkLength)
        {
            return CreateColaLink(node1, node2, linkLength, GroupAnchorLinkWeight, true);
        }

        private double GetAnchorDistance(Group colaGroup)
        {
            // The child extent is the union of the non-virtual leaves' bounds and the child
            // groups' corner bounds.
            var childBounds = Rectangle.Union(GetNonVirtualLeaves(colaGroup).Select(i => i.bounds));
            var minCornerNodeDistance = _groupToMinCornerNodeDistanceMap[colaGroup];
            var distanceX = Math.Max(childBounds.width(), minCornerNodeDistance.Width);
            var distanceY = Math.Max(childBounds.height(), minCornerNodeDistance.Height);
            // The length is 0.9 times the half-diagonal of the larger of child extent and minimum
            // distance. For example, children of 60×80 and a minimum of 40×40 give a hypotenuse of
            // 50 from (30, 40), so the length is 45.
            return MathHelper.CalculateHypotenuse(distanceX / 2, distanceY / 2) * 0.9/*reduce it to take some burden off the solver*/;
        }

        /// <summary>
        /// A child group is represented by its top-left and bottom-right corners, which span its
        /// frame.
        /// </summary>
        private static IEnumerable<GraphNode> GetNonVirtualLeaves(Group group)
        {
            foreach (var child in group.leaves.Where(i => !i.isVirtual))
                yield return child;

            foreach (var childGroup in group.groups.Where(i => !i.isVirtual))
            {
                yield return childGroup.topLeftCornerNode;
                yield return childGroup.bottomRightCornerNode;
            }
        }

        /// <summary>
        /// Roots are non-virtual groups whose parent reference is null.
        /// </summary>
        private static IEnumerable<Group> GetRootGroups(IEnumerable<Group> groups)
        {
            return groups.Where(i => !i.isVirtual && i.parent == null);
        }

        private static void AdjustGroupCornerNodePositionsToIncludeAllChildren(IEnumerable<Group> groups)
        {
            var rootGroups = GetRootGroups(groups);

            foreach (var rootGroup in rootGroups)
                AdjustGroupCornerNodePositionsToIncludeAllChildrenRecursive(rootGroup);
        }

        /// <summary>
        /// Children are adjusted before their parent, so the parent measures their already widened
        /// bounds.
        /// </summary>
        private static void AdjustGroupCornerNodePositionsToIncludeAllChildrenRecursive(Group group)
        {
            foreach (var childGroup in group.groups.Where(i => !i.isVirtual))
                AdjustGroupCornerNodePositionsToIncludeAllChildrenRecursive(childGroup);

            AdjustGroupCornerNodePositionsToIncludeAllChildren(group);
        }

        /// <summary>
        /// Pushes a group's corners outward until their inner edges clear the union of its
        /// non-virtual children by GroupPadding. Corners that are already clear stay where they
        /// are.
        /// </summary>
        private static void AdjustGroupCornerNodePositionsToIncludeAllChildren(Group group)
        {
            var childrenBounds = Rectangle.Union(group.leaves.Where(i => !i.isVirtual).Select(i => i.bounds)
                .Concat(group.groups.Where(i => !i.isVirtual).Select(i => i.bounds)).ToList());

            // A gap of zero or more means the top-left corner's right edge reaches the children's
            // left edge. For example, corner x 10 and width 12 give a right edge of 16; children
            // starting at 14 give a gap of 2, and the new x of 7 leaves the edge at 13, one unit
            // clear.
            var leftGap = group.topLeftCornerNode.bounds._x2 - childrenBounds._x1;
            if (leftGap >= 0)
            {
                var newX = group.topLeftCornerNode.x - leftGap - GroupPadding;
                group.topLeftCornerNode.SetXAndRecalculateBounds(newX);
                group.bottomLeftCornerNode.SetXAndRecalculateBounds(newX);
            }

            // The top, right and bottom sides follow the same rule, each moving the pair of
            // corners that share that edge.
            var topGap = group.topLeftCornerNode.bounds._y2 - childrenBounds._y1;
            if (topGap >= 0)
            {
                var newY = group.topLeftCornerNode.y - topGap - GroupPadding;
                group.topLeftCornerNode.SetYAndRecalculateBounds(newY);
                group.topRightCornerNode.SetYAndRecalculateBounds(newY);
            }

            var rightGap = childrenBounds._x2 - group.bottomRightCornerNode.bounds._x1;
            if (rightGap >= 0)
            {
                var newX = group.bottomRightCornerNode.x + rightGap + GroupPadding;
                group.topRightCornerNode.SetXAndRecalculateBounds(newX);
                group.bottomRightCornerNode.SetXAndRecalculateBounds(newX);
            }

            var bottomGap = childrenBounds._y2 - group.bottomRightCornerNode.bounds._y1;
            if (bottomGap >= 0)
            {
                var newY = group.bottomRightCornerNode.y + bottomGap + GroupPadding;
                group.bottomLeftCornerNode.SetYAndRecalculateBounds(newY);
                group.bottomRightCornerNode.SetYAndRecalculateBounds(newY);
            }

            // Group bounds are recomputed from the moved corners.
            group.computeGroupBounds();
        }

        /// <summary>
        /// Create constraints that ensure that child nodes are placed inside the group.
        /// Constraints are created between the top-left corner node of the group and all child nodes,
        /// and also between all child nodes and the bottom-right corner node of the group.
        /// </summary>
        /// <param name="group">The group.</param>
        /// <returns>THe created constraints.</returns>
        private static IEnumerable<Constraint> CreateChildrenInGroupConstraints(Group group)
        {
            var topLeftNode = @group.topLeftCornerNode;
            var bottomRightNode = @group.bottomRightCornerNode;

            // Children are the group's non-virtual leaves plus the four corner nodes of each
            // non-virtual child group. Members an untangling group has taken over are not in these
            // lists during that pass, so they get no constraints here.
            var childNodes = group.leaves.Where(i => !i.isVirtual)
                .Concat(group.groups.Where(i => !i.isVirtual).SelectMany(i => i.leaves.Where(j => j.isVirtual)));

            foreach (var childNode in childNodes)
            {
                // Child-group corners keep a gap of 2 from the frame and plain nodes a gap of 1,
                // measured edge to edge by the separation helpers.
                var gap = childNode.isVirtual ? 2 : 1;
                yield return CreateSeparationConstraintX(topLeftNode, childNode, gap);
                yield return CreateSeparationConstraintY(topLeftNode, childNode, gap);
                yield return CreateSeparationConstraintX(childNode, bottomRightNode, gap);
                yield return CreateSeparationConstraintY(childNode, bottomRightNode, gap);
            }
        }

        /// <summary>
        /// Used for connector ends: a plain node stands for itself and a group for its anchor node,
        /// and any other id throws a plain Exception.
        /// </summary>
        private GraphNode GetColaNodeOrGroupAnchorNodeByDiagramNodeId(DiagramNodeId diagramNodeId)
        {
            if (_diagramNodeIdToColaNodeMap.TryGetValue(diagramNodeId, out var colaNode))
                return colaNode;

            if (_diagramNodeIdToColaGroupMap.TryGetValue(diagramNodeId, out var colaGroup))
                return colaGroup.anchorNode;

            throw new Exception($"No cola node or group anchor node found for {diagramNodeId}");
        }

        /// <summary>
        /// Returns null instead of throwing, so the constraint lookups can try a plain node first
        /// and a group second.
        /// </summary>
        private GraphNode TryGetColaNodeByDiagramNodeId(DiagramNodeId diagramNodeId)
        {
            return _diagramNodeIdToColaNodeMap.TryGetValue(diagramNodeId, out var colaNode) ? colaNode : null;
        }

        private Group TryGetColaGroupByDiagramNodeId(DiagramNodeId diagramNodeId)
        {
            return _diagramNodeIdToColaGroupMap.TryGetValue(diagramNodeId, out var colaGroup) ? colaGroup : null;
        }

        /// <summary>
        /// Reports every plain node and group with its current rectangle and tokens; corner and
        /// anchor nodes are not reported.
        /// </summary>
        private DiagramLayoutInfo GetLayoutInfo()
        {
            var diagramNodeLayoutInfos = new DiagramLayoutInfo();

            foreach (var item in _colaNodeToDiagramNodeIdMap)
            {
                var colaNode = item.Key;
                var diagramNodeId = item.Value;
                var positionConcurrencyToken = _diagramNodeIdToPositionConcurrencyTokenMap[diagramNodeId];
                // Cola stores centres, so the rectangle is rebuilt from centre and size.
                var center = new Point2D(colaNode.x, colaNode.y);
                var size = new Size2D(colaNode.width, colaNode.height);
                var rect = Rect2D.CreateFromCenterAndSize(center, size);
                diagramNodeLayoutInfos.AddNode(diagramNodeId, rect, positionConcurrencyToken);
            }

            foreach (var item in _colaGroupToDiagramNodeIdMap)
            {
                var colaGroup = item.Key;
                var diagramNodeId = item.Value;
                // Groups report both tokens, while plain nodes report only the position token.
                var positionConcurrencyToken = _diagramNodeIdToPositionConcurrencyTokenMap[diagramNodeId];
                var sizeConcurrencyToken = _diagramNodeIdToSizeConcurrencyTokenMap[diagramNodeId];
                var center = new Point2D(colaGroup.bounds.cx(), colaGroup.bounds.cy());
                var size = new Size2D(colaGroup.bounds.width(), colaGroup.bounds.height());
                var groupRect = Rect2D.CreateFromCenterAndSize(center, size);
                var margin = _diagramNodeIdToMarginMap[diagramNodeId];
                // The children area is the group rectangle minus the stored margin.
                var childrenAreaRect = groupRect.WithoutMargin(margin);
                diagramNodeLayoutInfos.AddGroup(diagramNodeId, groupRect, positionConcurrencyToken, sizeConcurrencyToken, childrenAreaRect);
            }

            return diagramNodeLayoutInfos;
        }
    }
}
