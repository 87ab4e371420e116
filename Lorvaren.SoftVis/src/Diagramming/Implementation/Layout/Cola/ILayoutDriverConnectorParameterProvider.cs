using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.Diagramming.Implementation.Layout.Cola
{
    /// <summary>
    /// Provides the layout parameters of connectors.
    /// </summary>
    public interface ILayoutDriverConnectorParameterProvider
    {
        /// <summary>
        /// The ideal distance between the centres of the connector's two layout endpoints.
        /// </summary>
        double GetLinkLength(ConstraintType constraintType, Size2D sourceSize, Size2D targetSize);
    }
}
