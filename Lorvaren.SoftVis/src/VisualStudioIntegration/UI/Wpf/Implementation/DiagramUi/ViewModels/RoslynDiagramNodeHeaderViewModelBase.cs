using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.UI.Wpf.ViewModels;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf.Implementation.DiagramUi.ViewModels
{
    /// <summary>
    /// The header of a node that stands for a Roslyn symbol: besides the name it shows what the symbol's
    /// descriptor tells (accessibility, static, abstract, description, origin).
    /// </summary>
    public abstract class RoslynDiagramNodeHeaderViewModelBase : DiagramNodeHeaderViewModelBase, ICommonRoslynNodeViewModel
    {
        protected RoslynDiagramNodeHeaderViewModelBase(string name, string stereotype, Margin padding,
            bool isDescriptionVisible, bool isBusy, bool isPinned, bool isLinkedToModel,
            ModelOrigin? origin, string fullName, string description, bool? descriptionExists,
            bool? isAbstract, bool? isStatic, ModelNodeAccessibility? accessibility)
            : base(name, stereotype, padding, isDescriptionVisible, isBusy, isPinned, isLinkedToModel)
        {
            Origin = origin;
            FullName = fullName;
            Description = description;
            DescriptionExists = descriptionExists;
            IsAbstract = isAbstract;
            IsStatic = isStatic;
            Accessibility = accessibility;
        }

        public ModelOrigin? Origin { get; private set; }
        public string FullName { get; private set; }
        public string Description { get; private set; }
        public bool? DescriptionExists { get; private set; }
        public bool? IsAbstract { get; private set; }
        public bool? IsStatic { get; private set; }
        public ModelNodeAccessibility? Accessibility { get; private set; }

        /// <summary>
        /// Called right after construction, before the header is shown, so it raises no change notifications.
        /// </summary>
        protected void SetPropertiesFromRoslynDescriptor(RoslynDiagramNodeDescriptor descriptor)
        {
            IsDescriptionVisible = descriptor.IsDescriptionVisible;
            Origin = descriptor.Origin;
            FullName = descriptor.FullName;
            Description = descriptor.Description;
            DescriptionExists = !string.IsNullOrWhiteSpace(descriptor.Description);
            IsAbstract = descriptor.IsAbstract;
            IsStatic = descriptor.IsStatic;
            Accessibility = descriptor.Accessibility;
        }
    }
}
