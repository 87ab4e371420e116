/*
 * Applies every change to a model-based diagram through one mutable state builder, and turns those
 * changes into batches of a new snapshot plus events for listeners. Each public operation is
 * wrapped in Mutate, which takes the lock and counts nesting, while the private cores and
 * OnUpdated push each successful builder change into a fresh snapshot and a queue of pending
 * events. PublishChanges empties that queue into one StateChanged batch when the nesting depth
 * returns to zero, so operations composed inside another operation or a caller's Mutate are
 * reported together. Requests about model nodes and relationships are forwarded to a
 * ModelPresenter created with this entity and the shape factory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.Events;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Implementation.ModelBased
{
    /// <summary>
    /// Holds a diagram that shows a model. Each operation updates the state builder under the state
    /// update lock, takes a new snapshot and raises StateChanged with it and the events of the
    /// change. Operations nested in Mutate are reported together, once the outermost one ends.
    /// </summary>
    public class ModelBasedDiagramEntity : IModelPresenterDiagramEntity
    {
        private readonly IModelPresenter _modelPresenter;
        /// <summary>
        /// Events queued by OnUpdated since the last publish; PublishChanges copies and clears them
        /// when the outermost Mutate ends.
        /// </summary>
        private readonly List<DiagramEventBase> _pendingEvents = new List<DiagramEventBase>();
        /// <summary>
        /// The mutable state every operation edits; not readonly because Replace swaps in another
        /// builder.
        /// </summary>
        private IModelBasedDiagramStateBuilder _diagramStateBuilder;
        /// <summary>
        /// Volatile so threads that read CurrentState without taking the lock see the latest
        /// snapshot written by OnUpdated.
        /// </summary>
        private volatile IModelBasedDiagramState _currentState;
        /// <summary>
        /// Nesting count of active Mutate calls, only changed while the lock is held; changes are
        /// published only when it drops back to zero.
        /// </summary>
        private int _mutationDepth;
        /// <summary>
        /// Set by any successful OnUpdated, so PublishChanges can skip raising StateChanged when a
        /// whole batch changed nothing.
        /// </summary>
        private bool _isStateChanged;

        /// <summary>
        /// Mutate locks on this object, so any code holding it blocks every update until it lets
        /// go.
        /// </summary>
        public object StateUpdateLockObject { get; } = new object();
        /// <summary>
        /// Raised while the lock is still held, on the thread that made the outermost Mutate call.
        /// </summary>
        public event Action<DiagramEventBatch> StateChanged;

        public ModelBasedDiagramEntity(IModelBasedDiagramStateBuilder diagramStateBuilder, IModelBasedDiagramShapeFactory diagramShapeFactory)
        {
            _diagramStateBuilder = diagramStateBuilder;
            // Takes an initial snapshot so CurrentState is valid before any update; the cast
            // throws if the builder does not produce model-based snapshots.
            _currentState = (IModelBasedDiagramState)diagramStateBuilder.GetSnapshot();
            // Created after the first snapshot is taken, so CurrentState is already set when the
            // presenter receives this entity.
            _modelPresenter = new ModelPresenter(this, diagramShapeFactory);
        }

        /// <summary>
        /// Follows every update at once, also within a Mutate that has not ended yet.
        /// </summary>
        public IModelBasedDiagramState CurrentState => _currentState;
        IDiagramState IDiagramEntity.CurrentState => _currentState;

        /// <summary>
        /// Caller code gets this entity, so every operation it calls nests inside this Mutate and
        /// is published as one batch.
        /// </summary>
        public void Mutate(Action<IModelBasedDiagramEntity> mutatorAction) => Mutate(() => mutatorAction(this));

        /// <summary>
        /// Adapts a void action to the generic Mutate; the returned true is discarded.
        /// </summary>
        private void Mutate(Action action) => Mutate(() =>
        {
            action();
            return true;
        });

        /// <summary>
        /// The C# lock is reentrant, so a nested call from the same thread passes straight through
        /// and only raises the depth. Because the decrement sits in finally, the depth is restored
        /// even when the function throws, and changes already made before the exception are still
        /// published by the outermost call.
        /// </summary>
        private T Mutate<T>(Func<T> function)
        {
            lock (StateUpdateLockObject)
            {
                _mutationDepth++;
                try
                {
                    return function();
                }
                finally
                {
                    _mutationDepth--;
                    if (_mutationDepth == 0)
                        PublishChanges();
                }
            }
        }

        /// <summary>
        /// Copies the queue before clearing it, so handlers get a list that later updates cannot
        /// alter. The flag and queue are reset before StateChanged is invoked, so a handler that
        /// calls Mutate again starts a fresh batch instead of publishing these events a second
        /// time.
        /// </summary>
        private void PublishChanges()
        {
            // A batch of operations that changed nothing raises no StateChanged at all.
            if (!_isStateChanged)
                return;

            var events = _pendingEvents.ToList();
            _pendingEvents.Clear();
            _isStateChanged = false;

            StateChanged?.Invoke(new DiagramEventBatch(_currentState, events));
        }

        /// <summary>
        /// Records a builder result: on success it refreshes the snapshot at once and queues an
        /// event. createEvent is a factory, so the event is built only on success and only after
        /// the builder change, which lets it read the updated state, as AddNode's node snapshot
        /// does. Returns isUpdated so callers can chain follow-up work. Calls without createEvent
        /// (properties, model and association updates) still mark the batch changed but add no
        /// event of their own.
        /// </summary>
        private bool OnUpdated(bool isUpdated, Func<DiagramEventBase> createEvent = null)
        {
            if (!isUpdated)
                return false;

            _isStateChanged = true;
            _currentState = (IModelBasedDiagramState)_diagramStateBuilder.GetSnapshot();

            if (createEvent != null)
                _pendingEvents.Add(createEvent());

            return true;
        }

        /// <summary>
        /// If the builder rejects the node nothing else happens. The parent is set directly on the
        /// builder, so no separate parent-changed event is queued; the added event instead carries
        /// the node and its parent as they stand after both steps.
        /// </summary>
        public void AddNode(IDiagramNode newNode, DiagramNodeId? parentNodeId = null) => Mutate(() =>
        {
            if (!_diagramStateBuilder.AddNode(newNode))
                return;

            if (parentNodeId != null)
                _diagramStateBuilder.UpdateNodeParent(newNode.Id, parentNodeId);

            OnUpdated(true, () => new DiagramNodeAddedEvent(
                DiagramNodeSnapshot.Create(_diagramStateBuilder.GetNode(newNode.Id)),
                _diagramStateBuilder.TryGetParentNodeId(newNode.Id).ToNullable()));
        });

        public void UpdateNodeParent(DiagramNodeId childNodeId, DiagramNodeId? newParentNodeId) => Mutate(() =>
        {
            // Read before the update so the event can report both the old and the new parent.
            var oldParentNodeId = _diagramStateBuilder.TryGetParentNodeId(childNodeId).ToNullable();
            OnUpdated(_diagramStateBuilder.UpdateNodeParent(childNodeId, newParentNodeId),
                () => new DiagramNodeParentChangedEvent(childNodeId, oldParentNodeId, newParentNodeId));
        });

        /// <summary>
        /// Name, stereotype, tooltip and payload changes are always tagged ModelChange, whoever
        /// calls them.
        /// </summary>
        public void UpdateNodeName(DiagramNodeId nodeId, string newName) => Mutate(() =>
            OnUpdated(_diagramStateBuilder.UpdateNodeName(nodeId, newName),
                () => new DiagramNodeNameChangedEvent(nodeId, DiagramNodeChangeReason.ModelChange, newName)));

        public void UpdateNodeStereotype(DiagramNodeId nodeId, string newStereotype) => Mutate(() =>
            OnUpdated(_diagramStateBuilder.UpdateNodeStereotype(nodeId, newStereotype),
                () => new DiagramNodeStereotypeChangedEvent(nodeId, DiagramNodeChangeReason.ModelChange, newStereotype)));

        public void UpdateNodeTooltip(DiagramNodeId nodeId, string newTooltip) => Mutate(() =>
            OnUpdated(_diagramStateBuilder.UpdateNodeTooltip(nodeId, newTooltip),
                () => new DiagramNodeTooltipChangedEvent(nodeId, DiagramNodeChangeReason.ModelChange, newTooltip)));

        public void UpdateNodePayload(DiagramNodeId nodeId, object newPayload) => Mutate(() =>
            OnUpdated(_diagramStateBuilder.UpdateNodePayload(nodeId, newPayload),
                () => new DiagramNodePayloadChangedEvent(nodeId, DiagramNodeChangeReason.ModelChange, newPayload)));

        public void UpdateNodeSizeWithFixedTopLeft(DiagramNodeId nodeId, Size2D newSize, DiagramNodeChangeReason changeReason)
            => Mutate(() => UpdateNodeSizeCore(nodeId, newSize, changeReason));

        /// <summary>
        /// Unlike the guarded update in ApplyGroupSize, no token is passed in; the builder returns
        /// one through concurrencyToken and the event carries it.
        /// </summary>
        private void UpdateNodeSizeCore(DiagramNodeId nodeId, Size2D newSize, DiagramNodeChangeReason changeReason)
        {
            var isUpdated = _diagramStateBuilder.ForcedUpdateNodeSizeWithFixedTopLeft(nodeId, newSize, out var concurrencyToken);
            OnUpdated(isUpdated, () => new DiagramNodeTotalSizeChangedEvent(nodeId, changeReason, newSize, concurrencyToken));
        }

        /// <summary>
        /// Header sizes are measured from the node's contents, so the change is automatic sizing.
        /// A non-group node is arranged to the size that fits its header and children; group nodes are sized by the layout.
        /// </summary>
        public void UpdatePreferredHeaderSize(DiagramNodeId nodeId, Size2D newSize) => Mutate(() =>
        {
            // Arranging runs only if the preferred header size actually changed.
            if (!OnUpdated(_diagramStateBuilder.UpdatePreferredHeaderSize(nodeId, newSize),
                    () => new DiagramNodePreferredHeaderSizeChanged(nodeId, DiagramNodeChangeReason.AutomaticSizing, newSize)))
                return;

            // Read from CurrentState, which OnUpdated has just refreshed, so the new header size
            // is already included.
            var node = CurrentState.GetNode(nodeId);
            var diagramFeatureProvider = CurrentState.DiagramFeatureProvider;
            if (diagramFeatureProvider.IsGroupNode(node.Stereotype))
                return;

            // First the total size that fits the header and children is worked out, then a full
            // arrangement for that size, which ArrangeNodes applies while nested in this Mutate.
            var arranger = new NonGroupDiagramNodeArranger(diagramFeatureProvider);
            var childNodes = CurrentState.GetChildNodes(nodeId).ToList();
            var newTotalSize = arranger.CalculateNodeSizeByPreferredHeaderSizes(node, childNodes);
            ArrangeNodes(new[] { arranger.CalculateArrangementWithNewTotalSize(node, childNodes, newTotalSize) }, DiagramNodeChangeReason.AutomaticSizing);
        });

        public void UpdateNodeAbsoluteTopLeft(DiagramNodeId nodeId, Point2D newAbsoluteTopLeft, DiagramNodeChangeReason changeReason)
            => Mutate(() => UpdateNodeAbsoluteTopLeftCore(nodeId, newAbsoluteTopLeft, changeReason));

        /// <summary>
        /// The old position is read before the update so dependent children can be shifted by the
        /// same amount; e.g. a node moved from (10,20) to (40,25) shifts each dependent child by
        /// (30,5). A missing node gives the default point.
        /// </summary>
        private void UpdateNodeAbsoluteTopLeftCore(DiagramNodeId nodeId, Point2D newAbsoluteTopLeft, DiagramNodeChangeReason changeReason)
        {
            var oldAbsoluteTopLeft = _diagramStateBuilder.TryGetNode(nodeId).Select(i => i.AbsoluteTopLeft).ToValueOrDefault();
            var isUpdated = _diagramStateBuilder.ForcedUpdateNodeAbsoluteTopLeft(nodeId, newAbsoluteTopLeft, out var concurrencyToken);
            if (OnUpdated(isUpdated, () => new DiagramNodeAbsoluteTopLeftChangedEvent(nodeId, changeReason, newAbsoluteTopLeft, concurrencyToken)))
                MoveDependentChildNodes(nodeId, newAbsoluteTopLeft - oldAbsoluteTopLeft);
        }

        /// <summary>
        /// Dependent child nodes are placed by their parent, not by the layout, so they move with it.
        /// </summary>
        private void MoveDependentChildNodes(DiagramNodeId parentNodeId, Vector2D moveVector)
        {
            // Goes through UpdateNodeAbsoluteTopLeftCore, so dependent children of dependent
            // children move too, each reported by its own event.
            foreach (var childNode in _diagramStateBuilder.GetDependentChildNodes(parentNodeId))
                UpdateNodeAbsoluteTopLeftCore(childNode.Id, childNode.AbsoluteTopLeft + moveVector, DiagramNodeChangeReason.DependentChildNodeLayout);
        }

        public void UpdateNodeChildrenAreaTopLeft(DiagramNodeId nodeId, Vector2D newChildrenAreaTopLeft, DiagramNodeChangeReason changeReason) => Mutate(() =>
            OnUpdated(_diagramStateBuilder.UpdateNodeChildrenAreaTopLeft(nodeId, newChildrenAreaTopLeft),
                () => new DiagramNodeChildrenAreaTopLeftChangedEvent(nodeId, changeReason, newChildrenAreaTopLeft)));

        public void UpdateNodeChildrenAreaSize(DiagramNodeId nodeId, Size2D newSize, DiagramNodeChangeReason changeReason) => Mutate(() =>
            OnUpdated(_diagramStateBuilder.UpdateNodeChildrenAreaSize(nodeId, newSize),
                () => new DiagramNodeChildrenAreaSizeChangedEvent(nodeId, changeReason, newSize)));

        /// <summary>
        /// A single node is handled as a one-element set, so both forms share the same batch logic.
        /// </summary>
        public void UpdateNodePinState(DiagramNodeId nodeId, bool isPinned = true) => UpdateNodesPinState(new[] { nodeId }, isPinned);

        public void UpdateNodesPinState(IEnumerable<DiagramNodeId> nodeIds, bool isPinned = true) => Mutate(() =>
        {
            foreach (var nodeId in nodeIds)
                UpdateLayoutModeFlag(nodeId, DiagramShapeLayoutMode.Pinned, isPinned);
        });

        /// <summary>
        /// Sets or clears one flag and keeps the others: from Pinned, setting Dragged gives
        /// Pinned|Dragged, and clearing Pinned from that leaves Dragged. A missing node starts from
        /// the default mode.
        /// </summary>
        private void UpdateLayoutModeFlag(DiagramNodeId nodeId, DiagramShapeLayoutMode flag, bool isSet)
        {
            var oldLayoutMode = _diagramStateBuilder.TryGetNode(nodeId).Select(i => i.LayoutMode).ToValueOrDefault();
            var newLayoutMode = isSet ? oldLayoutMode | flag : oldLayoutMode & ~flag;
            OnUpdated(_diagramStateBuilder.UpdateNodeLayoutMode(nodeId, newLayoutMode),
                () => new DiagramNodeLayoutModeChangedEvent(nodeId, DiagramNodeChangeReason.UserInput, oldLayoutMode, newLayoutMode));
        }

        /// <summary>
        /// All arrangements run in one Mutate, so their events reach listeners as a single batch.
        /// </summary>
        public void ArrangeNodes(IEnumerable<DiagramNodeArrangement> nodeArrangements, DiagramNodeChangeReason changeReason) => Mutate(() =>
        {
            foreach (var nodeArrangement in nodeArrangements)
                ArrangeNode(nodeArrangement, changeReason);
        });

        /// <summary>
        /// Position goes first, so dependent children move by the old-to-new top-left vector, then
        /// total size, header size, children area top-left and children area size. Each part is
        /// reported only if it actually changed.
        /// </summary>
        private void ArrangeNode(DiagramNodeArrangement nodeArrangement, DiagramNodeChangeReason changeReason)
        {
            var (nodeId, newRect, newHeaderSize, newChildrenAreaTopLeft, newChildrenAreaSize) = nodeArrangement;

            UpdateNodeAbsoluteTopLeftCore(nodeId, newRect.TopLeft, changeReason);
            UpdateNodeSizeCore(nodeId, newRect.Size, changeReason);
            OnUpdated(_diagramStateBuilder.UpdateNodeHeaderSize(nodeId, newHeaderSize),
                () => new DiagramNodeHeaderSizeChangedEvent(nodeId, changeReason, newHeaderSize));
            OnUpdated(_diagramStateBuilder.UpdateNodeChildrenAreaTopLeft(nodeId, newChildrenAreaTopLeft),
                () => new DiagramNodeChildrenAreaTopLeftChangedEvent(nodeId, changeReason, newChildrenAreaTopLeft));
            OnUpdated(_diagramStateBuilder.UpdateNodeChildrenAreaSize(nodeId, newChildrenAreaSize),
                () => new DiagramNodeChildrenAreaSizeChangedEvent(nodeId, changeReason, newChildrenAreaSize));
        }

        /// <summary>
        /// While the drag goes on the nodes are marked as dragged, so the layout holds them where
        /// the user puts them; the last call, with isFinished, clears the mark.
        /// </summary>
        public void DragResizeNodesTo(IReadOnlyCollection<DiagramNodeArrangement> nodeArrangements, bool isFinished = true) => Mutate(() =>
        {
            // Arrangements for nodes not in the diagram are skipped. The Dragged flag is set on
            // every call until the final one, which clears it.
            foreach (var nodeArrangement in nodeArrangements.Where(i => _diagramStateBuilder.ContainsNode(i.DiagramNodeId)))
            {
                var nodeId = nodeArrangement.DiagramNodeId;
                UpdateLayoutModeFlag(nodeId, DiagramShapeLayoutMode.Dragged, !isFinished);
                ArrangeNode(nodeArrangement, DiagramNodeChangeReason.UserInput);

                // The finished event is queued even when the arrangement itself changed nothing,
                // so listeners always learn that the drag ended.
                if (isFinished)
                    OnUpdated(true, () => new DiagramNodeDragFinishedEvent(nodeId, DiagramNodeChangeReason.UserInput));
            }
        });

        public void DragNodeTo(DiagramNodeId nodeId, Point2D newCenter, bool isFinished = true)
            => DragNodesTo(new[] { new DiagramNodeDragDescriptor(nodeId, newCenter) }, isFinished);

        public void DragNodesTo(IReadOnlyCollection<DiagramNodeDragDescriptor> dragDescriptors, bool isFinished = true) => Mutate(() =>
        {
            // Nodes not in the diagram are skipped; the dragged event is queued even when the
            // position did not change.
            foreach (var (nodeId, newCenter) in dragDescriptors.Where(i => _diagramStateBuilder.ContainsNode(i.DiagramNodeId)))
            {
                var node = _diagramStateBuilder.GetNode(nodeId);
                UpdateLayoutModeFlag(nodeId, DiagramShapeLayoutMode.Dragged, !isFinished);
                // The center is turned into a top-left with the node's current total size: center
                // (100,50) and size 40x20 give top-left (80,40).
                UpdateNodeAbsoluteTopLeftCore(nodeId, Rect2D.CreateFromCenterAndSize(newCenter, node.NodeTotalSize).TopLeft, DiagramNodeChangeReason.UserInput);
                OnUpdated(true, () => new DiagramNodeDraggedEvent(nodeId, DiagramNodeChangeReason.UserInput, newCenter));

                if (isFinished)
                    OnUpdated(true, () => new DiagramNodeDragFinishedEvent(nodeId, DiagramNodeChangeReason.UserInput));
            }
        });

        public void DragNodeBy(DiagramNodeId nodeId, Vector2D dragVector, bool isFinished = true)
            => DragNodesBy(new[] { nodeId }, dragVector, isFinished);

        public void DragNodesBy(IEnumerable<DiagramNodeId> nodeIds, Vector2D dragVector, bool isFinished = true) => Mutate(() =>
        {
            // Shifts each node's current center by the vector: center (100,50) dragged by (5,-10)
            // goes to (105,40). Missing ids are dropped here and checked again in DragNodesTo.
            var dragDescriptors = nodeIds
                .Where(_diagramStateBuilder.ContainsNode)
                .Select(i => new DiagramNodeDragDescriptor(i, _diagramStateBuilder.GetNode(i).AbsoluteRect.Center + dragVector))
                .ToList();
            // Nested Mutate, so the drag events join this batch.
            DragNodesTo(dragDescriptors, isFinished);
        });

        /// <summary>
        /// Child nodes go first, then the node's connectors, each reported by its own event.
        /// </summary>
        public void RemoveNode(DiagramNodeId nodeId) => Mutate(() =>
        {
            // The child ids are copied with ToList before removal starts; each child goes through
            // RemoveNode, so a whole subtree is removed depth first with an event for every node.
            foreach (var childNodeId in _diagramStateBuilder.GetChildNodeIds(nodeId).ToList())
                RemoveNode(childNodeId);

            // Connectors go through RemoveConnector, so each one is reported by its own event
            // before the node itself is removed.
            foreach (var connectorId in _diagramStateBuilder.GetConnectors(nodeId).Select(i => i.Id).ToList())
                RemoveConnector(connectorId);

            OnUpdated(_diagramStateBuilder.RemoveNode(nodeId), () => new DiagramNodeRemovedEvent(nodeId));
        });

        /// <summary>
        /// The event is built after the addition, from the connector as the builder now stores it.
        /// </summary>
        public void AddConnector(IDiagramConnector newConnector) => Mutate(() =>
            OnUpdated(_diagramStateBuilder.AddConnector(newConnector),
                () => new DiagramConnectorAddedEvent(_diagramStateBuilder.GetConnector(newConnector.Id))));

        public void UpdateConnectorRoute(DiagramConnectorId connectorId, Route newRoute) => Mutate(() =>
            OnUpdated(_diagramStateBuilder.UpdateConnectorRoute(connectorId, newRoute),
                () => new DiagramConnectorRouteChangedEvent(connectorId, newRoute)));

        public void UpdateConnectorPayload(DiagramConnectorId connectorId, object newPayload) => Mutate(() =>
            OnUpdated(_diagramStateBuilder.UpdateConnectorPayload(connectorId, newPayload),
                () => new DiagramConnectorPayloadChangedEvent(connectorId, newPayload)));

        /// <summary>
        /// Builds the new payload from the connector as it stands now; nothing happens if the
        /// connector is missing. The call to the other overload nests, so its event joins this
        /// batch.
        /// </summary>
        public void UpdateConnectorPayload(DiagramConnectorId connectorId, Func<IDiagramConnector, object> newPayloadFunc) => Mutate(() =>
            _diagramStateBuilder.TryGetConnector(connectorId).IfHasValue(i => UpdateConnectorPayload(connectorId, newPayloadFunc(i))));

        public void RemoveConnector(DiagramConnectorId connectorId) => Mutate(() =>
            OnUpdated(_diagramStateBuilder.RemoveConnector(connectorId), () => new DiagramConnectorRemovedEvent(connectorId)));

        /// <summary>
        /// Positions are applied only to nodes whose position token is still the one the layout
        /// had; group sizes likewise with the size token. Stale results are dropped.
        /// </summary>
        public void ApplyLayout(DiagramLayoutInfo layoutInfo, LayoutInfoComponent layoutInfoComponentsToApply = LayoutInfoComponent.NodePositionAndGroupSize) => Mutate(() =>
        {
            // Positions of plain nodes and groups are applied before any group size, and each
            // accepted move also shifts that node's dependent children.
            if (layoutInfoComponentsToApply.HasFlag(LayoutInfoComponent.NodePosition))
            {
                foreach (var (nodeId, newRect, positionConcurrencyToken) in layoutInfo.Nodes.Concat(layoutInfo.Groups))
                    ApplyNodePosition(nodeId, newRect.TopLeft, positionConcurrencyToken);
            }

            if (layoutInfoComponentsToApply.HasFlag(LayoutInfoComponent.GroupSize))
            {
                foreach (var groupLayoutInfo in layoutInfo.Groups)
                    ApplyGroupSize(groupLayoutInfo);
            }
        });

        /// <summary>
        /// Nodes not in the diagram are skipped. The guarded update succeeds only if the token
        /// still matches, and the event carries the layout's token.
        /// </summary>
        private void ApplyNodePosition(DiagramNodeId nodeId, Point2D newTopLeft, int positionConcurrencyToken)
        {
            var maybeNode = _diagramStateBuilder.TryGetNode(nodeId);
            if (!maybeNode.HasValue)
                return;

            var oldTopLeft = maybeNode.Value.AbsoluteTopLeft;
            var isUpdated = _diagramStateBuilder.GuardedUpdateNodeAbsoluteTopLeft(nodeId, newTopLeft, positionConcurrencyToken);
            if (OnUpdated(isUpdated, () => new DiagramNodeAbsoluteTopLeftChangedEvent(nodeId, DiagramNodeChangeReason.AutomaticLayout, newTopLeft, positionConcurrencyToken)))
                MoveDependentChildNodes(nodeId, newTopLeft - oldTopLeft);
        }

        private void ApplyGroupSize(GroupLayoutInfo groupLayoutInfo)
        {
            // The third component of the group info is not used here.
            var (nodeId, newRect, _, sizeConcurrencyToken, childrenAreaRect) = groupLayoutInfo;
            const DiagramNodeChangeReason changeReason = DiagramNodeChangeReason.AutomaticLayout;

            var isUpdated = _diagramStateBuilder.GuardedUpdateNodeSizeWithFixedTopLeft(nodeId, newRect.Size, sizeConcurrencyToken);
            // If the guarded size update is rejected, the children area is left as it is.
            if (!OnUpdated(isUpdated, () => new DiagramNodeTotalSizeChangedEvent(nodeId, changeReason, newRect.Size, sizeConcurrencyToken)))
                return;

            // The children area offset is stored relative to the node's top-left: a group at
            // (100,100) with its children area at (110,130) gives (10,30).
            var newChildrenAreaTopLeft = childrenAreaRect.TopLeft - newRect.TopLeft;
            OnUpdated(_diagramStateBuilder.UpdateNodeChildrenAreaTopLeft(nodeId, newChildrenAreaTopLeft),
                () => new DiagramNodeChildrenAreaTopLeftChangedEvent(nodeId, changeReason, newChildrenAreaTopLeft));
            OnUpdated(_diagramStateBuilder.UpdateNodeChildrenAreaSize(nodeId, childrenAreaRect.Size),
                () => new DiagramNodeChildrenAreaSizeChangedEvent(nodeId, changeReason, childrenAreaRect.Size));
        }

        /// <summary>
        /// Property changes queue no event of their own; listeners see them only through the new
        /// state in the batch.
        /// </summary>
        public void WithProperty(string name, object value) => Mutate(() => OnUpdated(_diagramStateBuilder.AddOrUpdateProperty(name, value)));

        public void WithoutProperty(string name) => Mutate(() => OnUpdated(_diagramStateBuilder.RemoveProperty(name)));

        /// <summary>
        /// Removes every node and connector; reported by a single cleared event.
        /// </summary>
        public void Clear() => Mutate(() =>
        {
            // Calls the builder directly instead of RemoveNode, so no per-node events are queued;
            // one DiagramClearedEvent stands for all of them, even when the diagram was already
            // empty.
            foreach (var nodeId in _diagramStateBuilder.NodeIds.ToList())
                _diagramStateBuilder.RemoveNode(nodeId);

            OnUpdated(true, () => new DiagramClearedEvent());
        });

        /// <summary>
        /// Reported as a clear followed by the addition of the new contents.
        /// </summary>
        public void Replace(IDiagramStateBuilder newState) => Mutate(() =>
        {
            // Later operations edit newState itself. The cast throws if newState is not a
            // model-based builder.
            _diagramStateBuilder = (IModelBasedDiagramStateBuilder)newState;
            OnUpdated(true, () => new DiagramClearedEvent());

            // Nodes are announced in the order GetNodesInTopDownOrder returns and before any
            // connector, so every connector event follows the events of the nodes already
            // announced.
            foreach (var node in newState.GetNodesInTopDownOrder())
                OnUpdated(true, () => new DiagramNodeAddedEvent(DiagramNodeSnapshot.Create(node), newState.TryGetParentNodeId(node.Id).ToNullable()));

            foreach (var connector in newState.Connectors)
                OnUpdated(true, () => new DiagramConnectorAddedEvent(connector));
        });

        /// <summary>
        /// The builder drops associations to model items missing from the new model; no event is
        /// queued for this.
        /// </summary>
        public void UpdateModel(IModelState newModelState) => Mutate(() => OnUpdated(_diagramStateBuilder.UpdateModel(newModelState)));

        public void AddModelNodeToDiagramNode(DiagramNodeId diagramNodeId, ModelNodeId modelNodeId)
            => Mutate(() => OnUpdated(_diagramStateBuilder.AddModelNodeToDiagramNode(diagramNodeId, modelNodeId)));

        public void AddModelRelationshipToDiagramConnector(DiagramConnectorId connectorId, ModelRelationshipId relationshipId)
            => Mutate(() => OnUpdated(_diagramStateBuilder.AddModelRelationshipToDiagramConnector(connectorId, relationshipId)));

        /// <summary>
        /// After the node, its relationships to nodes already in the diagram are shown as well.
        /// </summary>
        public Maybe<DiagramNodeAddResult> TryAddOrUpdateModelNode(ModelNodeId modelNodeId, Point2D? initialNodeCenter = null,
            bool updateChildNodes = false, bool randomizePosition = false) => Mutate(() =>
        {
            // Randomizing applies only when a center is given; an unknown model node passes the
            // default stereotype.
            if (randomizePosition && initialNodeCenter != null)
            {
                var stereotype = CurrentState.ModelState.TryGetNode(modelNodeId).Select(i => i.Stereotype).ToValueOrDefault();
                initialNodeCenter = CurrentState.DiagramFeatureProvider.RandomizePosition(initialNodeCenter.Value, stereotype);
            }

            var result = _modelPresenter.TryAddOrUpdateModelNode(modelNodeId, initialCenter: initialNodeCenter);
            // If the presenter adds or updates nothing, relationships and child nodes are left
            // alone.
            if (!result.HasValue)
                return result;

            // Every relationship of the model node is passed to the presenter, and the result of
            // each attempt is ignored.
            foreach (var relationship in CurrentState.ModelState.GetRelationships(modelNodeId).ToList())
                _modelPresenter.TryAddOrUpdateModelRelationship(relationship.Id);

            if (updateChildNodes)
            {
                // Collects the model nodes shown by each direct child of the returned diagram node
                // and has the presenter refresh each one.
                var childModelNodeIds = CurrentState.GetChildNodeIds(result.Value.DiagramNodeId).SelectMany(CurrentState.GetModelNodeIds).ToList();
                foreach (var childModelNodeId in childModelNodeIds)
                    _modelPresenter.UpdateDiagramNode(childModelNodeId);
            }

            return result;
        });

        /// <summary>
        /// Runs inside Mutate, so the presenter's changes are published as one batch.
        /// </summary>
        public Maybe<DiagramConnectorId> TryAddOrUpdateModelRelationship(ModelRelationshipId relationshipId)
            => Mutate(() => _modelPresenter.TryAddOrUpdateModelRelationship(relationshipId));
    }
}
