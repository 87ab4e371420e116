using System.Windows;
using System.Windows.Input;
using Lorvaren.SoftVis.Modeling;
using Lorvaren.SoftVis.Modeling.Roslyn;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;

namespace Lorvaren.SoftVis.UI.Diagramming.Shapes
{
    /// <summary>
    /// Specifies a viewmodel of a member of a node on a diagram.
    /// </summary>
    public interface ILeafNodeMemberViewModel : IDiagramShapeViewModel
    {
        /// <summary>
        /// The name of the member.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The full name of the member.
        /// </summary>
        string FullName { get; }

        /// <summary>
        /// A textual description of the field.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// The accessibility of the member.
        /// </summary>
        ModelNodeAccessibility Accessibility { get; }

        /// <summary>
        /// True for static members.
        /// </summary>
        bool IsStatic { get; }

        /// <summary>
        /// The text decoration collection to use to display the name.
        /// </summary>
        TextDecorationCollection TextDecoration { get; }

        /// <summary>
        /// Identifies what is the source-model element the member represents in the given context.
        /// </summary>
        RoslynSymbolId CreatedFromSymbolId { get; }

        /// <summary>
        /// A command that sets <see cref="CreatedFromSymbolId"/>  the model's current active symbol to the one symbol that created this member.
        /// </summary>
        ICommand MouseLeftButtonDownCommand { get; }
    }
}
