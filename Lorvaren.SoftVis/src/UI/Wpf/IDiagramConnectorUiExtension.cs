using Lorvaren.SoftVis.Geometry;

namespace Lorvaren.SoftVis.UI.Wpf
{
    /// <summary>
    /// Extra UI of a connector (e.g. labels at its ends) that follows the connector's route.
    /// </summary>
    public interface IDiagramConnectorUiExtension
    {
        /// <param name="newRoute">In diagram coordinates.</param>
        /// <param name="connectorUiRect">The rect of the connector's UI in diagram coordinates.</param>
        void UpdateRoute(Route newRoute, Rect2D connectorUiRect);
    }
}
