/*
 * Turns a connector's route into what the view draws: a polyline and an arrow head, both measured
 * from the top left of a bounding rect in diagram coordinates. UpdateRoute recomputes the rect,
 * then the route points, then the arrow head, because both point sets depend on the new rect. It
 * then passes the route on to the optional extension. The constructor calls UpdateRoute, so each
 * instance starts with these values set. CloneForImageExport builds a fresh copy from the same
 * route, without the tooltip.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels
{
    /// <summary>
    /// A connector drawn along its route. <see cref="DiagramShapeViewModelBase.Rect"/> bounds the route (with room
    /// for the arrow head); the points are relative to its top left.
    /// </summary>
    public sealed class DiagramConnectorViewModel : DiagramShapeViewModelBase
    {
        /// <summary>
        /// The head reaches 10 back from the tip along the last segment and 5 to each side of it,
        /// so its base is 10 wide.
        /// </summary>
        private const double ArrowHeadLength = 10;
        private const double ArrowHeadHalfWidth = 5;
        /// <summary>
        /// The same margin goes on every side because the last segment can point in any direction.
        /// </summary>
        private static readonly Margin RouteRectMargin = new Margin(ArrowHeadLength);

        private Route _route;
        private PointCollection _routePoints;
        private PointCollection _arrowHeadPoints;
        private IDiagramConnectorUiExtension _extension;

        public DiagramConnectorViewModel(DiagramConnectorId id, Route route, string stereotype, string tooltip,
            ConnectorAppearance appearance, IDiagramConnectorUiExtension extension, bool isLinkedToModel = true)
            : base(Rect2D.Undefined, stereotype, tooltip, isLinkedToModel, animateMovement: false, miniButtonPanel: null)
        {
            Id = id;
            Appearance = appearance;
            _extension = extension;
            // The base class starts with Rect2D.Undefined, and this call replaces it unless the
            // route is undefined or empty.
            UpdateRoute(route);
        }

        public DiagramConnectorId Id { get; }
        public ConnectorAppearance Appearance { get; }
        public ArrowHeadType ArrowHeadType => Appearance.ArrowHeadType;
        public string Caption => Appearance.Caption;

        /// <summary>
        /// WPF reads dash and gap lengths in multiples of the stroke thickness, so LargeDashed
        /// draws 6 on and 4 off. Any other line type gives an empty collection, which draws a solid
        /// line. Each read creates a new collection.
        /// </summary>
        public DoubleCollection StrokeDashArray => Appearance.LineType switch
        {
            LineType.LargeDashed => new DoubleCollection { 6, 4 },
            LineType.SmallDashed => new DoubleCollection { 3, 3 },
            LineType.Dotted => new DoubleCollection { 1, 2 },
            _ => new DoubleCollection()
        };

        public PointCollection RoutePoints
        {
            get { return _routePoints; }
            private set
            {
                _routePoints = value;
                OnPropertyChanged(nameof(RoutePoints));
            }
        }

        /// <summary>
        /// Wing, tip, wing; empty when the route is too short to have a direction.
        /// </summary>
        public PointCollection ArrowHeadPoints
        {
            get { return _arrowHeadPoints; }
            private set
            {
                _arrowHeadPoints = value;
                OnPropertyChanged(nameof(ArrowHeadPoints));
            }
        }

        /// <summary>
        /// E.g. the labels at the connector's target end; null when the connector has none.
        /// </summary>
        public IDiagramConnectorUiExtension Extension
        {
            get { return _extension; }
            set
            {
                if (_extension == value) return;
                _extension = value;
                OnPropertyChanged(nameof(Extension));
                // The new extension gets the current route and rect at once, so it does not wait
                // for the next route change to place itself.
                _extension?.UpdateRoute(_route, Rect);
            }
        }

        public void UpdateRoute(Route newRoute)
        {
            _route = newRoute;
            // The rect is the union of zero-size rects at each route point, widened by the margin.
            // For example, points (0,0) and (100,50) give (-10,-10) to (110,60). An undefined
            // route, or one with Length 0, gives Rect2D.Undefined.
            Rect = newRoute.IsDefined && newRoute.Length > 0
                ? newRoute.Select(i => new Rect2D(i, i)).Union().WithMargin(RouteRectMargin)
                : Rect2D.Undefined;

            // Rect must already be set here, since every point is made relative to its top left.
            // In the example above, (0,0) becomes (10,10) and (100,50) becomes (110,60).
            var relativePoints = newRoute.Select(i => i.MakeRelativeTo(Rect.TopLeft).ToWpf()).ToList();
            RoutePoints = new PointCollection(relativePoints);
            // The head follows the last segment, from the second-to-last point to the last one. A
            // route with fewer than two points draws no head.
            ArrowHeadPoints = relativePoints.Count < 2
                ? new PointCollection()
                : CreateArrowHeadPoints(relativePoints[relativePoints.Count - 2], relativePoints[relativePoints.Count - 1]);

            _extension?.UpdateRoute(newRoute, Rect);
        }

        public override IDiagramShapeUi CloneForImageExport()
        {
            // The copy gets the same appearance, route and extension instance, and isLinkedToModel
            // falls back to its default of true. Its constructor sends UpdateRoute to that shared
            // extension again with the same route.
            return new DiagramConnectorViewModel(Id, _route, Stereotype, tooltip: null, Appearance, _extension);
        }

        /// <summary>
        /// Builds the head from the last segment's unit direction d, its normal n = (-d.Y, d.X) and
        /// a base 10 back from the tip. For example, from (0,0) to (20,0): d=(1,0), n=(0,1), base
        /// (10,0), giving points (10,5), (20,0) and (10,-5). A zero-length segment has no
        /// direction, so it gets no head.
        /// </summary>
        private static PointCollection CreateArrowHeadPoints(Point from, Point tip)
        {
            var direction = tip - from;
            if (direction.Length == 0)
                return new PointCollection();

            direction.Normalize();
            var normal = new Vector(-direction.Y, direction.X);
            var arrowBase = tip - direction * ArrowHeadLength;
            return new PointCollection
            {
                arrowBase + normal * ArrowHeadHalfWidth,
                tip,
                arrowBase - normal * ArrowHeadHalfWidth
            };
        }
    }
}
