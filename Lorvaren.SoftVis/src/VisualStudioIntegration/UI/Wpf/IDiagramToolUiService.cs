using System;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.UI.Wpf;
using Lorvaren.Util.UI.Wpf.Commands;

namespace Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf
{
    /// <summary>
    /// Represents the diagram UI specific for this tool.
    /// Extends the base diagram UI with additional actions.
    /// </summary>
    public interface IDiagramToolUiService : IWpfDiagramUiService
    {
        /// <summary>
        /// UI Command to add more diagram nodes.
        /// </summary>
        SolutionItemsAndPointDelegateCommand AddSolutionExplorerItemsToDiagram { get; set; }

        /// <summary>
        /// UI Command to clear the diagram.
        /// </summary>
        DelegateCommand ClearModel { get; set; }

        /// <summary>
        /// UI Command to load a diagram from a file.
        /// </summary>
        DelegateCommand LoadDiagramCommand { get; set; }

        /// <summary>
        /// UI Command to update the diagram nodes from their sources.
        /// </summary>
        DelegateCommand<DiagramNodeId> UpdateDiagramNodeFromSource { get; set; }

        /// <summary>
        /// Raised when the visibility of the node descriptions changes.
        /// </summary>
        event Action<bool> NodeDescriptionVisibilityChanged;

        /// <summary>
        /// Typed as object so callers are not tied to a concrete control type.
        /// </summary>
        object DiagramToolControl { get; }

        /// <summary>
        /// Read-only here, so export code only consumes the margin and never sets it.
        /// </summary>
        double ExportedImageMargin { get; }

        /// <summary>
        /// Settable so the export resolution can be changed before an image is saved.
        /// </summary>
        Dpi ImageExportDpi { get; set; }

        /// <summary>
        /// The new value is the kind that NodeDescriptionVisibilityChanged carries.
        /// </summary>
        bool AreNodeDescriptionsVisible { get; set; }
    }
}
