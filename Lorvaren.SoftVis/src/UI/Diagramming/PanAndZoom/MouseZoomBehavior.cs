/*
 * Zooms the attached element in or out when the mouse wheel turns, centered on the pointer
 * position. OnAttached and OnDetaching add and remove the wheel handler. Each wheel event becomes
 * a zoom direction and amount that is passed to ChangeZoomBy, unless IsZoomLimitReached reports
 * that direction as blocked.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Lorvaren.Util.UI;

namespace Lorvaren.SoftVis.UI.Diagramming.PanAndZoom
{
    /// <summary>
    /// Performs pan-and-zoom when mouse wheel is used.
    /// </summary>
    internal class MouseZoomBehavior : ZoomBehaviorBase
    {
        /// <summary>
        /// Zoom amount applied for each wheel notch; defaults to 1.0.
        /// </summary>
        public static readonly DependencyProperty ZoomAmountPerWheelClickProperty
            = DependencyProperty.Register("ZoomAmountPerWheelClick", typeof(double), typeof(MouseZoomBehavior), new PropertyMetadata(1.0));

        public double ZoomAmountPerWheelClick
        {
            get => (double)GetValue(ZoomAmountPerWheelClickProperty);
            set => SetValue(ZoomAmountPerWheelClickProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.MouseWheel += OnMouseWheel;
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();

            AssociatedObject.MouseWheel -= OnMouseWheel;
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // A zero delta counts as zoom in.
            var zoomDirection = e.Delta < 0 ? ZoomDirection.ZoomOut : ZoomDirection.ZoomIn;
            if (IsZoomLimitReached(zoomDirection))
                return;

            // Integer division: a delta of -240 gives 2 clicks, while any delta smaller than 120
            // in size gives 0 and so a zoom amount of zero.
            var wheelClickCount = Math.Abs(e.Delta / 120);   // 120: Windows constant
            var zoomAmount = ZoomAmountPerWheelClick * wheelClickCount;
            var zoomCenter = e.GetPosition(AssociatedObject);

            ChangeZoomBy(zoomDirection, zoomAmount, zoomCenter);
        }
    }
}
