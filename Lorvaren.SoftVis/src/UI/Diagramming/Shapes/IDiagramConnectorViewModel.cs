using System.Collections.Generic;
using System.Windows;

namespace Lorvaren.SoftVis.UI.Diagramming.Shapes
{
    /// <summary>
    /// Specifies a viewmodel of a diagram connector.
    /// </summary>
    public interface IDiagramConnectorViewModel : IDiagramItemViewModel
    {
        /// <summary>
        /// Returns the collection of visible segments of the connector.
        /// </summary>
        IEnumerable<IConnectorSegmentViewModel> DisplayedSegments { get; }
    }
}
