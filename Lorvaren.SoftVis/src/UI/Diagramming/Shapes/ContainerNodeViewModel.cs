/*
 * Keeps a container node's outer rectangle, its header strip and its children area in step with
 * the child nodes it holds. Adding or removing a child, or a name change, leads to UpdateRect.
 * UpdateRect computes a new rectangle in RecalculateRect and passes it to SetRect, which sets Rect
 * and then derives HeaderRect and ChildrenAreaRect from it top-down. All these calculations read
 * the cached _headerDesiredSize, so it must be measured before any rectangle is computed. The
 * "Namespace" stereotype selects the folder shape, a right-hand header gap, a level-based brush
 * key and the choice between the unqualified and the fully qualified name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Modeling.Roslyn;
using Lorvaren.SoftVis.UI.Diagramming.ContextMenus;
using Lorvaren.SoftVis.UI.Diagramming.MiniButtons;
using Lorvaren.Util.UI;

namespace Lorvaren.SoftVis.UI.Diagramming.Shapes
{
    /// <summary>
    /// ViewModel of a container UML node.
    /// This container can accomodate child nodes in the defined children area.
    /// </summary>
    public sealed class ContainerNodeViewModel : DiagramNodeViewModelBase, IContainerNodeViewModel
    {
        /// <summary>
        /// Specifies the shape of the node.
        /// </summary>
        public ContainerNodeShapeMode ShapeMode { get; }

        /// <summary>
        /// Specifies the depth level of the namespace this node represents.
        /// Namespace nodes only.
        /// Can be used when the view animates namespaces. For example when a namespace is expanded and a
        /// sub-namespace appears inside it. In this case the inner namespace would be seen expanding from the header,
        /// which would be an unpleasant "reveal" like animation. To support this we could animate the translation of
        /// the inner namespace by an amount relative to its namespace depth level, creating the illusion that the inner
        /// namespace was slightly translated from the header's position.
        /// </summary>
        public int NamespaceLevel { get; set; }

        /// <summary>
        /// Space to the right out of the node's name textbox.
        /// Used to give some room between the name text and any symbol painted on the right of the header.
        /// </summary>
        public double HeaderRightGap { get; }

        /// <summary>
        /// Setting this or FullyQualifiedName does not change Name by itself; UpdateName must be
        /// called afterwards, because GetName reads both.
        /// </summary>
        public string UnqualifiedName { get; set; }
        public string FullyQualifiedName { get; set; }

        /// <summary>
        /// Only AddChildNode and RemoveChildNode change this list here, and both keep each child's
        /// Parent in step with it.
        /// </summary>
        public IEnumerable<DiagramNodeViewModelBase> Children => _children;
        private readonly List<DiagramNodeViewModelBase> _children = new List<DiagramNodeViewModelBase>();
        /// <summary>
        /// This is the measured size of the header for the current Name. It is refreshed in the
        /// constructor and in OnNameChanged, and every rectangle calculation below reads it.
        /// </summary>
        private Size2D _headerDesiredSize;

        public Rect2D HeaderRect
        {
            get { return _headerRect; }
            set
            {
                // Values that match within tolerance are ignored, so repeated recalculation raises
                // no PropertyChanged for rounding-level differences.
                if (_headerRect.IsEqualWithTolerance(value))
                    return;

                _headerRect = value;
                OnPropertyChanged(nameof(HeaderRect));
            }
        }

        public Rect2D ChildrenAreaRect
        {
            get { return _childrenAreaRect; }
            set
            {
                if (_childrenAreaRect.IsEqualWithTolerance(value))
                    return;

                _childrenAreaRect = value;
                OnPropertyChanged(nameof(ChildrenAreaRect));
            }
        }

        /// <summary>
        /// This adds 30 to the header width only, matching HeaderRightGap and GetGap, so that the
        /// folder-mode header leaves room on its right.
        /// </summary>
        private static readonly Margin FolderShapeModeHeaderGapMargin = new Margin(0, 0, FolderShapeModeHeaderGap, 0);

        public const double FolderShapeModeHeaderGap = 30;

        /// <summary>
        /// The padding is 5 on every side between the union of the children and the edge of the
        /// children area.
        /// </summary>
        private static readonly Margin ChildrenAreaMargin = new Margin(ChildrenAreaMarginSize);

        public const double ChildrenAreaMarginSize = 5;

        /// <summary>
        /// This floor applies only when a TextSizeCalculator exists; without one the header size
        /// stays zero.
        /// </summary>
        private static readonly Size2D HeaderMinSize = new Size2D(100, 15);
        /// <summary>
        /// This is a floor for the children area. It is also the whole children area's size when no
        /// child rectangle is defined.
        /// </summary>
        private static readonly Size2D ChildrenAreaMinSize = new Size2D(100, 50);

        public ContainerNodeViewModel(
            int id,
            string unqualifiedName,
            string fullyQualifiedName,
            Point2D? position,
            RectPositionType positionType = RectPositionType.Center,
            Size2D? size = null,
            string stereotype = null,
            string tooltip = null,
            string customFillBrushKey = null,
            bool isPinned = false,
            bool showRelatedNodeCues = false,
            IReadOnlyCollection<RoslynSymbolId> createdFromSymbolIds = null,
            int namespaceLevel = 0,
            TextSizeCalculator textSizeCalculator = null,
            RelatedNodeCueFactory relatedNodeCueFactory = null,
            MiniButtonPanelFactory miniButtonPanelFactory = null,
            ContextMenuFactory contextMenuFactory = null,
            HotkeyHandlerFactory hotkeyHandlerFactory = null)
            : base(id, Rect2D.Undefined, unqualifiedName, stereotype, tooltip, customFillBrushKey, isPinned,
                showRelatedNodeCues, createdFromSymbolIds,
                textSizeCalculator, relatedNodeCueFactory, miniButtonPanelFactory, contextMenuFactory, hotkeyHandlerFactory)
        {
            UnqualifiedName = unqualifiedName;
            FullyQualifiedName = fullyQualifiedName;
            // The shape comes from the stereotype argument. Only "Namespace" yields Folder.
            ShapeMode = GetShapeMode(stereotype);
            // GetDefaultFillBrushKey and GetNamespaceName both read NamespaceLevel, so it is set
            // before UpdateFillColor and UpdateName.
            NamespaceLevel = namespaceLevel;
            HeaderRightGap = ShapeMode == ContainerNodeShapeMode.Folder ? FolderShapeModeHeaderGap : 0;

            UpdateFillColor();
            UpdateName();

            // This must follow UpdateName because it measures Name, and it must precede
            // CalculateInitialRect and UpdateRect, which both read it.
            _headerDesiredSize = CalculateHeaderDesiredSize();

            // Without a position, Rect keeps the Rect2D.Undefined passed to the base constructor,
            // and UpdateRect decides what follows.
            if (position.HasValue)
                Rect = CalculateInitialRect(position.Value, positionType, size);

            // This runs without animation and fills HeaderRect and ChildrenAreaRect for the first
            // time.
            UpdateRect();
        }

        protected override string GetDefaultFillBrushKey()
        {
            // For example, a "Namespace" node at level 8 gets
            // "ContainerNodeViewModel_Namespace_6", while a "Class" node gets
            // "ContainerNodeViewModel_Class", because a null interpolates as empty.
            return $"{nameof(ContainerNodeViewModel)}_{Stereotype}{GetNamespaceLevelBrushKeyPart()}";
        }

        private string GetNamespaceLevelBrushKeyPart()
        {
            // The level is capped at MaxNamespaceLevel, so every namespace at level 6 or deeper
            // shares one brush key.
            return Stereotype == "Namespace" ? $"_{Math.Min(NamespaceLevel, MaxNamespaceLevel)}" : null;
        }

        private Rect2D CalculateInitialRect(Point2D position, RectPositionType positionType, Size2D? size)
        {
            // Without an explicit size, the node starts as small as its header. Only the
            // non-center path applies NodeMinSize.
            var sizeOrDefault = size ?? _headerDesiredSize;

            return positionType == RectPositionType.Center
                ? Rect2D.CreateFromCenterAndSize(position, sizeOrDefault)
                : new Rect2D(position, sizeOrDefault.AtLeast(NodeMinSize));
        }

        public void UpdateName()
        {
            // The result depends on UnqualifiedName, FullyQualifiedName, NamespaceLevel and
            // Parent, so this is the call to repeat after any of them changes.
            Name = GetName();
        }

        private string GetName()
        {
            return Stereotype == "Namespace" ? GetNamespaceName() : UnqualifiedName;
        }

        private string GetNamespaceName()
        {
            // For example, a level-2 namespace whose parent is at level 1 shows only its short
            // name. With no parent, or with a parent at any other level, it shows the full name.
            return IsNamespaceDirectParentDisplayed()
                ? UnqualifiedName
                : FullyQualifiedName;
        }

        private bool IsNamespaceDirectParentDisplayed()
        {
            return Parent != null && Parent.NamespaceLevel == NamespaceLevel - 1;
        }

        protected override void OnNameChanged()
        {
            // The header size follows the name text, so it is measured again before the rectangle
            // is resized with a medium-speed transition.
            _headerDesiredSize = CalculateHeaderDesiredSize();
            UpdateRect(TransitionSpeed.Medium);
        }

        public override Rect2D GetMinRect()
        {
            return CalculateMinRect();
        }

        public override Size2D GetMinSize()
        {
            return CalculateMinSize();
        }

        public Size2D CalculateDesiredSize()
        {
            return CalculateDesiredRect().Size;
        }

        protected override Rect2D CalculateDesiredRect()
        {
            // The desired rectangle depends only on the children's bounds and the header, not on
            // the current size. CalculateDesiredSize returns its size.
            var childrenAreaRect = CalculateChildrenAreaMinRect(_children);
            return CalculateDesiredRectBasedOnChildrenAreaMinRect(childrenAreaRect);
        }

        private Size2D CalculateHeaderDesiredSize()
        {
            // This returns zero without applying HeaderMinSize, so a node with no calculator has a
            // header with no height.
            if (TextSizeCalculator == null)
                return Size2D.Zero;

            // Text is measured at the node's font size and padded by NamePadding, which adds 5 on
            // each side and 6 on the right.
            var textSize =
                TextSizeCalculator.CalculateTextSize(Name, fontSize: FontSize)
                    .FromWpf()
                    .WithMargin(NamePadding);

            // The width is icon padding plus icon plus the padded text. The height is the larger
            // of the icon with its vertical padding (icon size + 2) and the padded text.
            var sizeWithNameAndIcon = new Size2D(
                StereotypeIconPaddingWpf.Left + StereotypeIconSize.Width + StereotypeIconPaddingWpf.Right + textSize.Width,
                Math.Max(StereotypeIconSize.WithMargin(StereotypeIconPadding).Height, textSize.Height));

            var resultSize = ShapeMode == ContainerNodeShapeMode.Folder
                ? sizeWithNameAndIcon.WithMargin(FolderShapeModeHeaderGapMargin)
                : sizeWithNameAndIcon;

            return resultSize.AtLeast(HeaderMinSize);
        }

        public override void SetRect(Rect2D rect, TransitionSpeed transitionSpeed)
        {
            // All three rectangles change inside one animated action. The header and children area
            // are recomputed from the new Rect, so they never lag behind it.
            AnimateAction(() =>
            {
                Rect = rect;
                HeaderRect = CalculateHeaderRectTopDown(Rect, _headerDesiredSize.Height);
                ChildrenAreaRect = CalculateChildrenAreaRectTopDown(Rect, _headerDesiredSize.Height);
            }, transitionSpeed);
        }

        public void AdjustRectToChildren(TransitionSpeed transitionSpeed = TransitionSpeed.None)
        {
            UpdateRect(transitionSpeed);
        }

        public void AddChildNode(DiagramNodeViewModelBase childNode)
        {
            // Parent is set before UpdateRect so that the child is already attached when the
            // container grows to fit it.
            childNode.Parent = this;
            _children.Add(childNode);
            UpdateRect(TransitionSpeed.ToMove);
        }

        public void RemoveChildNode(DiagramNodeViewModelBase childNode)
        {
            childNode.Parent = null;
            _children.Remove(childNode);
            UpdateRect(TransitionSpeed.ToMove);
        }

        private Rect2D CalculateHeaderRectTopDown(Rect2D rect, double headerHeight)
        {
            // For example, a folder rectangle (0,0)-(200,40) with a header height of 50 gives a
            // header of (0,0)-(170,40). The gap trims the right side, and the bottom is clipped to
            // the rectangle.
            return rect.IsUndefined()
                ? Rect2D.Undefined
                : new Rect2D(rect.Left, rect.Top, rect.Right - GetGap(), Math.Min(rect.Bottom, rect.Top + headerHeight));
        }

        private double GetGap()
        {
            return ShapeMode == ContainerNodeShapeMode.Folder ? FolderShapeModeHeaderGap : 0;
        }

        private void UpdateRect(TransitionSpeed transitionSpeed = TransitionSpeed.None)
        {
            SetRect(RecalculateRect(), transitionSpeed);
        }

        [Pure]
        private Rect2D RecalculateRect()
        {
            // If the container's rect is not defined and it has children then base the initial position on the
            // children - this is what the user sees the first time a container is added to a diagram and children
            // are added to it afterwards.
            if (Rect.IsUndefined())
            {
                var childrenAreaMinRect = CalculateChildrenAreaMinRect(_children);
                if (childrenAreaMinRect.IsDefined())
                    return CalculateDesiredRectBasedOnChildrenAreaMinRect(childrenAreaMinRect);
            }

            // With a defined minimum, the result is a union with the current Rect. The container
            // therefore grows to cover its children and header but never shrinks here.
            var minRect = CalculateMinRect();

            return minRect.IsUndefined()
                ? Rect.WithMinSize(CalculateMinSize())
                : Rect.Union(minRect);
        }

        private static Rect2D CalculateChildrenAreaMinRect(IReadOnlyCollection<DiagramRectItemViewModelBase> children)
        {
            // For example, one child at (10,10)-(60,30) gives a union padded to (5,5)-(65,35).
            // That is then raised to at least 100×50.
            var childrenUnionRect = children
                .Select(i => i.Rect)
                .Union();

            return childrenUnionRect
                .WithMargin(ChildrenAreaMargin)
                .WithMinSize(ChildrenAreaMinSize);
        }

        private Rect2D CalculateDesiredRectBasedOnChildrenAreaMinRect(Rect2D childrenAreaRect)
        {
            if (childrenAreaRect.IsDefined())
            {
                if (Rect.IsDefined())
                {
                    // When the children area is wider than the header, the container matches it
                    // horizontally, with the header stacked above it.
                    if (childrenAreaRect.Width > _headerDesiredSize.Width)
                    {
                        return new Rect2D(
                            childrenAreaRect.Left,
                            childrenAreaRect.Top - _headerDesiredSize.Height,
                            childrenAreaRect.Right,
                            childrenAreaRect.Bottom);
                    }
                    else
                    {
                        // When the header is wider, the left edge keeps its place unless the
                        // children extend past the header. For example, with Left 0, a header
                        // width of 150 and a children right edge of 180, xMove is 30, giving 30 to
                        // 180.
                        var xMove = Math.Max(0, childrenAreaRect.Right - Rect.Left - _headerDesiredSize.Width);

                        return new Rect2D(
                            Rect.Left + xMove,
                            childrenAreaRect.Top - _headerDesiredSize.Height,
                            Rect.Left + xMove + _headerDesiredSize.Width,
                            childrenAreaRect.Bottom);
                    }
                }

                // With no current rectangle, the header is centered over the children. For
                // example, a children area from 0 to 100 and a header width of 160 give -30 to
                // 130.
                return new Rect2D(
                    Math.Min(childrenAreaRect.Left, childrenAreaRect.Center.X - _headerDesiredSize.Width / 2),
                    childrenAreaRect.Top - _headerDesiredSize.Height,
                    Math.Max(childrenAreaRect.Right, childrenAreaRect.Center.X + _headerDesiredSize.Width / 2),
                    childrenAreaRect.Bottom);
            }
            else
            {
                // With no children area, the top-left corner is kept, and the node gets the header
                // plus the minimum children area. The width is the larger of the header width and
                // 100, and the height is the header height plus 50.
                return Rect.IsDefined()
                    ? new Rect2D(
                        Rect.Left,
                        Rect.Top,
                        Rect.Left + Math.Max(_headerDesiredSize.Width, ChildrenAreaMinSize.Width),
                        Rect.Top + _headerDesiredSize.Height + ChildrenAreaMinSize.Height)
                    : Rect2D.Undefined;
            }
        }

        private Size2D CalculateMinSize()
        {
            var childrenAreaMinRect = CalculateChildrenAreaMinRect(_children);

            // The height always adds the header on top of the children area, or on top of the
            // 100×50 floor when there is no children area.
            return childrenAreaMinRect.IsDefined()
                ? new Size2D(childrenAreaMinRect.Width, childrenAreaMinRect.Height + _headerDesiredSize.Height)
                : new Size2D(ChildrenAreaMinSize.Width, ChildrenAreaMinSize.Height + _headerDesiredSize.Height);
        }

        private Rect2D CalculateMinRect()
        {
            var minRect = CalculateChildrenAreaMinRect(_children);

            // The children area is extended upward by the header height. The result is undefined
            // when there is no children area, and RecalculateRect then falls back to the minimum
            // size.
            return minRect.IsDefined()
                ? new Rect2D(minRect.Left, minRect.Top - _headerDesiredSize.Height, minRect.Right, minRect.Bottom)
                : Rect2D.Undefined;
        }

        private static Rect2D CalculateChildrenAreaRectTopDown(Rect2D rect, double headerHeight)
        {
            // The children area is the full-width part of the rectangle below the header. Unlike
            // the header, it ignores the folder gap.
            return rect.IsUndefined()
                ? Rect2D.Undefined
                : new Rect2D(rect.Left, rect.Top + headerHeight, rect.Right, rect.Bottom);
        }

        private static ContainerNodeShapeMode GetShapeMode(string stereotype)
        {
            return stereotype == "Namespace"
                ? ContainerNodeShapeMode.Folder
                : ContainerNodeShapeMode.Rectangle;
        }

        public static readonly Thickness NamePaddingWpf = new Thickness(5);

        /// <summary>
        /// Measurement uses one unit more on the right than NamePaddingWpf.
        /// </summary>
        private static readonly Margin NamePadding = new Margin(NamePaddingWpf.Left, NamePaddingWpf.Top,
            NamePaddingWpf.Right + 1, NamePaddingWpf.Bottom);

        private const int MaxNamespaceLevel = 6;

        private static readonly Size2D StereotypeIconSize = new Size2D(UiConstants.NodeIconSize, UiConstants.NodeIconSize);

        /// <summary>
        /// The icon is padded 4 on the left and 1 above and below. The WPF form of this padding is
        /// used for the width in CalculateHeaderDesiredSize.
        /// </summary>
        private static readonly Margin StereotypeIconPadding = new Margin(4, 1, 0, 1);

        public static readonly Thickness StereotypeIconPaddingWpf = StereotypeIconPadding.ToWpf();

        private Rect2D _headerRect;
        private Rect2D _childrenAreaRect;
    }
}
