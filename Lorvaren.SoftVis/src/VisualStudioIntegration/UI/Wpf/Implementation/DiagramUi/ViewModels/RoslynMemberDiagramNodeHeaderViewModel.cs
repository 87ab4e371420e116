/*
 * Header view model for diagram nodes of member kind. Create fills it from the diagram node's
 * name, stereotype and pin state, plus any Roslyn descriptor in the node's payload.
 * CloneForImageExport copies the displayed values into a fresh instance with the busy and pinned
 * states cleared.
 */
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.UI;
using Lorvaren.SoftVis.UI.Wpf.ViewModels;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DiagramUi.ViewModels
{
    /// <summary>
    /// A specialized view model for diagram nodes of member symbol kinds.
    /// </summary>
    public sealed class RoslynMemberDiagramNodeHeaderViewModel : RoslynDiagramNodeHeaderViewModelBase
    {
        public RoslynMemberDiagramNodeHeaderViewModel(string name, string stereotype,
            Margin padding = default(Margin),
            bool isDescriptionVisible = false, bool isBusy = false, bool isPinned = false,
            bool isLinkedToModel = false, ModelOrigin? origin = null, string fullName = null, string description = null,
            bool? descriptionExists = null, bool? isAbstract = null, bool? isStatic = null, ModelNodeAccessibility? accessibility = null)
            : base(name, stereotype,
                padding, isDescriptionVisible, isBusy, isPinned,
                isLinkedToModel, origin, fullName, description, descriptionExists, isAbstract, isStatic, accessibility)
        {
        }

        public static RoslynMemberDiagramNodeHeaderViewModel Create(IDiagramNode diagramNode,
            Margin headerPadding = default(Margin))
        {
            // Only the name, stereotype, padding and pinned state come from the node itself; the
            // remaining values keep their constructor defaults unless a descriptor is found.
            var viewModel = new RoslynMemberDiagramNodeHeaderViewModel(
                diagramNode.Name, diagramNode.Stereotype,
                headerPadding, isPinned: diagramNode.LayoutMode.IsPinned());

            // If the payload is not a RoslynDiagramNodeDescriptor, the header is returned with
            // those defaults.
            var descriptor = diagramNode.Payload as RoslynDiagramNodeDescriptor;
            if (descriptor != null)
                viewModel.SetPropertiesFromRoslynDescriptor(descriptor);

            return viewModel;
        }

        public override IDiagramNodeHeader CloneForImageExport()
        {
            // The export copy clears the busy and pinned states and sets isLinkedToModel to true,
            // while the text, origin, description and modifier values are copied across.
            return new RoslynMemberDiagramNodeHeaderViewModel(Name, Stereotype,
                Padding, IsDescriptionVisible, isBusy:false, isPinned: false,
                isLinkedToModel:true, origin: Origin, fullName: FullName, description: Description, descriptionExists: DescriptionExists,
                isAbstract: IsAbstract, isStatic: IsStatic, accessibility: this.Accessibility);
        }

        public override string ToString()
        {
            // This produces text such as "RoslynMemberDiagramNodeHeaderViewModel { Name = X,
            // Stereotype = Y}", with no space before the closing brace.
            return GetType().Name + " { Name = " + Name + ", Stereotype = " + Stereotype + "}";
        }
    }
}
