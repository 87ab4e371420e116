/*
 * Builds the header of a namespace node from a diagram node or as an export copy. It adds the
 * fully qualified name and the namespace level to the common Roslyn header fields.
 */
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.UI.Wpf.ViewModels;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DiagramUi.ViewModels
{
    /// <summary>
    /// The header of a namespace node. The namespace level (how deep the namespace is nested in the diagram)
    /// sets the shade of the node.
    /// </summary>
    public sealed class RoslynNamespaceDiagramNodeHeaderViewModel : RoslynDiagramNodeHeaderViewModelBase
    {
        public RoslynNamespaceDiagramNodeHeaderViewModel(string name, string stereotype,
            Margin padding = default(Margin),
            bool isDescriptionVisible = false, bool isBusy = false, bool isPinned = false,
            bool isLinkedToModel = false, ModelOrigin? origin = null, string fullName = null, string description = null,
            bool? descriptionExists = null, bool? isAbstract = null, bool? isStatic = null, ModelNodeAccessibility? accessibility = null,
            string fullyQualifiedName = null, int namespaceLevel = 0)
            : base(name, stereotype,
                padding, isDescriptionVisible, isBusy, isPinned,
                isLinkedToModel, origin, fullName, description, descriptionExists, isAbstract, isStatic, accessibility)
        {
            FullyQualifiedName = fullyQualifiedName;
            NamespaceLevel = namespaceLevel;
        }

        public string FullyQualifiedName { get; private set; }
        public int NamespaceLevel { get; private set; }

        /// <summary>
        /// The two payload checks run independently. A RoslynDiagramNodeDescriptor payload fills
        /// the common fields, a RoslynNamespaceDiagramNodeDescriptor payload fills the namespace
        /// fields, and a payload matching both gets both. Without a namespace descriptor,
        /// FullyQualifiedName stays null and NamespaceLevel stays 0.
        /// </summary>
        public static RoslynNamespaceDiagramNodeHeaderViewModel Create(IDiagramNode diagramNode, Margin headerPadding = default(Margin))
        {
            var viewModel = new RoslynNamespaceDiagramNodeHeaderViewModel(
                diagramNode.Name, diagramNode.Stereotype,
                headerPadding, isPinned: diagramNode.LayoutMode.IsPinned());

            if (diagramNode.Payload is RoslynDiagramNodeDescriptor descriptor)
                viewModel.SetPropertiesFromRoslynDescriptor(descriptor);

            if (diagramNode.Payload is RoslynNamespaceDiagramNodeDescriptor namespaceDescriptor)
            {
                // Set through the private setters right after construction, before the header is
                // handed out.
                viewModel.FullyQualifiedName = namespaceDescriptor.FullyQualifiedName;
                viewModel.NamespaceLevel = namespaceDescriptor.NamespaceLevel;
            }

            return viewModel;
        }

        /// <summary>
        /// The copy is never busy or pinned and is always linked to the model. The namespace fields
        /// are carried over too, so the copy keeps the same level and shade.
        /// </summary>
        public override IDiagramNodeHeader CloneForImageExport()
        {
            return new RoslynNamespaceDiagramNodeHeaderViewModel(Name, Stereotype,
                Padding, IsDescriptionVisible, isBusy: false, isPinned: false,
                isLinkedToModel: true, origin: Origin, fullName: FullName, description: Description, descriptionExists: DescriptionExists,
                isAbstract: IsAbstract, isStatic: IsStatic, accessibility: Accessibility,
                fullyQualifiedName: FullyQualifiedName, namespaceLevel: NamespaceLevel);
        }
    }
}
