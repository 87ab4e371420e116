using Lorvaren.Util;
using Serilog;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// Associates model elements with the UI shape that represents it.
    /// </summary>
    public interface IDiagramShapePayloadProvider
    {
        /// <summary>
        /// Returns no value when the node has no associated model element.
        /// </summary>
        Maybe<object> TryGetDiagramNodePayload(IDiagramState diagramState, DiagramNodeId nodeId);
        Maybe<object> TryGetDiagramConnectorPayload(IDiagramState diagramState, DiagramConnectorId connectorId);
    }
}
