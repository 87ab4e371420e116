/*
 * Maps between world space, where the diagram lives, and screen space, the viewport's pixels,
 * using three values: the world-space centre, the zoom and the screen-space size. Every projection
 * and the render matrix derive from the world-space top left, which is the centre minus half the
 * screen size divided by the zoom. Each mutator changes those values and then calls
 * UpdateTransform, which rebuilds the matrix and raises the change notifications and
 * TransformChanged with the caller's reason. Until Resize gives a size, the screen centre counts
 * as (0,0), so the world centre maps to the screen origin.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Lorvaren.Util.UI;
using Lorvaren.Util.UI.Wpf.Transforms;
using Lorvaren.Util.UI.Wpf.ViewModels;

namespace Lorvaren.SoftVis.UI.Diagramming.Viewport
{
    /// <summary>
    /// The viewport's state is its centre in world space, its zoom and its size in screen space.
    /// Zooming is multiplicative: zooming in by 0.1 multiplies the zoom by 1.1, zooming out divides it by 1.1.
    /// </summary>
    public sealed class ViewportViewModel : ViewModelBase, IViewportViewModel
    {
        /// <summary>
        /// Empty until Resize; while it is empty, both rect properties are Rect.Empty and
        /// ZoomToRect and MakeRectVisible do nothing.
        /// </summary>
        private Size _sizeInScreenSpace;
        private Point _centerInWorldSpace;

        /// <summary>
        /// Bounds that ZoomTo and ZoomToRect clamp the zoom to.
        /// </summary>
        public double MinZoom { get; }
        public double MaxZoom { get; }
        public double ZoomIncrement { get; }
        public double CurrentZoom { get; private set; }
        public TransitionedTransform Transform { get; private set; }

        public event Action<TransitionedTransform, ViewportChangeReason> TransformChanged;

        public ViewportViewModel(double minZoom, double maxZoom, double initialZoom, double zoomIncrement)
        {
            MinZoom = minZoom;
            MaxZoom = maxZoom;
            ZoomIncrement = zoomIncrement;
            CurrentZoom = initialZoom;
            _sizeInScreenSpace = Size.Empty;
            _centerInWorldSpace = new Point();
            // Built directly rather than through UpdateTransform, so construction raises no
            // events.
            Transform = CreateTransform(TransitionSpeed.Instant);
        }

        /// <summary>
        /// Example: size 800×600, zoom 2 and centre (100,50) give a world rect of 400×300 at
        /// (-100,-100).
        /// </summary>
        public Rect WorldSpaceRect => _sizeInScreenSpace.IsEmpty
            ? Rect.Empty
            : new Rect(
                _centerInWorldSpace.X - _sizeInScreenSpace.Width / CurrentZoom / 2,
                _centerInWorldSpace.Y - _sizeInScreenSpace.Height / CurrentZoom / 2,
                _sizeInScreenSpace.Width / CurrentZoom,
                _sizeInScreenSpace.Height / CurrentZoom);

        public Rect ScreenSpaceRect => _sizeInScreenSpace.IsEmpty ? Rect.Empty : new Rect(_sizeInScreenSpace);

        public void Resize(Size sizeInScreenSpace, ViewportChangeReason changeReason, TransitionSpeed transitionSpeed = TransitionSpeed.Instant)
        {
            // The world centre stays fixed, so a resize grows or shrinks the visible world around
            // the same middle point.
            _sizeInScreenSpace = sizeInScreenSpace;
            UpdateTransform(changeReason, transitionSpeed);
        }

        public void Pan(Vector panVectorInScreenSpace, ViewportChangeReason changeReason, TransitionSpeed transitionSpeed = TransitionSpeed.Instant)
        {
            // Screen pixels are divided by the zoom: panning by (100,0) at zoom 2 moves the centre
            // 50 world units right, so the content moves left on screen.
            _centerInWorldSpace += ProjectFromScreenSpaceToWorldSpace(panVectorInScreenSpace);
            UpdateTransform(changeReason, transitionSpeed);
        }

        /// <summary>
        /// The world point under the zoom centre stays under it.
        /// </summary>
        public void ZoomTo(double newValue, Point zoomCenterInScreenSpace, ViewportChangeReason changeReason,
            TransitionSpeed transitionSpeed = TransitionSpeed.Instant)
        {
            // Both values are taken with the old zoom, before CurrentZoom changes.
            var zoomCenterInWorldSpace = ProjectFromScreenSpaceToWorldSpace(zoomCenterInScreenSpace);
            var zoomCenterOffsetInScreenSpace = zoomCenterInScreenSpace - GetScreenSpaceCenter();

            CurrentZoom = Math.Max(MinZoom, Math.Min(MaxZoom, newValue));
            // Example: size 800×600, centre (0,0), zoom 1 and zoom centre (600,300) give an offset
            // of (200,0) and a world point of (200,0). At zoom 2 the centre becomes (100,0) and
            // the top left (-100,-150), so screen x 600 again maps to world x 200.
            _centerInWorldSpace = zoomCenterInWorldSpace - zoomCenterOffsetInScreenSpace / CurrentZoom;
            UpdateTransform(changeReason, transitionSpeed);
        }

        public void ZoomBy(ZoomDirection direction, double changeAmount, Point zoomCenterInScreenSpace,
            ViewportChangeReason changeReason, TransitionSpeed transitionSpeed = TransitionSpeed.Instant)
        {
            // Example: at zoom 1.5 with amount 0.2, zooming in gives 1.8 and zooming out gives
            // 1.25; ZoomTo then clamps the result.
            var factor = 1 + changeAmount;
            var newZoom = direction == ZoomDirection.ZoomIn ? CurrentZoom * factor : CurrentZoom / factor;
            ZoomTo(newZoom, zoomCenterInScreenSpace, changeReason, transitionSpeed);
        }

        /// <summary>
        /// The rect fills the viewport along its tighter dimension, within the zoom limits.
        /// </summary>
        public void ZoomToRect(Rect rectInWorldSpace, ViewportChangeReason changeReason,
            TransitionSpeed transitionSpeed = TransitionSpeed.Instant)
        {
            if (rectInWorldSpace.IsEmpty || _sizeInScreenSpace.IsEmpty)
                return;

            // The smaller ratio makes the whole rect fit. Example: a viewport of 800×600 and a
            // rect of 400×100 give ratios 2 and 6, so the zoom is 2. A rect of zero width and
            // height, which is not Rect.Empty, gives infinite ratios that clamping turns into
            // MaxZoom.
            var zoom = Math.Min(_sizeInScreenSpace.Width / rectInWorldSpace.Width, _sizeInScreenSpace.Height / rectInWorldSpace.Height);
            CurrentZoom = Math.Max(MinZoom, Math.Min(MaxZoom, zoom));
            _centerInWorldSpace = GetCenter(rectInWorldSpace);
            UpdateTransform(changeReason, transitionSpeed);
        }

        /// <summary>
        /// A rect already in view leaves the viewport where it is. Following nodes moves the viewport only as much
        /// as needed to contain the rect (<see cref="ViewportMoveMode.Contain"/>); other reasons, and a rect larger
        /// than the viewport, centre it (<see cref="ViewportMoveMode.Center"/>).
        /// </summary>
        public void MakeRectVisible(Rect rectInWorldSpace, ViewportChangeReason changeReason, TransitionSpeed transitionSpeed = TransitionSpeed.Instant)
        {
            var worldSpaceRect = WorldSpaceRect;
            if (rectInWorldSpace.IsEmpty || worldSpaceRect.IsEmpty || worldSpaceRect.Contains(rectInWorldSpace))
                return;

            var fits = rectInWorldSpace.Width <= worldSpaceRect.Width && rectInWorldSpace.Height <= worldSpaceRect.Height;
            var moveMode = changeReason == ViewportChangeReason.FollowingNodes && fits ? ViewportMoveMode.Contain : ViewportMoveMode.Center;

            // Contain moves the view only by the overshoot. Example: view (0,0,100,100) and rect
            // (90,10,20,20) give a vector of (10,0), which brings the rect's right edge to the
            // view's right edge.
            _centerInWorldSpace = moveMode == ViewportMoveMode.Center
                ? GetCenter(rectInWorldSpace)
                : _centerInWorldSpace + GetContainingVector(worldSpaceRect, rectInWorldSpace);
            UpdateTransform(changeReason, transitionSpeed);
        }

        public Point ProjectFromWorldSpaceToScreenSpace(Point pointInWorldSpace)
        {
            var worldSpaceTopLeft = GetWorldSpaceTopLeft();
            // Uses the same mapping as the matrix built in CreateTransform, so projected points
            // line up with rendered content.
            return new Point((pointInWorldSpace.X - worldSpaceTopLeft.X) * CurrentZoom, (pointInWorldSpace.Y - worldSpaceTopLeft.Y) * CurrentZoom);
        }

        public Rect ProjectFromWorldSpaceToScreenSpace(Rect rectInWorldSpace)
        {
            // Projecting only the two corners is exact, because the mapping is a uniform scale
            // plus a translation.
            return new Rect(ProjectFromWorldSpaceToScreenSpace(rectInWorldSpace.TopLeft), ProjectFromWorldSpaceToScreenSpace(rectInWorldSpace.BottomRight));
        }

        public Point ProjectFromScreenSpaceToWorldSpace(Point pointInScreenSpace)
        {
            var worldSpaceTopLeft = GetWorldSpaceTopLeft();
            return new Point(worldSpaceTopLeft.X + pointInScreenSpace.X / CurrentZoom, worldSpaceTopLeft.Y + pointInScreenSpace.Y / CurrentZoom);
        }

        public Rect ProjectFromScreenSpaceToWorldSpace(Rect rectInScreenSpace)
        {
            return new Rect(ProjectFromScreenSpaceToWorldSpace(rectInScreenSpace.TopLeft), ProjectFromScreenSpaceToWorldSpace(rectInScreenSpace.BottomRight));
        }

        /// <summary>
        /// Vectors are offsets, so they are only scaled, not translated.
        /// </summary>
        public Vector ProjectFromScreenSpaceToWorldSpace(Vector vectorInScreenSpace)
        {
            return vectorInScreenSpace / CurrentZoom;
        }

        private Point GetWorldSpaceTopLeft()
        {
            var screenSpaceCenter = GetScreenSpaceCenter();
            return new Point(_centerInWorldSpace.X - screenSpaceCenter.X / CurrentZoom, _centerInWorldSpace.Y - screenSpaceCenter.Y / CurrentZoom);
        }

        private Point GetScreenSpaceCenter()
        {
            // Before Resize this is (0,0), which makes the world top left equal to the centre.
            return _sizeInScreenSpace.IsEmpty ? new Point() : new Point(_sizeInScreenSpace.Width / 2, _sizeInScreenSpace.Height / 2);
        }

        private static Point GetCenter(Rect rect) => new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);

        private static Vector GetContainingVector(Rect containerRect, Rect rect)
        {
            // Left is tested before Right, so a rect wider than the container would align only its
            // left edge; MakeRectVisible uses this only for rects that fit.
            var dx = rect.Left < containerRect.Left ? rect.Left - containerRect.Left
                : rect.Right > containerRect.Right ? rect.Right - containerRect.Right
                : 0;
            var dy = rect.Top < containerRect.Top ? rect.Top - containerRect.Top
                : rect.Bottom > containerRect.Bottom ? rect.Bottom - containerRect.Bottom
                : 0;
            return new Vector(dx, dy);
        }

        private void UpdateTransform(ViewportChangeReason changeReason, TransitionSpeed transitionSpeed)
        {
            // CurrentZoom is reported even when only the centre or size changed. Bindings are
            // notified before TransformChanged handlers run.
            Transform = CreateTransform(transitionSpeed);
            OnPropertyChanged(nameof(CurrentZoom));
            OnPropertyChanged(nameof(Transform));
            TransformChanged?.Invoke(Transform, changeReason);
        }

        /// <summary>
        /// World to screen: translate by the world-space top left, then scale by the zoom.
        /// </summary>
        private TransitionedTransform CreateTransform(TransitionSpeed transitionSpeed)
        {
            var worldSpaceTopLeft = GetWorldSpaceTopLeft();
            // Expands to screen = (world - topLeft) × zoom, the same formula as
            // ProjectFromWorldSpaceToScreenSpace.
            var matrix = new Matrix(CurrentZoom, 0, 0, CurrentZoom, -worldSpaceTopLeft.X * CurrentZoom, -worldSpaceTopLeft.Y * CurrentZoom);
            return new TransitionedTransform(new MatrixTransform(matrix), transitionSpeed);
        }
    }
}
