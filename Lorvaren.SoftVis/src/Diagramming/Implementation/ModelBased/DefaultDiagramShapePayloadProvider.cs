using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Implementation.ModelBased
{
    /// <summary>
    /// Keeps the payload that the shape factory gave the node or connector.
    /// </summary>
    public sealed class DefaultDiagramShapePayloadProvider : IDiagramShapePayloadProvider
    {
        public Maybe<object> TryGetDiagramNodePayload(IDiagramState diagramState, DiagramNodeId nodeId)
            => diagramState.TryGetNode(nodeId).Select(i => i.Payload);

        public Maybe<object> TryGetDiagramConnectorPayload(IDiagramState diagramState, DiagramConnectorId connectorId)
            => diagramState.TryGetConnector(connectorId).Select(i => i.Payload);
    }
}
