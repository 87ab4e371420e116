/*
 * Holds the WPF-facing state of one diagram node: its geometry, header and children area, its
 * place in a parent/child tree, its pin state and its context-menu state. It turns raw UI input
 * (size and position callbacks from commands, mini-button panel events, drag and resize-grip
 * events) into property changes and outward events. Geometry updates pass through overrides that
 * defer incoming top-left and size values while a drag or resize is in progress, keep the last
 * value of each, and replay those values if the gesture is cancelled. Parent and child links are
 * kept in step from both sides, and hierarchy levels are pushed down the subtree whenever a node
 * is re-parented.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.UI.Wpf.ContextMenus;
using Lorvaren.Util;
using Lorvaren.Util.UI.Wpf.Commands;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    public sealed class DiagramNodeViewModel : DiagramShapeViewModelBase, IDiagramNodeUi
    {
        /// <summary>
        /// Owned copy of the child list, so later changes to the caller's enumerable never reach
        /// this node; AddChild and RemoveChild are the only writers.
        /// </summary>
        private readonly IList<IDiagramNodeUi> _children;
        /// <summary>
        /// Stays null when no menu factory is given, in which case ContextMenu returns null.
        /// </summary>
        private readonly Lazy<IContextMenu> _lazyContextMenu;

        private string _name;
        private IDiagramNodeHeader _header;
        private int _hierarchyLevel;
        private string _nodeType;
        private DiagramShapeLayoutMode _layoutMode;
        private bool _isPinned;

        /// <summary>
        /// Node-move gesture state; while it is not None, incoming top-left updates are parked in
        /// _topLeftOverridenByDrag instead of being applied.
        /// </summary>
        private DragState _dragState;
        /// <summary>
        /// Resize-grip gesture state; while it is not None, top-left, size, header size and
        /// children-area size updates are parked in the four ...OverridenByResize fields.
        /// </summary>
        private DragState _dragResizeState;

        /// <summary>
        /// Last values reported by the view through the Left/Top/Width/Height commands; each change
        /// rebuilds _actualRect.
        /// </summary>
        private double _actualTop;
        private double _actualLeft;
        private double _actualWidth;
        private double _actualHeight;
        private Rect2D _actualRect;
        private Size2D _preferredMaxSize;

        /// <summary>
        /// Last position requested by outside code during a drag; Undefined when none arrived, so a
        /// cancelled drag only restores when this is defined.
        /// </summary>
        private Point2D _topLeftOverridenByDrag;
        /// <summary>
        /// Latest values requested during a resize gesture, each reset to Undefined when the
        /// gesture is prepared and replayed only if defined on cancel.
        /// </summary>
        private Point2D _topLeftOverridenByResize;
        private Size2D _sizeOverridenByResize;
        private Size2D _headerSizeOverridenByResize;
        private Size2D _childrenAreaSizeOverridenByResize;

        private Size2D _headerSize;
        private bool _isChildrenAreaVisible;
        private Size2D _childrenAreaSize;
        private Margin _childrenAreaBorder;

        /// <summary>
        /// Together these track which of the two possible owners opened the context menu, so that a
        /// close from the other owner can be ignored.
        /// </summary>
        private bool _isContextMenuOpen;
        private ContextMenuOwnerKind? _contextMenuOwnerKind;

        private static readonly Margin PreferredHeaderSizeAdjustment = new Margin(0d, 0d, 1d, 1d); // Adjusting header with a tiny margin bottom-right

        public DiagramNodeViewModel(
            DiagramNodeId id,
            Lazy<IContextMenu> lazyContextMenu = null,
            IMiniButtonPanel miniButtonPanel = null,
            IEnumerable<IRelatedNodeCue> relatedNodeCues = null,
            string name = null,
            string stereotype = null,
            string tooltip = null,
            bool isLinkedToModel = false,
            bool animateMovement = false,
            Rect2D rect = new Rect2D(),
            Size2D preferredHeaderSize = new Size2D(),
            Size2D preferredMaxSize = new Size2D(),
            Size2D headerSize = new Size2D(),
            Size2D childrenAreaSize = new Size2D(),
            Margin childrenAreaBorder = new Margin(),
            bool isGroupNode = false,
            bool isPotentialDependentNode = false,
            DiagramShapeLayoutMode layoutMode = DiagramShapeLayoutMode.Automatic,
            IEnumerable<IDiagramNodeUi> children = null,
            IDiagramNodeUi parent = null,
            int hierarchyLevel = 0,
            string nodeType = null,
            IDiagramNodeHeader header = null)
            : base(
                rect,
                stereotype,
                tooltip,
                isLinkedToModel,
                animateMovement,
                miniButtonPanel)
        {
            // Children are copied here, but the parent link below is set without calling
            // UpdateParent, so construction never registers this node with its parent.
            _children = children?.ToList() ?? new List<IDiagramNodeUi>();
            IsGroupNode = isGroupNode;
            IsPotentialDependentNode = isPotentialDependentNode;
            _lazyContextMenu = lazyContextMenu;

            Id = id;
            RelatedNodeCues = relatedNodeCues?.ToArray() ?? Array.Empty<IRelatedNodeCue>();
            _name = name;
            // Without a supplied header a default wrapper is built from the name, so _header is
            // never null and the setters below can forward pin and link state to it.
            _header = header ?? new PayloadWrapperDiagramNodeHeaderViewModel(name, new Margin(), false, false);
            PreferredHeaderSize = preferredHeaderSize;
            _preferredMaxSize = preferredMaxSize;
            _headerSize = headerSize;
            _childrenAreaSize = childrenAreaSize;
            _childrenAreaBorder = childrenAreaBorder;
            _hierarchyLevel = hierarchyLevel;
            // Null is normalised to an empty string, so NodeType is non-null unless later set to
            // null.
            _nodeType = nodeType ?? string.Empty;
            _layoutMode = layoutMode;
            // Writes the field rather than the IsPinned property, so construction does not touch
            // the header, the parent or raise NodePinned.
            _isPinned = layoutMode.IsPinned();

            _dragState = DragState.None;
            _dragResizeState = DragState.None;
            _topLeftOverridenByDrag = Point2D.Undefined;
            _isContextMenuOpen = false;
            _contextMenuOwnerKind = null;

            Parent = parent;

            // The actual-size fields start from the requested rect, so ActualRect equals Rect
            // until the view reports real values.
            _actualLeft = rect.Left;
            _actualTop = rect.Top;
            _actualWidth = rect.Width;
            _actualHeight = rect.Height;
            _actualRect = rect;

            // Must run after IsGroupNode and _children are assigned, because visibility is derived
            // from both.
            UpdateChildrenAreaVisibility();

            PreferredHeaderSizeChangedCommand = new DelegateCommand<Size>(OnPreferredHeaderSizeChanged);
            // The node control and the mini-button panel report opening and closing separately;
            // each call is tagged with its owner kind.
            ContextMenuOpeningCommand = new DelegateCommand<ContextMenuEventArgs>(_ => OnContextMenuOpening(ContextMenuOwnerKind.DiagramNodeControl));
            ContextMenuClosingCommand = new DelegateCommand<ContextMenuEventArgs>(_ => OnContextMenuClosing(ContextMenuOwnerKind.DiagramNodeControl));
            // Each callback writes one coordinate; the property setter ignores values within
            // tolerance of the current one and otherwise rebuilds ActualRect.
            LeftChangedCommand = new DoubleDelegateCommand(i => ActualLeft = i);
            TopChangedCommand = new DoubleDelegateCommand(i => ActualTop = i);
            WidthChangedCommand = new DoubleDelegateCommand(i => ActualWidth = i);
            HeightChangedCommand = new DoubleDelegateCommand(i => ActualHeight = i);

            // Events are only wired when a panel exists, so a node without mini buttons never
            // raises the mini-button or related-node events.
            if (MiniButtonPanel != null)
                SubscribeToMiniButtonPanelEvents(MiniButtonPanel);
        }

        public DiagramNodeId Id { get; }
        public IReadOnlyCollection<IRelatedNodeCue> RelatedNodeCues { get; }
        public Size2D PreferredHeaderSize { get; private set; }
        public IDiagramNodeUi Parent { get; private set; }
        public bool IsGroupNode { get; set; }
        public bool IsPotentialDependentNode { get; set; }

        public DelegateCommand<Size> PreferredHeaderSizeChangedCommand { get; }
        public DelegateCommand<ContextMenuEventArgs> ContextMenuOpeningCommand { get; }
        public DelegateCommand<ContextMenuEventArgs> ContextMenuClosingCommand { get; }
        public DoubleDelegateCommand LeftChangedCommand { get; }
        public DoubleDelegateCommand TopChangedCommand { get; }
        public DoubleDelegateCommand WidthChangedCommand { get; }
        public DoubleDelegateCommand HeightChangedCommand { get; }


        #region Events

        public event Action<Vector2D, DragEventType> NodeResizeGripDraggedBy;
        public event Action DefaultSizeRequested;
        public event Action<Size2D> PreferredHeaderSizeChanged;
        public event Action<bool> NodePinned;
        public event Action RemoveRequested;
        public event Action<DirectedRelationshipType, IRelatedNodeMiniPushButton> RelatedNodeSelectorRequested;
        public event Action<IReadOnlyCollection<ModelNodeId>, Point2D> ShowModelNodesRequested;
        public event Action<IMiniButton> MiniButtonClicked;
        public event Action<IMiniButton> MiniButtonDoubleClicked;
        public event Action RelatedNodeSelectorOpened;
        public event Action RelatedNodeSelectorClosed;
        public event Action ContextMenuOpening;
        public event Action ContextMenuClosing;
        public event Action<Rect2D> ActualRectChanged;

        #endregion


        #region Properties

        public IEnumerable<IDiagramNodeUi> Children => _children;

        public IContextMenu ContextMenu => _lazyContextMenu?.Value;

        /// <summary>
        /// A node is dependent only when it may be one and actually has a parent; a potential
        /// dependent with no parent counts as independent.
        /// </summary>
        public bool IsDependentNode => IsPotentialDependentNode && Parent != null;

        /// <summary>
        /// Reads the base shape's Rect, so it reflects position and size updates, not the
        /// view-reported actual size.
        /// </summary>
        public Size2D NodeTotalSize => Rect.Size; // == HeaderSize + childrenAreaSize

        /// <summary>
        /// The children area starts below the header and right of the left border; for example a
        /// left border of 4 and a preferred header height of 30 give (4, 30).
        /// </summary>
        public Vector2D ChildrenAreaTopLeft => new Vector2D(ChildrenAreaBorder.Left, PreferredHeaderSize.Height);

        public Point2D AbsoluteTopLeft => Rect.TopLeft;

        public object Payload => null;

        public DateTime CreatedAtUtc => DateTime.MinValue;

        public string Name
        {
            get { return _name; }
            set
            {
                if (_name == value) return;
                _name = value;
                OnPropertyChanged(nameof(Name));
            }
        }

        public IDiagramNodeHeader Header
        {
            get { return _header; }
            set
            {
                if (_header == value) return;
                _header = value;
                OnPropertyChanged(nameof(Header));
            }
        }

        public Margin ChildrenAreaBorder
        {
            get { return _childrenAreaBorder; }
            set
            {
                if (_childrenAreaBorder == value) return;
                _childrenAreaBorder = value;
                OnPropertyChanged(nameof(ChildrenAreaBorder));
            }
        }

        /// <summary>
        /// Size setters compare with tolerance, so tiny floating-point differences raise no change
        /// notification.
        /// </summary>
        public Size2D HeaderSize
        {
            get { return _headerSize; }
            set
            {
                if (_headerSize.IsEqualWithTolerance(value)) return;
                _headerSize = value;
                OnPropertyChanged(nameof(HeaderSize));
            }
        }

        public Size2D ChildrenAreaSize
        {
            get { return _childrenAreaSize; }
            set
            {
                if (_childrenAreaSize.IsEqualWithTolerance(value)) return;
                _childrenAreaSize = value;
                OnPropertyChanged(nameof(ChildrenAreaSize));
            }
        }

        public int HierarchyLevel
        {
            get { return _hierarchyLevel; }
            set
            {
                if (_hierarchyLevel == value) return;
                _hierarchyLevel = value;
                OnPropertyChanged(nameof(HierarchyLevel));
            }
        }

        public string NodeType
        {
            get { return _nodeType; }
            set
            {
                if (_nodeType == value) return;
                _nodeType = value;
                OnPropertyChanged(nameof(NodeType));
            }
        }

        /// <summary>
        /// Changing the layout mode also recomputes IsPinned, which can cascade into header, parent
        /// and NodePinned updates.
        /// </summary>
        public DiagramShapeLayoutMode LayoutMode
        {
            get { return _layoutMode; }
            set
            {
                if (_layoutMode == value) return;
                _layoutMode = value;
                OnPropertyChanged(nameof(LayoutMode));
                IsPinned = _layoutMode.IsPinned();
            }
        }

        /// <summary>
        /// Setting true pins the header and, for a dependent node, the parent too; the climb
        /// repeats up the chain while each node is dependent and stops at the first one whose value
        /// already matches. The parent must be a DiagramNodeViewModel for the cast to succeed.
        /// </summary>
        public bool IsPinned
        {
            get { return _isPinned; }
            set
            {
                if (_isPinned == value) return;
                _isPinned = value;
                OnPropertyChanged(nameof(IsPinned));
                _header.IsPinned = value;

                if (IsDependentNode)
                    Parent.CastTo<DiagramNodeViewModel>().IsPinned = value;

                NodePinned?.Invoke(value);
            }
        }

        /// <summary>
        /// Only the setter is overridden; the value is stored by the base and mirrored onto the
        /// header.
        /// </summary>
        public override bool IsLinkedToModel
        {
            set
            {
                base.IsLinkedToModel = value;
                _header.IsLinkedToModel = value;
            }
        }

        public bool IsChildrenAreaVisible
        {
            get { return _isChildrenAreaVisible; }
            set
            {
                if (_isChildrenAreaVisible == value) return;
                _isChildrenAreaVisible = value;
                OnPropertyChanged(nameof(IsChildrenAreaVisible));
            }
        }

        public double ActualLeft
        {
            get { return _actualLeft; }
            set
            {
                if (_actualLeft.IsEqualWithTolerance(value)) return;
                _actualLeft = value;
                OnPropertyChanged(nameof(ActualLeft));
                UpdateActualRect();
            }
        }

        public double ActualTop
        {
            get { return _actualTop; }
            set
            {
                if (_actualTop.IsEqualWithTolerance(value)) return;
                _actualTop = value;
                OnPropertyChanged(nameof(ActualTop));
                UpdateActualRect();
            }
        }

        public double ActualWidth
        {
            get { return _actualWidth; }
            set
            {
                if (_actualWidth.IsEqualWithTolerance(value)) return;
                _actualWidth = value;
                OnPropertyChanged(nameof(ActualWidth));
                UpdateActualRect();
            }
        }

        public double ActualHeight
        {
            get { return _actualHeight; }
            set
            {
                if (_actualHeight.IsEqualWithTolerance(value)) return;
                _actualHeight = value;
                OnPropertyChanged(nameof(ActualHeight));
                UpdateActualRect();
            }
        }

        /// <summary>
        /// Raises both a property change and ActualRectChanged, but only when the new rect differs
        /// beyond tolerance.
        /// </summary>
        public Rect2D ActualRect
        {
            get { return _actualRect; }
            set
            {
                if (_actualRect.IsEqualWithTolerance(value)) return;
                _actualRect = value;
                OnPropertyChanged(nameof(ActualRect));
                ActualRectChanged?.Invoke(value);
            }
        }

        public Size2D PreferredMaxSize
        {
            get { return _preferredMaxSize; }
            set
            {
                if (_preferredMaxSize.IsEqualWithTolerance(value)) return;
                _preferredMaxSize = value;
                OnPropertyChanged(nameof(PreferredMaxSize));
            }
        }

        /// <summary>
        /// The Rect2D arguments are edges, not a size: left 10, top 20, width 100, height 50 give
        /// left 10, top 20, right 110, bottom 70.
        /// </summary>
        private void UpdateActualRect()
        {
            ActualRect = new Rect2D(_actualLeft, _actualTop, _actualLeft + _actualWidth, _actualTop + _actualHeight);
        }
        #endregion


        #region Drag/Resize

        /// <param name="dragVector">Contains the dragging only if dragEventType is Move.</param>
        public void DragNode(DragEventType dragEventType, Vector2D? dragVector = null)
        {
            // A node drag runs Prepared, Moving repeatedly, then Finished or Cancelled; Paused
            // leaves the state unchanged.
            switch (dragEventType)
            {
                case DragEventType.Prepared:
                    {
                        // Clears any deferred position from an earlier gesture, so a later cancel
                        // cannot restore stale data.
                        _dragState = DragState.Prepared;
                        _topLeftOverridenByDrag = Point2D.Undefined;
                    }
                    break;

                case DragEventType.Cancelled:
                    {
                        _dragState = DragState.None;
                        // Applies the last position that outside code requested during the drag,
                        // so that request takes effect after all; the base method is called to
                        // skip the deferral check in the override.
                        if (_topLeftOverridenByDrag.IsDefined)
                            base.UpdateTopLeft(_topLeftOverridenByDrag, true);
                    }
                    break;

                case DragEventType.Moving:
                    {
                        // The vector is added to the current top-left on each Moving call, so each
                        // call carries the step since the previous one: (10, 10) plus (5, -3)
                        // gives (15, 7).
                        _dragState = DragState.Dragging;
                        if (!dragVector.HasValue)
                            throw new ArgumentNullException(nameof(dragVector));

                        var newTopLeft = Rect.TopLeft + dragVector.Value;
                        // Uses the base method directly, because the override would only park the
                        // value while the drag state is not None.
                        base.UpdateTopLeft(newTopLeft);
                    }
                    break;

                case DragEventType.Finished:
                    _dragState = DragState.None;
                    break;

                case DragEventType.Paused:
                    break;

                default:
                    throw new ArgumentOutOfRangeException(nameof(dragEventType), dragEventType, null);
            }
        }

        /// <summary>
        /// The drag check comes first, so if a drag and a resize are both active the value is
        /// parked only as the drag override.
        /// </summary>
        public override void UpdateTopLeft(Point2D newTopLeft, bool animateMovement = false)
        {
            if (_dragState != DragState.None)
            {
                _topLeftOverridenByDrag = newTopLeft;
                return;
            }

            if (_dragResizeState != DragState.None)
            {
                _topLeftOverridenByResize = newTopLeft;
                return;
            }

            base.UpdateTopLeft(newTopLeft, animateMovement);
        }

        /// <summary>
        /// Only a resize defers size changes; during a plain drag a size update is applied at once.
        /// </summary>
        public override void UpdateSize(Size2D newSize, bool animateMovement = false)
        {
            if (_dragResizeState != DragState.None)
            {
                _sizeOverridenByResize = newSize;
                return;
            }

            base.UpdateSize(newSize, animateMovement);
        }

        public void UpdateHeaderSize(Size2D newSize, bool animateMovement = false)
        {
            if (_dragResizeState != DragState.None)
            {
                _headerSizeOverridenByResize = newSize;
                return;
            }

            UpdateHeaderSizeCore(newSize, animateMovement);
        }

        /// <summary>
        /// AnimateMovement is set to the requested value only while HeaderSize may change and is
        /// then restored, so the flag does not stick for later updates.
        /// </summary>
        private void UpdateHeaderSizeCore(Size2D newSize, bool animateMovement = false)
        {
            var originalAnimateMovement = AnimateMovement;
            AnimateMovement = animateMovement;

            if (!HeaderSize.IsEqualWithTolerance(newSize))
                HeaderSize = newSize;

            AnimateMovement = originalAnimateMovement;
        }

        public void UpdateChildrenAreaSize(Size2D newSize, bool animateMovement = false)
        {
            if (_dragResizeState != DragState.None)
            {
                _childrenAreaSizeOverridenByResize = newSize;
                return;
            }

            UpdateChildrenAreaSizeCore(newSize, animateMovement);
        }

        /// <summary>
        /// Same temporary AnimateMovement swap as UpdateHeaderSizeCore, here around the
        /// children-area size.
        /// </summary>
        private void UpdateChildrenAreaSizeCore(Size2D newSize, bool animateMovement = false)
        {
            var originalAnimateMovement = AnimateMovement;
            AnimateMovement = animateMovement;

            if (!ChildrenAreaSize.IsEqualWithTolerance(newSize))
                ChildrenAreaSize = newSize;

            AnimateMovement = originalAnimateMovement;
        }

        #endregion


        #region Children handling

        /// <summary>
        /// Returns a fresh list, which is empty when there are no dependent children; without a
        /// comparer the children keep their list order.
        /// </summary>
        public IReadOnlyCollection<IDiagramNodeUi> GetDependentChildNodes(IComparer<IDiagramNodeUi> nodeOrderer = null)
        {
            var filteredNodes = Children.Where(i => i.IsDependentNode);

            if (nodeOrderer != null)
                filteredNodes = filteredNodes.OrderBy(i => i, nodeOrderer);

            return filteredNodes.ToList();
        }

        #endregion


        #region Semantic operations

        /// <summary>
        /// The export copy has no context menu, mini buttons, cues or tooltip, is marked as linked
        /// to the model and does not animate; it receives the children and the parent but does not
        /// add itself to the parent's child list.
        /// </summary>
        public override IDiagramShapeUi CloneForImageExport()
        {
            return new DiagramNodeViewModel(
                Id,
                null,
                null,
                Enumerable.Empty<IRelatedNodeCue>(),
                Name,
                Stereotype,
                null,
                true,
                false,
                Rect,
                PreferredHeaderSize,
                PreferredMaxSize,
                HeaderSize,
                ChildrenAreaSize,
                ChildrenAreaBorder,
                IsGroupNode,
                IsPotentialDependentNode,
                LayoutMode,
                _children,
                Parent,
                HierarchyLevel,
                NodeType,
                Header.CloneForImageExport());
        }

        public void Remove()
        {
            // The node does not remove itself; a subscriber to RemoveRequested has to do it.
            RemoveRequested?.Invoke();
        }

        /// <summary>
        /// Duplicates are ignored, but visibility is recomputed every time. When the child is a
        /// DiagramNodeViewModel, UpdateParent re-enters AddChild, which then finds the child
        /// already present.
        /// </summary>
        public void AddChild(IDiagramNodeUi childNodeUi)
        {
            if (!_children.Contains(childNodeUi))
            {
                _children.Add(childNodeUi);
                childNodeUi.UpdateParent(this);
            }

            UpdateChildrenAreaVisibility();
        }

        /// <summary>
        /// Removing a node that is not a child changes nothing but still recomputes visibility.
        /// </summary>
        public void RemoveChild(IDiagramNodeUi childNodeUi)
        {
            if (_children.Contains(childNodeUi))
            {
                _children.Remove(childNodeUi);
                childNodeUi.UpdateParent(null);
            }

            UpdateChildrenAreaVisibility();
        }

        /// <summary>
        /// The old parent's RemoveChild calls back into this method with null, which detaches the
        /// node and resets its level to 0; the new parent's AddChild calls back with newParent,
        /// which sets Parent. The early return stops the nested calls, and the final assignment and
        /// level update make the result the same when the parent is another implementation.
        /// </summary>
        public void UpdateParent(IDiagramNodeUi newParent)
        {
            if (Parent == newParent)
                return;

            Parent?.RemoveChild(this);
            newParent?.AddChild(this);

            Parent = newParent;

            // A root gets level 0; a child of a level-2 node gets 3.
            SetHierarchyLevel(newParent != null ? newParent.HierarchyLevel + 1 : 0);
        }

        /// <summary>
        /// Recurses through the whole subtree: a root set to 0 gives its children 1 and their
        /// children 2.
        /// </summary>
        public void SetHierarchyLevel(int hierarchyLevel)
        {
            HierarchyLevel = hierarchyLevel;
            foreach (var child in Children)
                child.SetHierarchyLevel(HierarchyLevel + 1);
        }

        public void UpdateLayoutMode(DiagramShapeLayoutMode newLayoutMode)
        {
            LayoutMode = newLayoutMode;
        }

        #endregion


        #region Private methods

        /// <summary>
        /// The lambda handlers cannot be unsubscribed, so they last as long as the panel holds
        /// them.
        /// </summary>
        private void SubscribeToMiniButtonPanelEvents(IMiniButtonPanel miniButtonPanel)
        {
            miniButtonPanel.Clicked += OnMiniButtonClicked;
            miniButtonPanel.DoubleClicked += OnMiniButtonDoubleClicked;
            miniButtonPanel.ResizeGripDragged += OnResizeGripDragged;
            miniButtonPanel.CheckedStateChanged += OnMiniButtonCheckedStateChanged;
            miniButtonPanel.AddRelatedNodeRequested += OnAddRelatedNodeRequested;
            miniButtonPanel.RelatedNodeSelectorOpened += () => RelatedNodeSelectorOpened?.Invoke();
            miniButtonPanel.RelatedNodeSelectorClosed += () => RelatedNodeSelectorClosed?.Invoke();
            miniButtonPanel.ContextMenuOpening += () => OnContextMenuOpening(ContextMenuOwnerKind.MiniButtonPanel);
            miniButtonPanel.ContextMenuClosing += () => OnContextMenuClosing(ContextMenuOwnerKind.MiniButtonPanel);
        }

        private void UpdateChildrenAreaVisibility()
        {
            // Note: IsGroupNode fixes the problem where hiding the scrollbars and children after scrolling to the bottom right makes the content vanish.
            IsChildrenAreaVisible = IsGroupNode || _children.Any();
        }

        private void OnPreferredHeaderSizeChanged(Size newPreferredHeaderSize)
        {
            // The WPF size is converted and then padded by the fixed adjustment before it is
            // stored and announced.
            var adjustedPreferredHeaderSize = newPreferredHeaderSize.FromWpf().WithMargin(PreferredHeaderSizeAdjustment);
            PreferredHeaderSize = adjustedPreferredHeaderSize;
            PreferredHeaderSizeChanged?.Invoke(adjustedPreferredHeaderSize);
        }

        private void OnMiniButtonClicked(IMiniButton miniButton)
        {
            switch (miniButton)
            {
                // The close and related-node buttons are handled here; any other button is
                // forwarded through MiniButtonClicked.
                case CloseMiniButtonViewModel _:
                    Remove();
                    break;
                case RelatedNodeMiniButtonViewModel relatedNodeMiniButtonViewModel:
                    RelatedNodeSelectorRequested?.Invoke(relatedNodeMiniButtonViewModel.DirectedRelationshipType, relatedNodeMiniButtonViewModel);
                    break;
                default:
                    MiniButtonClicked?.Invoke(miniButton);
                    break;
            }
        }

        private void OnMiniButtonDoubleClicked(IMiniButton miniButton)
        {
            switch (miniButton)
            {
                case CloseMiniButtonViewModel _:
                    Remove();
                    break;
                case RelatedNodeMiniButtonViewModel relatedNodeMiniButtonViewModel:
                    {
                        // A double click on a related-node button asks to show every item in its
                        // selector at once, placed near the button.
                        var modelNodeIds = relatedNodeMiniButtonViewModel.RelatedNodeSelector.Items.Select(i => i.Id).ToList();
                        var newNodeCenter = CalculateInitialNodeCenter(miniButton);
                        ShowModelNodesRequested?.Invoke(modelNodeIds, newNodeCenter);
                    }
                    break;
                case ResizeGripViewModel _:
                    {
                        // Double-clicking the grip marks it auto-sized and asks a subscriber to
                        // restore the default size.
                        SetResizeGripAutoSized(true);
                        DefaultSizeRequested?.Invoke();
                    }
                    break;
                default:
                    MiniButtonDoubleClicked?.Invoke(miniButton);
                    break;
            }
        }

        private void OnResizeGripDragged(Vector2D dragVector, DragEventType dragEventType)
        {
            // Resize-grip drags are only forwarded; the subscriber is expected to work out the new
            // geometry and call ResizeNodeTo.
            NodeResizeGripDraggedBy?.Invoke(dragVector, dragEventType);
        }

        /// <summary>
        /// Handles resize input either as a gesture phase (Prepared, Moving, Finished or Cancelled)
        /// or, with a null event type, as a single animated move-and-resize.
        /// </summary>
        public void ResizeNodeTo(Rect2D newRect, Size2D newChildrenAreaSize, Vector2D newChildrenAreaTopLeft, DragEventType? dragEventType)
        {
            if (dragEventType.HasValue)
            {
                switch (dragEventType.Value)
                {
                    case DragEventType.Paused:
                        break;

                    case DragEventType.Prepared:
                        {
                            _dragResizeState = DragState.Prepared;
                            // Clears every deferred value, so a cancel only replays values that
                            // arrived during this gesture.
                            _topLeftOverridenByResize = Point2D.Undefined;
                            _sizeOverridenByResize = Size2D.Undefined;
                            _headerSizeOverridenByResize = Size2D.Undefined;
                            _childrenAreaSizeOverridenByResize = Size2D.Undefined;
                        }
                        break;

                    case DragEventType.Cancelled:
                        {
                            // The state is reset before the replay, then each value that was
                            // requested during the resize is applied through the base or Core
                            // methods.
                            _dragResizeState = DragState.None;

                            if (_topLeftOverridenByResize.IsDefined)
                                base.UpdateTopLeft(_topLeftOverridenByResize);

                            if (_sizeOverridenByResize.IsDefined)
                                base.UpdateSize(_sizeOverridenByResize);

                            if (_headerSizeOverridenByResize.IsDefined)
                                UpdateHeaderSizeCore(_headerSizeOverridenByResize);

                            if (_childrenAreaSizeOverridenByResize.IsDefined)
                                UpdateChildrenAreaSizeCore(_childrenAreaSizeOverridenByResize);
                        }
                        break;

                    case DragEventType.Moving:
                        {
                            _dragResizeState = DragState.Dragging;
                            // The private four-argument UpdateSize calls base and Core methods
                            // directly, so the gesture's own updates bypass the deferral and do
                            // not animate.
                            UpdateSize(newRect, newChildrenAreaSize, newChildrenAreaTopLeft, false);
                        }
                        break;

                    case DragEventType.Finished:
                        // Finishing only ends the gesture; values parked during it are not
                        // replayed.
                        _dragResizeState = DragState.None;
                        break;

                    default:
                        UpdateSize(newRect, newChildrenAreaSize, newChildrenAreaTopLeft, true);
                        break;
                }
            }
            else
            {
                // Move-and-size together (dragEventType == null)
                UpdateSize(newRect, newChildrenAreaSize, newChildrenAreaTopLeft, true);
            }
        }

        private void UpdateSize(Rect2D newRect, Size2D newChildrenAreaSize, Vector2D newChildrenAreaTopLeft, bool animateMovement)
        {
            // The header size comes from the whole new size and the children-area offset, so it is
            // worked out before anything is applied.
            var newHeaderSize = DiagramNodeHelper.GetHeaderSize(newRect.Size, newChildrenAreaTopLeft);
            // Position is applied before size, header and children area, each with the same
            // animation flag.
            base.UpdateTopLeft(newRect.TopLeft, animateMovement);
            base.UpdateSize(newRect.Size, animateMovement);
            UpdateHeaderSizeCore(newHeaderSize, animateMovement);
            UpdateChildrenAreaSizeCore(newChildrenAreaSize, animateMovement);
        }

        private void OnMiniButtonCheckedStateChanged(IMiniButton miniButton, bool isChecked)
        {
            switch (miniButton)
            {
                case PinMiniButtonViewModel _:
                    IsPinned = isChecked;
                    break;

                default:
                    // The pin button is the only checkable button handled here; any other one
                    // throws.
                    throw new Exception("Unexpected minibutton type: " + miniButton.GetType().Name);
            }
        }

        private void OnAddRelatedNodeRequested(IMiniButton miniButton, IRelatedNodeItemUi selectedItem)
        {
            var newNodeCenter = CalculateInitialNodeCenter(miniButton);
            // A single chosen item is shown, placed by the same rule as the double-click case.
            ShowModelNodesRequested?.Invoke(new[] { selectedItem.Id }, newNodeCenter);
        }

        private Point2D CalculateInitialNodeCenter(IMiniButton miniButton)
        {
            // The button's rect is taken as relative to the node, so the centre is shifted by the
            // node's top-left: node at (100, 50) and button centre (200, 10) give (300, 60).
            return Rect.TopLeft + miniButton.ActualRect.Center.ToVector2D();
        }

        private void OnContextMenuOpening(ContextMenuOwnerKind ownerKind)
        {
            // The owner is recorded even when the menu is already open, so the most recent opener
            // becomes the one allowed to close it.
            _contextMenuOwnerKind = ownerKind;
            if (_isContextMenuOpen) return;
            _isContextMenuOpen = true;
            // Raised only on a closed-to-open change, so a second opening from the other owner
            // raises nothing.
            ContextMenuOpening?.Invoke();
        }

        private void OnContextMenuClosing(ContextMenuOwnerKind ownerKind)
        {
            // Ignored when not open or when the closer is not the recorded owner. Example: the
            // node control opens (event raised), the panel opens (owner becomes the panel, no
            // event), then the node control's close is ignored and only the panel's close raises
            // ContextMenuClosing.
            if (!_isContextMenuOpen) return;
            if (_contextMenuOwnerKind != ownerKind) return;
            _isContextMenuOpen = false;
            _contextMenuOwnerKind = null;
            ContextMenuClosing?.Invoke();
        }

        /// <summary>
        /// Nothing changes when there is no panel or the panel has no resize grip.
        /// </summary>
        private void SetResizeGripAutoSized(bool isAutoSized)
        {
            MiniButtonPanel
                ?.TryGetMiniButton(typeof(ResizeGripViewModel))
                .OfType<ResizeGripViewModel>()
                .Match(i => i.IsAutoSized = isAutoSized);
        }

        /// <summary>
        /// Prepared already counts as active, so updates are deferred from the first gesture event,
        /// before any movement.
        /// </summary>
        private enum DragState
        {
            None,
            Prepared,
            Dragging
        }

        /// <summary>
        /// Tags which UI element opened the context menu, so closes can be matched to it.
        /// </summary>
        private enum ContextMenuOwnerKind
        {
            DiagramNodeControl,
            MiniButtonPanel
        }

        #endregion
    }
}
