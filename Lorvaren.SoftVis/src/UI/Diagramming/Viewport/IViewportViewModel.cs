using System;
using System.Windows;
using Lorvaren.Util.UI;
using Lorvaren.Util.UI.Wpf.Transforms;

namespace Lorvaren.SoftVis.UI.Diagramming.Viewport
{
    /// <summary>
    /// Exposes the coordinate transformation between WorldSpace and ScreenSpace.
    /// Holds the current state of the projection.
    ///
    /// World space and screen space.
    /// When zoom = 1, world space and screen space are in 1:1 correspondence.
    /// When zooming in, objects in the world space are magnified. We should view the world in a smaller section (actual viewport)
    /// because the magnification makes the objects bigger.
    /// When zooming out, objects in the world space are minified. We should view the world in a bigger section (actual viewport)
    /// because the minification makes the objects smaller.
    /// </summary>
    public interface IViewportViewModel : IWorldToScreenProjector
    {
        #region Space rectangles

        /// <summary>
        /// Viewport represenation in world space.
        /// </summary>
        Rect WorldSpaceRect { get; }

        /// <summary>
        /// Viewport represenation in screen space.
        /// </summary>
        Rect ScreenSpaceRect { get; }

        #endregion

        #region Zoom

        /// <summary>
        /// The world-to-screen scale factor. At 1 the two spaces match. At 2, a world rect 100
        /// units wide spans 200 screen units, so WorldSpaceRect is half the size of
        /// ScreenSpaceRect. Below 1, the world view is larger than the screen.
        /// </summary>
        double CurrentZoom { get; }

        /// <summary>
        /// The lowest allowed zoom. Below a zoom of 1, the viewport shows more world than its
        /// screen size. It is expected to be no greater than MaxZoom.
        /// </summary>
        double MinZoom { get; }

        /// <summary>
        /// The highest allowed zoom. Above a zoom of 1, the viewport shows less world than its
        /// screen size.
        /// </summary>
        double MaxZoom { get; }

        /// <summary>
        /// The size of one zoom step, usable as ZoomBy's changeAmount. Whether it adds or
        /// multiplies depends on the implementation.
        /// </summary>
        double ZoomIncrement { get; }

        #endregion

        #region Change Event

        /// <summary>
        /// Provides the transformation object of the current viewport state.
        /// </summary>
        TransitionedTransform Transform { get; }

        /// <summary>
        /// Triggerred when the transformation of the viewport has changed.
        /// </summary>
        event Action<TransitionedTransform, ViewportChangeReason> TransformChanged;

        #endregion

        #region Methods

        /// <summary>
        /// Resizes the viewport to the given size.
        /// </summary>
        /// <param name="sizeInScreenSpace">The new size in screen space.</param>
        /// <param name="changeReason">Reason for the viewport manipulation, used to determine the move mode.</param>
        /// <param name="transitionSpeed">Whether to resize instantly or with some transition animation.</param>
        void Resize(Size sizeInScreenSpace, ViewportChangeReason changeReason, TransitionSpeed transitionSpeed = TransitionSpeed.Instant);

        /// <summary>Pans the viewport with the given vector (on every direction).
        /// </summary>
        /// <param name="panVectorInScreenSpace">Vector to pan the viewport with in screen space.</param>
        /// <param name="changeReason">Reason for the viewport manipulation, used to determine the move mode.</param>
        /// <param name="transitionSpeed">Whether to pan instantly or with some transition animation.</param>
        void Pan(Vector panVectorInScreenSpace, ViewportChangeReason changeReason, TransitionSpeed transitionSpeed = TransitionSpeed.Instant);

        /// <summary>
        /// Zooms to the given value around the given point in screen space.
        /// </summary>
        void ZoomTo(double newValue, Point zoomCenterInScreenSpace, ViewportChangeReason changeReason,
            TransitionSpeed transitionSpeed = TransitionSpeed.Instant);

        /// <summary>
        /// Zooms by the given amount around the given point in screen space.
        /// </summary>
        /// <param name="direction">Whether to zoom in or to zoom out.</param>
        /// <param name="changeAmount">Zoom factor change amount.</param>
        /// <param name="zoomCenterInScreenSpace">Center of the zoom in ScreenSpace.</param>
        /// <param name="changeReason">Reason for the viewport manipulation, used to determine the move mode.</param>
        /// <param name="transitionSpeed">Whether to zoom instantly or with some transition animation.</param>
        void ZoomBy(ZoomDirection direction, double changeAmount, Point zoomCenterInScreenSpace, 
            ViewportChangeReason changeReason, TransitionSpeed transitionSpeed = TransitionSpeed.Instant);

        /// <summary>
        /// Zooms to be able to see the given rect in world space.
        /// </summary>
        /// <param name="rectInWorldSpace"></param>
        /// <param name="changeReason">Reason for the viewport manipulation, used to determine the move mode.</param>
        /// <param name="transitionSpeed">Whether to zoom instantly or with some transition animation.</param>
        void ZoomToRect(Rect rectInWorldSpace, ViewportChangeReason changeReason,
            TransitionSpeed transitionSpeed = TransitionSpeed.Instant);

        /// <summary>
        /// Moves viewport so the given rect is visible in world space.
        /// </summary>
        /// <param name="rectInWorldSpace"></param>
        /// <param name="changeReason">Reason for the viewport manipulation, used to determine the move mode.</param>
        /// <param name="transitionSpeed">Whether to pan instantly or with some transition animation.</param>
        void MakeRectVisible(Rect rectInWorldSpace, ViewportChangeReason changeReason, TransitionSpeed transitionSpeed = TransitionSpeed.Instant);
        #endregion
    }
}
