/*
 * Keeps each shape in two places that change together: dictionaries keyed by id for lookups, and
 * observable collections that the view binds to; every add, remove and clear updates both.
 * UpdateDiagramState has to run before AddNode, the resize handlers and default-size requests,
 * since they read the stored state. Each new node gets a mini button panel, and
 * SubscribeToNodeEvents turns the node's events into this class's events or into focus changes on
 * the shared MiniButtonFocusManager. Drag and resize keep running totals in fields from Prepared
 * to Finished or Cancelled, so only one of each is tracked at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Graphs;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.UI.Diagramming.Viewport;
using Lorvaren.SoftVis.UI.Wpf.ContextMenus;
using Lorvaren.Util;
using Lorvaren.Util.UI;
using Lorvaren.Util.UI.Wpf.Commands;
using Lorvaren.Util.UI.Wpf.ViewModels;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// The nodes and connectors of a diagram seen through a viewport. The diagram's UI updater adds, updates and
    /// removes them; what the user does with them comes out as the events below, for the owner of the diagram to
    /// apply to the diagram.
    /// </summary>
    public class DiagramViewportViewModel : ViewModelBase, IDiagramViewportUi
    {
        /// <summary>
        /// Sets the horizontal step between related-node buttons on one edge. The n-th button on an
        /// edge sits at n times this value, so the first is at 20 and the second at 40.
        /// </summary>
        private const double RelatedNodeMiniButtonSpacing = 20;

        private readonly IUndisplayedRelatedModelNodeProvider _undisplayedRelatedModelNodeProvider;
        private readonly IRelatedNodeItemUiFactory _relatedNodeItemUiFactory;
        private readonly MiniButtonFocusManager _miniButtonFocusManager;
        private readonly IGroupDiagramNodeArranger _groupDiagramNodeArranger;
        private readonly INonGroupDiagramNodeArranger _nonGroupDiagramNodeArranger;
        private readonly IContextMenuProvider _contextMenuProvider;
        /// <summary>
        /// Every method in this class that changes this map also changes DiagramNodeViewModels the
        /// same way; the connector map pairs with DiagramConnectorViewModels likewise.
        /// </summary>
        private readonly Dictionary<DiagramNodeId, DiagramNodeViewModel> _diagramNodeViewModels;
        private readonly Dictionary<DiagramConnectorId, DiagramConnectorViewModel> _diagramConnectorViewModels;

        /// <summary>
        /// Holds the latest state from UpdateDiagramState; it stays null until the first call.
        /// </summary>
        private IDiagramState _diagramState;

        /// <summary>
        /// The resize in progress: the node as it was when the resize started and the drag vector since then.
        /// </summary>
        private IDiagramNode _resizedDiagramNode;
        /// <summary>
        /// Holds the sum of every resize step since Prepared. The arrangers always get this total
        /// applied to the starting node, never just the latest step.
        /// </summary>
        private Vector2D _resizeVector;
        /// <summary>
        /// Holds the result of the latest Moving step. It is reset to null on Prepared, so a grip
        /// released without moving reports nothing.
        /// </summary>
        private DiagramNodeArrangement _lastResizeArrangement;

        /// <summary>
        /// Holds the sum of the moves since Prepared; a cancelled drag reports its negation to undo
        /// them.
        /// </summary>
        private Vector2D _dragVector;

        public DiagramViewportViewModel(IUndisplayedRelatedModelNodeProvider undisplayedRelatedModelNodeProvider,
            IRelatedNodeItemUiFactory relatedNodeItemUiFactory, IViewportViewModel viewport,
            MiniButtonFocusManager miniButtonFocusManager,
            IGroupDiagramNodeArranger groupDiagramNodeArranger, INonGroupDiagramNodeArranger nonGroupDiagramNodeArranger,
            IContextMenuProvider contextMenuProvider)
        {
            _undisplayedRelatedModelNodeProvider = undisplayedRelatedModelNodeProvider;
            _relatedNodeItemUiFactory = relatedNodeItemUiFactory;
            Viewport = viewport;
            _miniButtonFocusManager = miniButtonFocusManager;
            _groupDiagramNodeArranger = groupDiagramNodeArranger;
            _nonGroupDiagramNodeArranger = nonGroupDiagramNodeArranger;
            _contextMenuProvider = contextMenuProvider;
            _diagramNodeViewModels = new Dictionary<DiagramNodeId, DiagramNodeViewModel>();
            _diagramConnectorViewModels = new Dictionary<DiagramConnectorId, DiagramConnectorViewModel>();

            DiagramNodeViewModels = new ObservableCollection<DiagramNodeViewModel>();
            DiagramConnectorViewModels = new ObservableCollection<DiagramConnectorViewModel>();
            // A size reported by the view resizes the viewport with reason Other.
            ViewportSizeChangedCommand = new DelegateCommand<Size>(i => Viewport.Resize(i, ViewportChangeReason.Other));
        }

        public IViewportViewModel Viewport { get; }
        public ObservableCollection<DiagramNodeViewModel> DiagramNodeViewModels { get; }
        public ObservableCollection<DiagramConnectorViewModel> DiagramConnectorViewModels { get; }

        /// <summary>
        /// The view reports its size here.
        /// </summary>
        public DelegateCommand<Size> ViewportSizeChangedCommand { get; }

        public event Action<DiagramNodeId> RemoveDiagramNodeRequested;
        public event Action<DiagramNodeId, bool> DiagramNodePinStateChanged;

        /// <summary>
        /// The vector is the move since the previous event; isFinished is true at the end of the drag.
        /// </summary>
        public event Action<DiagramNodeId, Vector2D, bool> DiagramNodeDragged;

        /// <summary>
        /// A resize by the grip (isFinished is false while it goes on) or back to the default size.
        /// </summary>
        public event Action<IReadOnlyCollection<DiagramNodeArrangement>, bool> DiagramNodesResized;

        public event Action<DiagramNodeId, Size2D> DiagramNodePreferredHeaderSizeChanged;

        /// <summary>
        /// Model nodes to add to the diagram around a point, asked for on the given (initiator) node.
        /// </summary>
        public event Action<IReadOnlyCollection<ModelNodeId>, Point2D, DiagramNodeId> ShowModelNodesRequested;

        public Rect2D ViewportRect
        {
            get
            {
                var worldSpaceRect = Viewport.WorldSpaceRect;
                // An empty world-space rect maps to a zero-size rect at the origin. Otherwise the
                // four edges are passed to Rect2D as left, top, right, bottom.
                return worldSpaceRect.IsEmpty
                    ? new Rect2D(0, 0, 0, 0)
                    : new Rect2D(worldSpaceRect.Left, worldSpaceRect.Top, worldSpaceRect.Right, worldSpaceRect.Bottom);
            }
        }

        public void UpdateDiagramState(IDiagramState diagramState)
        {
            // This only stores the state; nothing on screen changes until nodes are added or
            // updated with it.
            _diagramState = diagramState;
        }

        public void AddNode(IDiagramNode diagramNode, IDiagramNodeHeader header, DiagramNodeId? parentNodeId)
        {
            var diagramFeatureProvider = _diagramState.DiagramFeatureProvider;
            // Every node starts with close, pin and resize-grip buttons, and the pin button gets
            // the node's current pin state. Related-node buttons come later, from
            // UpdateRelatedNodeMiniButtons.
            var miniButtonPanel = new MiniButtonPanelViewModel(new MiniButtonViewModelBase[]
            {
                new CloseMiniButtonViewModel(),
                new PinMiniButtonViewModel(diagramNode.IsPinned),
                new ResizeGripViewModel()
            });

            // The variable is declared first so the lambda can capture it. The provider only runs
            // when the Lazy value is first read, and by then the variable holds the view model.
            DiagramNodeViewModel diagramNodeViewModel = null;
            diagramNodeViewModel = new DiagramNodeViewModel(
                diagramNode.Id,
                new Lazy<IContextMenu>(() => _contextMenuProvider.GetContextMenu(diagramNodeViewModel)),
                miniButtonPanel,
                name: diagramNode.Name,
                stereotype: diagramNode.Stereotype,
                tooltip: diagramNode.Tooltip,
                isLinkedToModel: IsLinkedToModel(diagramNode.Id),
                rect: diagramNode.AbsoluteRect,
                preferredHeaderSize: diagramNode.PreferredHeaderSize,
                preferredMaxSize: diagramFeatureProvider.GetNodePreferredMaxSize(diagramNode.Stereotype),
                headerSize: diagramNode.HeaderSize,
                childrenAreaSize: diagramNode.ChildrenAreaSize,
                childrenAreaBorder: diagramFeatureProvider.ChildrenAreaBorder,
                isGroupNode: diagramFeatureProvider.IsGroupNode(diagramNode.Stereotype),
                isPotentialDependentNode: diagramFeatureProvider.IsDependentNode(diagramNode.Stereotype),
                layoutMode: diagramNode.LayoutMode,
                nodeType: diagramNode.Stereotype,
                header: header);

            // The panel gets the node's size now; later Rect changes reach it through the
            // PropertyChanged handler in SubscribeToNodeEvents.
            miniButtonPanel.UpdateShapeSize(diagramNode.NodeTotalSize);
            SubscribeToNodeEvents(diagramNodeViewModel, miniButtonPanel);

            // Add throws ArgumentException for an id that is already present. The node is
            // registered before UpdateParent looks up the parent, and that parent must have been
            // added earlier, or the indexer throws KeyNotFoundException.
            _diagramNodeViewModels.Add(diagramNode.Id, diagramNodeViewModel);
            DiagramNodeViewModels.Add(diagramNodeViewModel);

            diagramNodeViewModel.UpdateParent(parentNodeId.HasValue ? _diagramNodeViewModels[parentNodeId.Value] : null);
            UpdateRelatedNodeMiniButtons(diagramNodeViewModel);
        }

        /// <summary>
        /// The header is replaced only when a new one is given.
        /// </summary>
        public void UpdateNode(IDiagramNode diagramNode, IDiagramNodeHeader newHeader, DiagramNodeId? parentNodeId)
        {
            // The indexer throws KeyNotFoundException for a node that was never added.
            var diagramNodeViewModel = _diagramNodeViewModels[diagramNode.Id];

            diagramNodeViewModel.Name = diagramNode.Name;
            diagramNodeViewModel.Stereotype = diagramNode.Stereotype;
            diagramNodeViewModel.Tooltip = diagramNode.Tooltip;
            if (newHeader != null)
                diagramNodeViewModel.Header = newHeader;
            // This is recomputed from the current diagram state, so a node can turn unlinked even
            // when nothing else about it changes.
            diagramNodeViewModel.IsLinkedToModel = IsLinkedToModel(diagramNode.Id);

            // Position and sizes animate. The layout mode and parent updates take no animation
            // flag.
            diagramNodeViewModel.UpdateTopLeft(diagramNode.AbsoluteTopLeft, animateMovement: true);
            diagramNodeViewModel.UpdateSize(diagramNode.NodeTotalSize, animateMovement: true);
            diagramNodeViewModel.UpdateHeaderSize(diagramNode.HeaderSize, animateMovement: true);
            diagramNodeViewModel.UpdateChildrenAreaSize(diagramNode.ChildrenAreaSize, animateMovement: true);
            diagramNodeViewModel.UpdateLayoutMode(diagramNode.LayoutMode);
            diagramNodeViewModel.UpdateParent(parentNodeId.HasValue ? _diagramNodeViewModels[parentNodeId.Value] : null);

            UpdateRelatedNodeMiniButtons(diagramNodeViewModel);
        }

        /// <summary>
        /// A node is linked while the diagram maps it to a model node; e.g. a loaded node whose symbol is gone is not.
        /// </summary>
        private bool IsLinkedToModel(DiagramNodeId diagramNodeId)
            => !(_diagramState is IModelBasedDiagramState modelBasedDiagramState) || modelBasedDiagramState.GetModelNodeIds(diagramNodeId).Any();

        public void RemoveNode(DiagramNodeId diagramNodeId)
        {
            // Unknown ids are ignored, so removing the same node twice does nothing the second
            // time.
            if (!_diagramNodeViewModels.TryGetValue(diagramNodeId, out var diagramNodeViewModel))
                return;

            // Loops over a copy of Children, since detaching a child can change that collection
            // during the loop. The node is then cut from its own parent and unfocused, so neither
            // the tree nor the focus manager keeps it.
            foreach (var child in diagramNodeViewModel.Children.ToList())
                child.UpdateParent(null);
            diagramNodeViewModel.UpdateParent(null);
            _miniButtonFocusManager.Unfocus(diagramNodeViewModel);

            _diagramNodeViewModels.Remove(diagramNodeId);
            DiagramNodeViewModels.Remove(diagramNodeViewModel);
        }

        /// <summary>
        /// Returns Nothing for an unknown id. This lets callers update a connector that already
        /// exists rather than add it again.
        /// </summary>
        public Maybe<DiagramConnectorViewModel> TryGetConnectorViewModel(DiagramConnectorId connectorId)
        {
            return _diagramConnectorViewModels.TryGetValue(connectorId, out var connectorViewModel)
                ? Maybe.Create(connectorViewModel)
                : Maybe<DiagramConnectorViewModel>.Nothing;
        }

        public void AddConnector(DiagramConnectorViewModel connectorViewModel)
        {
            // Add throws ArgumentException when a connector with this id is already present.
            _diagramConnectorViewModels.Add(connectorViewModel.Id, connectorViewModel);
            DiagramConnectorViewModels.Add(connectorViewModel);
        }

        public void RemoveConnector(DiagramConnectorId connectorId)
        {
            if (!_diagramConnectorViewModels.TryGetValue(connectorId, out var connectorViewModel))
                return;

            _diagramConnectorViewModels.Remove(connectorId);
            DiagramConnectorViewModels.Remove(connectorViewModel);
        }

        /// <summary>
        /// Both properties return copies (ToList), so callers can remove nodes or connectors while
        /// looping over them.
        /// </summary>
        public IReadOnlyCollection<DiagramNodeId> NodeIds => _diagramNodeViewModels.Keys.ToList();
        public IReadOnlyCollection<DiagramConnectorId> ConnectorIds => _diagramConnectorViewModels.Keys.ToList();

        public void Clear()
        {
            // Every node is unfocused before the maps are emptied. Unlike RemoveNode, parent and
            // child links are left untouched.
            foreach (var diagramNodeViewModel in _diagramNodeViewModels.Values)
                _miniButtonFocusManager.Unfocus(diagramNodeViewModel);

            _diagramNodeViewModels.Clear();
            _diagramConnectorViewModels.Clear();
            DiagramNodeViewModels.Clear();
            DiagramConnectorViewModels.Clear();
        }

        public void SelectNodes(IEnumerable<DiagramNodeId> nodeIds, bool focusFirstNode)
        {
            // The ids are read once into a list, since they are checked again for every node.
            var nodeIdList = nodeIds.ToList();

            // Nodes missing from the list are deselected, so this replaces the whole selection.
            // Ids with no node are skipped, and focus only goes to the first id when it has a
            // node.
            foreach (var diagramNodeViewModel in _diagramNodeViewModels.Values)
                diagramNodeViewModel.IsSelected = nodeIdList.Contains(diagramNodeViewModel.Id);

            if (focusFirstNode && nodeIdList.Count > 0 && _diagramNodeViewModels.TryGetValue(nodeIdList[0], out var firstNode))
                _miniButtonFocusManager.Focus(firstNode);
        }

        public void FollowDiagramNodes(IReadOnlyCollection<DiagramNodeId> nodeIds, IDiagramState diagramState)
        {
            // Ids the diagram no longer contains are dropped before the bounding rect is taken. If
            // the rect comes out undefined, the viewport stays where it is.
            var rect = diagramState.GetRect(nodeIds.Where(diagramState.ContainsNode));
            if (rect.IsUndefined())
                return;

            // WPF's Rect takes width and height, not right and bottom.
            Viewport.MakeRectVisible(new Rect(rect.Left, rect.Top, rect.Width, rect.Height), ViewportChangeReason.FollowingNodes, TransitionSpeed.Medium);
        }

        /// <summary>
        /// Called by the view's drag gesture on a node. The vector is the move since the previous call.
        /// A cancelled drag moves the node back where it started.
        /// </summary>
        public void DragNode(DiagramNodeViewModel diagramNodeViewModel, DragEventType dragEventType, Vector2D? dragVector = null)
        {
            // The node view model handles the drag on screen first; the move is reported
            // afterwards. Moving needs a vector, or .Value throws InvalidOperationException. For
            // example, moves (5,0) and (3,2) followed by Cancelled leave _dragVector at (8,2), and
            // the event gets (-8,-2).
            diagramNodeViewModel.DragNode(dragEventType, dragVector);

            switch (dragEventType)
            {
                case DragEventType.Prepared:
                    _dragVector = new Vector2D(0, 0);
                    break;

                case DragEventType.Moving:
                    _dragVector = new Vector2D(_dragVector.Dx + dragVector.Value.Dx, _dragVector.Dy + dragVector.Value.Dy);
                    DiagramNodeDragged?.Invoke(diagramNodeViewModel.Id, dragVector.Value, false);
                    break;

                case DragEventType.Finished:
                    // The moves are already reported, so Finished only closes the drag with a zero
                    // vector.
                    DiagramNodeDragged?.Invoke(diagramNodeViewModel.Id, new Vector2D(0, 0), true);
                    break;

                case DragEventType.Cancelled:
                    DiagramNodeDragged?.Invoke(diagramNodeViewModel.Id, _dragVector * -1, true);
                    break;
            }
        }

        /// <summary>
        /// Lets derived classes reach a node only through its IDiagramNodeUi interface; unknown ids
        /// give Nothing.
        /// </summary>
        protected Maybe<IDiagramNodeUi> TryGetNodeUi(DiagramNodeId diagramNodeId)
        {
            return _diagramNodeViewModels.TryGetValue(diagramNodeId, out var diagramNodeViewModel)
                ? Maybe.Create<IDiagramNodeUi>(diagramNodeViewModel)
                : Maybe<IDiagramNodeUi>.Nothing;
        }

        /// <summary>
        /// This only raises the event; the node stays on screen until RemoveNode is called for it.
        /// </summary>
        protected virtual void OnRemoveDiagramNodeRequested(DiagramNodeId diagramNodeId)
        {
            RemoveDiagramNodeRequested?.Invoke(diagramNodeId);
        }

        private void SubscribeToNodeEvents(DiagramNodeViewModel diagramNodeViewModel, MiniButtonPanelViewModel miniButtonPanel)
        {
            // The handlers capture the id, the panel and the view model. Nothing here unsubscribes
            // them, so they live as long as the node view model does.
            var diagramNodeId = diagramNodeViewModel.Id;

            diagramNodeViewModel.RemoveRequested += () => OnRemoveDiagramNodeRequested(diagramNodeId);
            diagramNodeViewModel.NodePinned += isPinned => OnNodePinned(diagramNodeId, isPinned, miniButtonPanel);
            diagramNodeViewModel.NodeResizeGripDraggedBy += (resizeVector, dragEventType) => OnNodeResizeGripDragged(diagramNodeViewModel, resizeVector, dragEventType);
            diagramNodeViewModel.DefaultSizeRequested += () => OnDefaultSizeRequested(diagramNodeId);
            diagramNodeViewModel.PreferredHeaderSizeChanged += size => DiagramNodePreferredHeaderSizeChanged?.Invoke(diagramNodeId, size);
            diagramNodeViewModel.RelatedNodeSelectorRequested += (relationshipType, miniButton) => OnRelatedNodeSelectorRequested(diagramNodeId, relationshipType, miniButton);
            diagramNodeViewModel.ShowModelNodesRequested += (modelNodeIds, nodeCenter) => ShowModelNodesRequested?.Invoke(modelNodeIds, nodeCenter, diagramNodeId);
            // Opening the related-node selector or the context menu focuses the node through the
            // shared focus manager, and closing it unfocuses the node.
            diagramNodeViewModel.RelatedNodeSelectorOpened += () => _miniButtonFocusManager.Focus(diagramNodeViewModel);
            diagramNodeViewModel.RelatedNodeSelectorClosed += () => _miniButtonFocusManager.Unfocus(diagramNodeViewModel);
            diagramNodeViewModel.ContextMenuOpening += () => _miniButtonFocusManager.Focus(diagramNodeViewModel);
            diagramNodeViewModel.ContextMenuClosing += () => _miniButtonFocusManager.Unfocus(diagramNodeViewModel);
            diagramNodeViewModel.PropertyChanged += (_, e) =>
            {
                // Rect changes on moves as well as resizes, and either one passes the size to the
                // panel.
                if (e.PropertyName == nameof(DiagramNodeViewModel.Rect))
                    miniButtonPanel.UpdateShapeSize(diagramNodeViewModel.Rect.Size);
            };
        }

        private void OnNodePinned(DiagramNodeId diagramNodeId, bool isPinned, MiniButtonPanelViewModel miniButtonPanel)
        {
            // The pin buttons are set to the new state before the change is reported, so they
            // match it even before the diagram answers.
            foreach (var pinMiniButton in miniButtonPanel.MiniButtons.OfType<PinMiniButtonViewModel>())
                pinMiniButton.IsChecked = isPinned;

            DiagramNodePinStateChanged?.Invoke(diagramNodeId, isPinned);
        }

        /// <summary>
        /// The arrangement is computed from the node as it was at the start of the resize and the whole drag vector.
        /// A cancelled resize puts the node back as it was.
        /// </summary>
        private void OnNodeResizeGripDragged(DiagramNodeViewModel diagramNodeViewModel, Vector2D resizeVector, DragEventType dragEventType)
        {
            switch (dragEventType)
            {
                // Stores the node as the state holds it at the start. Every Moving step is
                // computed from this node plus the running total: steps (4,0) then (6,2) give a
                // total of (10,2), applied to the original rect. Moving and Cancelled need this
                // step to have run first.
                case DragEventType.Prepared:
                    _resizedDiagramNode = _diagramState.GetNode(diagramNodeViewModel.Id);
                    _resizeVector = new Vector2D(0, 0);
                    _lastResizeArrangement = null;
                    // With undefined values, this call only tells the view model which resize
                    // phase it is in, with no target.
                    diagramNodeViewModel.ResizeNodeTo(Rect2D.Undefined, Size2D.Undefined, Vector2D.Undefined, dragEventType);
                    break;

                case DragEventType.Moving:
                    {
                        _resizeVector = new Vector2D(_resizeVector.Dx + resizeVector.Dx, _resizeVector.Dy + resizeVector.Dy);
                        var childNodes = _diagramState.GetChildNodes(_resizedDiagramNode.Id).ToList();
                        // The view model's IsGroupNode picks the arranger. Group nodes are
                        // arranged without their children, other nodes with them.
                        _lastResizeArrangement = diagramNodeViewModel.IsGroupNode
                            ? _groupDiagramNodeArranger.CalculateResizedArrangement(_resizedDiagramNode, _resizeVector)
                            : _nonGroupDiagramNodeArranger.CalculateResizedArrangement(_resizedDiagramNode, childNodes, _resizeVector);

                        diagramNodeViewModel.ResizeNodeTo(_lastResizeArrangement.NewRect, _lastResizeArrangement.NewChildrenAreaSize,
                            _lastResizeArrangement.NewChildrenAreaTopLeft, dragEventType);
                        // Each step is reported with isFinished false, so the diagram follows the
                        // grip while it moves.
                        DiagramNodesResized?.Invoke(new[] { _lastResizeArrangement }, false);
                    }
                    break;

                case DragEventType.Finished:
                    diagramNodeViewModel.ResizeNodeTo(Rect2D.Undefined, Size2D.Undefined, Vector2D.Undefined, dragEventType);
                    // The last computed arrangement is reported again as finished, unless no
                    // Moving step happened.
                    if (_lastResizeArrangement != null)
                        DiagramNodesResized?.Invoke(new[] { _lastResizeArrangement }, true);
                    break;

                case DragEventType.Cancelled:
                    diagramNodeViewModel.ResizeNodeTo(Rect2D.Undefined, Size2D.Undefined, Vector2D.Undefined, dragEventType);
                    // Reports the starting node's rect, header size and children area, so the
                    // diagram returns to how it was at Prepared.
                    DiagramNodesResized?.Invoke(new[]
                    {
                        new DiagramNodeArrangement(_resizedDiagramNode.Id, _resizedDiagramNode.AbsoluteRect, _resizedDiagramNode.HeaderSize,
                            _resizedDiagramNode.ChildrenAreaTopLeft, _resizedDiagramNode.ChildrenAreaSize)
                    }, true);
                    break;
            }
        }

        private void OnDefaultSizeRequested(DiagramNodeId diagramNodeId)
        {
            var diagramNode = _diagramState.GetNode(diagramNodeId);
            var childNodes = _diagramState.GetChildNodes(diagramNodeId).ToList();

            // Unlike a grip resize, this chooses group or non-group by the node's stereotype
            // through the feature provider. It reports the result as one finished resize.
            var arrangement = _diagramState.DiagramFeatureProvider.IsGroupNode(diagramNode.Stereotype)
                ? _groupDiagramNodeArranger.CalculateDefaultArrangement(diagramNode, childNodes)
                : _nonGroupDiagramNodeArranger.CalculateDefaultArrangement(diagramNode, childNodes);

            DiagramNodesResized?.Invoke(new[] { arrangement }, true);
        }

        private void OnRelatedNodeSelectorRequested(DiagramNodeId diagramNodeId, DirectedRelationshipType directedRelationshipType,
            IRelatedNodeMiniPushButton miniButton)
        {
            // Only related model nodes not yet on the diagram are listed; the factory turns each
            // into a UI item before the selector opens.
            var items = _undisplayedRelatedModelNodeProvider
                .GetUndisplayedRelatedModelNodes(_diagramState, diagramNodeId, directedRelationshipType)
                .Select(_relatedNodeItemUiFactory.Create)
                .ToList();

            miniButton.RelatedNodeSelector.Open(items);
        }

        /// <summary>
        /// A node gets one related-node button for each relationship type its model nodes have: incoming ones along
        /// its top edge, outgoing ones along its bottom edge. Buttons are added as the model grows.
        /// </summary>
        private void UpdateRelatedNodeMiniButtons(DiagramNodeViewModel diagramNodeViewModel)
        {
            // Every view model here comes from AddNode, which always gives it a
            // MiniButtonPanelViewModel, so this cast holds.
            var miniButtonPanel = (MiniButtonPanelViewModel)diagramNodeViewModel.MiniButtonPanel;
            var existingRelationshipTypes = miniButtonPanel.MiniButtons.OfType<RelatedNodeMiniButtonViewModel>()
                .Select(i => i.DirectedRelationshipType)
                .ToList();

            // Except drops types that already have a button and any duplicates. Sorting by
            // stereotype makes the left-to-right order within one batch independent of the
            // provider's order.
            var newRelationshipTypes = _undisplayedRelatedModelNodeProvider
                .GetRelationshipTypes(_diagramState, diagramNodeViewModel.Id)
                .Except(existingRelationshipTypes)
                .OrderBy(i => i.Stereotype);

            foreach (var relationshipType in newRelationshipTypes)
            {
                // The count includes buttons added earlier in this loop. For example, with one
                // incoming button present, the next incoming button goes at 40.
                var edgeButtonCount = existingRelationshipTypes.Count(i => i.Direction == relationshipType.Direction);
                var placement = new MiniButtonPlacement(0, relationshipType.Direction == EdgeDirection.In ? 0 : 1,
                    new Vector2D(RelatedNodeMiniButtonSpacing * (edgeButtonCount + 1), 0));

                miniButtonPanel.Add(new RelatedNodeMiniButtonViewModel(relationshipType, placement));
                // The new type is recorded so the next button on the same edge counts it.
                existingRelationshipTypes.Add(relationshipType);
            }
        }
    }
}
