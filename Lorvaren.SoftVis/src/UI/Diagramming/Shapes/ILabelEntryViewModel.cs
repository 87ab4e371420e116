using System.Windows.Input;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Modeling;
using Lorvaren.SoftVis.Modeling.Roslyn;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;

namespace Lorvaren.SoftVis.UI.Diagramming.Shapes
{
    /// <summary>
    /// Specifies a viewmodel of a diagram label entry.
    /// </summary>
    public interface ILabelEntryViewModel : IDiagramShapeViewModel
    {
        /// <summary>
        /// The text to be displayed in the first column. It represents an inheritance connector type.
        /// </summary>
        string TextColumn1 { get; }

        /// <summary>
        /// The text to be displayed in the second column. It is the name of a type connected with the displayed connector.
        /// </summary>
        string TextColumn2 { get; }

        /// <summary>
        /// The tooltip text.
        /// </summary>
        string ToolTip { get; }

        /// <summary>
        /// The desired width of the first-column.
        /// </summary>
        double Column1Width { get; }

        /// <summary>
        /// The desired width of the second-column.
        /// </summary>
        double Column2Width { get; }

        /// <summary>
        /// The desired size of the first column.
        /// </summary>
        Size2D Column1DesiredSize { get; }

        /// <summary>
        /// The desired size of the second column.
        /// </summary>
        Size2D Column2DesiredSize { get; }

        /// <summary>
        /// The desired size of the third column.
        /// </summary>
        Size2D Column3DesiredSize { get; }

        /// <summary>
        /// True, if the label is active and the linked type should be displayed on hover.
        /// </summary>
        bool CanBeHidden { get; }

        /// <summary>
        /// Identifies what is the source-model element the label represents in the given context.
        /// </summary>
        RoslynSymbolId CreatedFromSymbolId { get; }

        /// <summary>
        /// A command that sets <see cref="CreatedFromSymbolId"/>  the model's current active symbol to the one symbol that created this label entry.
        /// </summary>
        ICommand MouseLeftButtonDownCommand { get; }
    }
}
