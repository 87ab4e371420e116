using System.Collections.Generic;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.UI.Wpf.ViewModels.Updaters;

namespace Lorvaren.SoftVis.UI.Wpf
{
    /// <summary>
    /// The WPF UI of one diagram. As its updater it gets the diagram's changes on the UI thread. An implementation
    /// that can render the diagram is also an <see cref="IDiagramImageCreator"/>.
    /// </summary>
    public interface IWpfDiagramUiService : IDiagramUiUpdater
    {
        /// <summary>
        /// The part of the diagram that the viewport shows, in diagram coordinates.
        /// </summary>
        Rect2D ViewportRect { get; }

        /// <summary>
        /// Selects the given nodes; the first one also gets the focus (its mini buttons show) unless told otherwise.
        /// </summary>
        void SelectNodes(IEnumerable<DiagramNodeId> nodeIds, bool focusFirstNode = true);

        /// <summary>
        /// Moves the viewport so that the given nodes are in view.
        /// </summary>
        void FollowDiagramNodes(IReadOnlyCollection<DiagramNodeId> nodeIds, IDiagramState diagramState);

        /// <summary>
        /// Removes every node and connector from the UI (the diagram itself is not changed).
        /// </summary>
        void ClearDiagramUi();
    }
}
