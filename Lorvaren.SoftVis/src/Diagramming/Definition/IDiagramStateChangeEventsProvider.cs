using System;
using Serilog;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// Provides diagram change events.
    /// </summary>
    public interface IDiagramStateChangeEventsProvider
    {
        /// <summary>
        /// Each handler receives a single event, not a batch.
        /// </summary>
        event Action<DiagramEventBase> DiagramChanged;
    }
}
