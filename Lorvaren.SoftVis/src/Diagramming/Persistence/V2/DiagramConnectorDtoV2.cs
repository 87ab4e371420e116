using System.Collections.Generic;

// ReSharper disable once CheckNamespace
namespace Lorvaren.SoftVis.Diagramming.Persistence.V2
{
    /// <summary>
    /// Connector DTO.
    /// </summary>
    public record DiagramConnectorDtoV2
    {
        /// <summary>
        /// Gets the diagram connector id.
        /// </summary>
        public int Id { get; init; }

        /// <summary>
        /// Gets the source diagram node id.
        /// </summary>
        public int SourceId { get; init; }

        /// <summary>
        /// Gets the target diagram node id.
        /// </summary>
        public int TargetId { get; init; }

        /// <summary>
        /// Gets the z-index value. Determines which connector shows on top when multiple connectors are overlapping.
        /// Default value: 0.
        /// </summary>
        public int ZIndex { get; init; }

        /// <summary>
        /// Gets the stereotype of the relationship.
        /// </summary>
        public string Stereotype { get; init; }

        /// <summary>
        /// Gets the route points.
        /// </summary>
        public List<RoutePoint> RoutePoints { get; init; }

        /// <summary>
        /// Gets a value whether this connector was created together with its model item.
        /// </summary>
        public bool? IsCreatedFromModelItem { get; init; }
    }
}
