using System.Collections.Generic;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.UI;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming
{
    /// <summary>
    /// The payload of a connector that shows Roslyn relationships.
    /// </summary>
    public interface IRoslynDiagramConnectorDescriptor
    {
        RoslynConnectorId RoslynConnectorId { get; }
        IReadOnlyCollection<ConnectorEndLabel> TargetLabels { get; }
    }
}
