using System.Collections.Generic;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation
{
    /// <summary>
    /// Tells what the UI shows for the Roslyn model behind a diagram: the labels at a connector's target end.
    /// </summary>
    public interface IRoslynModelToUiTranslator
    {
        IEnumerable<ConnectorEndLabel> GetConnectorTargetLabels(IModelBasedDiagramState modelBasedDiagramState, DiagramConnectorId connectorId);
    }
}
