/*
 * Creates the header view model for a Roslyn diagram node. The padding is looked up from the
 * node's stereotype through the feature provider, and the node kind derived from the same
 * stereotype chooses which header type's Create method to call. Assembly, namespace, type and
 * member kinds each have their own header class.
 */
using System;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DiagramUi.ViewModels
{
    /// <summary>
    /// Factory that instantiates a node-header-ui for Roslyn diagram nodes.
    /// </summary>
    public sealed class RoslynDiagramNodeHeaderViewModelFactory : IRoslynDiagramNodeHeaderUiFactory
    {
        private readonly IDiagramFeatureProvider _diagramFeatureProvider;

        public RoslynDiagramNodeHeaderViewModelFactory(IDiagramFeatureProvider diagramFeatureProvider)
        {
            _diagramFeatureProvider = diagramFeatureProvider;
        }

        public RoslynDiagramNodeHeaderViewModelBase Create(IDiagramNode diagramNode)
        {
            // The padding is fetched once and passed to whichever header type the switch chooses.
            var nodeHeaderPadding = _diagramFeatureProvider.GetHeaderPadding(diagramNode.Stereotype);

            switch (diagramNode.Stereotype.GetDiagramNodeKind())
            {
                case RoslynDiagramNodeKind.Assembly:
                    return RoslynAssemblyDiagramNodeHeaderViewModel.Create(diagramNode, nodeHeaderPadding);

                case RoslynDiagramNodeKind.Namespace:
                    return RoslynNamespaceDiagramNodeHeaderViewModel.Create(diagramNode, nodeHeaderPadding);

                case RoslynDiagramNodeKind.Type:
                    return RoslynTypeDiagramNodeHeaderViewModel.Create(diagramNode, nodeHeaderPadding);

                case RoslynDiagramNodeKind.Member:
                    return RoslynMemberDiagramNodeHeaderViewModel.Create(diagramNode, nodeHeaderPadding);

                default:
                    // Any node kind other than the four handled above throws, so a new kind needs
                    // its own case here.
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
