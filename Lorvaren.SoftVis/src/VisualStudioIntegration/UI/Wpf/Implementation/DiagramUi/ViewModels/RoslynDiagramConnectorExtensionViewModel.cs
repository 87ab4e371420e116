/*
 * Holds the labels shown at the target end of a connector and places them near the end of its
 * route. The constructor and UpdateFromRoslynDescriptor both go through UpdateTargetLabels, which
 * stores the full list, derives a shortened list with an ellipsis entry, and decides whether any
 * label is shown. UpdateRoute recomputes the label center whenever the connector's route changes,
 * in coordinates relative to the connector's UI rectangle.
 */
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.UI;
using Lorvaren.SoftVis.UI.Wpf;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;
using Lorvaren.Util.UI.Wpf;
using Lorvaren.Util.UI.Wpf.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Route = Lorvaren.SoftVis.Geometry.Route;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DiagramUi.ViewModels
{
    public sealed class RoslynDiagramConnectorExtensionViewModel : ViewModelBase, IDiagramConnectorUiExtension
    {
        /// <summary>
        /// At most this many labels are displayed on the target, followed by an ellipsis if there are more.
        /// </summary>
        private const int MaxNumberOfDisplayedLabels = 2;

        /// <summary>
        /// Distance of multiplicity labels from the connector ends.
        /// </summary>
        private const double ConnectorEndLabelOffset = 25;

        /// <summary>
        /// This list may be null, in which case FirstTargetLabels is null and no label is visible.
        /// </summary>
        private IReadOnlyCollection<ConnectorEndLabel> _allTargetLabels;
        private IReadOnlyCollection<ConnectorEndLabel> _firstTargetLabels;
        private bool _isTargetLabelVisible;
        private Point _targetLabelCenter;

        public RoslynDiagramConnectorExtensionViewModel(IReadOnlyCollection<ConnectorEndLabel> targetLabels)
        {
            UpdateTargetLabels(targetLabels);
        }

        public IReadOnlyCollection<ConnectorEndLabel> AllTargetLabels
        {
            get { return _allTargetLabels; }
            set
            {
                _allTargetLabels = value;
                OnPropertyChanged(nameof(AllTargetLabels));
            }
        }

        public IReadOnlyCollection<ConnectorEndLabel> FirstTargetLabels
        {
            get { return _firstTargetLabels; }
            set
            {
                _firstTargetLabels = value;
                OnPropertyChanged(nameof(FirstTargetLabels));
            }
        }

        public bool IsTargetLabelVisible
        {
            get { return _isTargetLabelVisible; }
            set
            {
                if (_isTargetLabelVisible == value)
                    return;

                _isTargetLabelVisible = value;
                OnPropertyChanged(nameof(IsTargetLabelVisible));
            }
        }

        public Point TargetLabelCenter
        {
            get { return _targetLabelCenter; }
            set
            {
                // The tolerance check avoids change notifications for negligible movements of the
                // label.
                if (_targetLabelCenter.IsEqualWithTolerance(value))
                    return;

                _targetLabelCenter = value;
                OnPropertyChanged(nameof(TargetLabelCenter));
            }
        }

        public void UpdateFromRoslynDescriptor(IRoslynDiagramConnectorDescriptor descriptor, Rect connectorUiRect)
        {
            UpdateTargetLabels(descriptor.TargetLabels);
        }

        private void UpdateTargetLabels(IReadOnlyCollection<ConnectorEndLabel> targetLabels)
        {
            AllTargetLabels = targetLabels;
            FirstTargetLabels = GetFirstTargetLabels(AllTargetLabels);

            // Labels are visible when there are two or more, or when the only one has CanBeHidden
            // false. A null or empty list gives false.
            IsTargetLabelVisible = AllTargetLabels?.Any() == true
                && (AllTargetLabels.Count > 1 || !AllTargetLabels.First().CanBeHidden);
        }

        private static IReadOnlyCollection<ConnectorEndLabel> GetFirstTargetLabels(
            IReadOnlyCollection<ConnectorEndLabel> connectorEndLabels)
        {
            if (connectorEndLabels == null)
                return null;

            // For example, three labels give the first two followed by an entry with the text
            // "...", while two labels give both of them and no ellipsis.
            var firstLabels = connectorEndLabels.Take(MaxNumberOfDisplayedLabels).ToList();
            if (connectorEndLabels.Count > MaxNumberOfDisplayedLabels)
                firstLabels.Add(new ConnectorEndLabel(null, "...", null));

            return firstLabels;
        }

        public void UpdateRoute(Route newRoute, Rect2D connectorUiRect)
        {
            var targetLabelCenter = GetConnectorTargetLabelCenter(newRoute, connectorUiRect);
            // When no center can be computed, the previous TargetLabelCenter stays in place.
            if (!targetLabelCenter.HasValue)
                return;

            TargetLabelCenter = targetLabelCenter.Value.ToWpf();
        }

        private static Point2D? GetConnectorTargetLabelCenter(Route route, Rect2D connectorUiRect)
        {
            // A usable route needs at least two points, because the offset direction comes from
            // its last segment.
            if (!route.IsDefined || route.Length <= 1)
                return null;

            // Each route point is shifted so that the connector rectangle's top-left corner
            // becomes the origin.
            var routeRelativeToTopLeft = route.Select(i => i.MakeRelativeTo(connectorUiRect.TopLeft)).ToArray();
            // The center is the last route point moved 25 units along the negated normal of the
            // final segment vector.
            return routeRelativeToTopLeft.Last()
                + routeRelativeToTopLeft.ToVectors().Last().Normal() * -ConnectorEndLabelOffset;
        }
    }
}
