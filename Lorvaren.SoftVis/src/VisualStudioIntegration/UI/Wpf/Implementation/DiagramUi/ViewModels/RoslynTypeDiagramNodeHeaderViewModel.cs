/*
 * Builds the header view model of a type node, from a diagram node or as a detached copy for image
 * export, using only the common Roslyn fields of the base class.
 */
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.UI.Wpf.ViewModels;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DiagramUi.ViewModels
{
    /// <summary>
    /// The header of a diagram node of a type (class, interface, struct, enum, delegate).
    /// </summary>
    public sealed class RoslynTypeDiagramNodeHeaderViewModel : RoslynDiagramNodeHeaderViewModelBase
    {
        public RoslynTypeDiagramNodeHeaderViewModel(string name, string stereotype,
            Margin padding = default(Margin),
            bool isDescriptionVisible = false, bool isBusy = false, bool isPinned = false,
            bool isLinkedToModel = false, ModelOrigin? origin = null, string fullName = null, string description = null,
            bool? descriptionExists = null, bool? isAbstract = null, bool? isStatic = null, ModelNodeAccessibility? accessibility = null)
            : base(name, stereotype,
                padding, isDescriptionVisible, isBusy, isPinned,
                isLinkedToModel, origin, fullName, description, descriptionExists, isAbstract, isStatic, accessibility)
        {
        }

        /// <summary>
        /// Pin state comes from the node's layout mode. The descriptor fields are applied only for
        /// a RoslynDiagramNodeDescriptor payload, so any other payload leaves Origin, FullName,
        /// Description and the flags null and the description hidden.
        /// </summary>
        public static RoslynTypeDiagramNodeHeaderViewModel Create(IDiagramNode diagramNode, Margin headerPadding = default(Margin))
        {
            var viewModel = new RoslynTypeDiagramNodeHeaderViewModel(
                diagramNode.Name, diagramNode.Stereotype,
                headerPadding, isPinned: diagramNode.LayoutMode.IsPinned());

            if (diagramNode.Payload is RoslynDiagramNodeDescriptor descriptor)
                viewModel.SetPropertiesFromRoslynDescriptor(descriptor);

            return viewModel;
        }

        /// <summary>
        /// The copy drops the busy and pinned state and is always marked as linked to the model,
        /// whatever the live header's state; all other fields are copied as they are.
        /// </summary>
        public override IDiagramNodeHeader CloneForImageExport()
        {
            return new RoslynTypeDiagramNodeHeaderViewModel(Name, Stereotype,
                Padding, IsDescriptionVisible, isBusy: false, isPinned: false,
                isLinkedToModel: true, origin: Origin, fullName: FullName, description: Description, descriptionExists: DescriptionExists,
                isAbstract: IsAbstract, isStatic: IsStatic, accessibility: Accessibility);
        }
    }
}
