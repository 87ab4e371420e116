using System.Linq;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Implementation
{
    /// <summary>
    /// An immutable diagram connector. Updates make changed copies.
    /// </summary>
    public sealed record DiagramConnector(
        DiagramConnectorId Id,
        DiagramNodeId SourceId,
        DiagramNodeId TargetId,
        string Stereotype,
        string Tooltip,
        Route Route,
        object Payload) : IDiagramConnector
    {
        /// <summary>
        /// The bounds of the route points; undefined while the connector has no route.
        /// </summary>
        public Rect2D AbsoluteRect => Route.IsDefined
            ? Route.Select(i => new Rect2D(i, i)).Union()
            : Rect2D.Undefined;

        public static DiagramConnector From(IDiagramConnector connector)
            => connector as DiagramConnector ?? new DiagramConnector(
                connector.Id, connector.SourceId, connector.TargetId, connector.Stereotype, connector.Tooltip, connector.Route, connector.Payload);
    }
}
