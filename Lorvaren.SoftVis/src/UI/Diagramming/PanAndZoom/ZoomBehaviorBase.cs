using System.Windows;
using System.Windows.Interactivity;
using Lorvaren.SoftVis.UI.Diagramming.Viewport;
using Lorvaren.Util.UI;

namespace Lorvaren.SoftVis.UI.Diagramming.PanAndZoom
{
    /// <summary>
    /// Base of the behaviors that zoom the viewport bound to <see cref="Viewport"/> on some user input.
    /// </summary>
    internal abstract class ZoomBehaviorBase : Behavior<UIElement>
    {
        public static readonly DependencyProperty ViewportProperty
            = DependencyProperty.Register("Viewport", typeof(IViewportViewModel), typeof(ZoomBehaviorBase));

        public IViewportViewModel Viewport
        {
            get => (IViewportViewModel)GetValue(ViewportProperty);
            set => SetValue(ViewportProperty, value);
        }

        /// <summary>
        /// Without a viewport every limit counts as reached, so nothing is zoomed.
        /// </summary>
        protected bool IsZoomLimitReached(ZoomDirection zoomDirection)
        {
            if (Viewport == null)
                return true;

            return zoomDirection == ZoomDirection.ZoomIn
                ? Viewport.CurrentZoom >= Viewport.MaxZoom
                : Viewport.CurrentZoom <= Viewport.MinZoom;
        }

        /// <param name="zoomCenter">In screen space, that is, relative to the associated element.</param>
        protected void ChangeZoomBy(ZoomDirection zoomDirection, double zoomAmount, Point zoomCenter)
        {
            Viewport?.ZoomBy(zoomDirection, zoomAmount, zoomCenter, ViewportChangeReason.UserInput);
        }
    }
}
