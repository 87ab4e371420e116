/*
 * Creates the Roslyn extension view model of a connector, which holds the connector's target
 * labels.
 */
using System.Linq;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DiagramUi.ViewModels
{
    /// <summary>
    /// The target labels come from the connector's Roslyn descriptor; a connector without one gets them from the
    /// model behind the diagram.
    /// </summary>
    public sealed class RoslynDiagramConnectorExtensionViewModelFactory : IRoslynDiagramConnectorExtensionUiFactory
    {
        private readonly IModelBasedDiagramEntity _diagramEntity;
        private readonly IRoslynModelToUiTranslator _roslynModelToUiTranslator;

        public RoslynDiagramConnectorExtensionViewModelFactory(IModelBasedDiagramEntity diagramEntity, IRoslynModelToUiTranslator roslynModelToUiTranslator)
        {
            _diagramEntity = diagramEntity;
            _roslynModelToUiTranslator = roslynModelToUiTranslator;
        }

        public RoslynDiagramConnectorExtensionViewModel Create(IDiagramConnector connector)
        {
            // A descriptor payload supplies the labels directly. Otherwise the translator derives
            // them from the entity's state at this moment, and ToList materializes them so the
            // view model keeps that one result.
            var targetLabels = connector.Payload is IRoslynDiagramConnectorDescriptor descriptor
                ? descriptor.TargetLabels
                : _roslynModelToUiTranslator.GetConnectorTargetLabels(_diagramEntity.CurrentState, connector.Id).ToList();

            return new RoslynDiagramConnectorExtensionViewModel(targetLabels);
        }
    }
}
