using System.Collections.Generic;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// The events of one diagram change, in the order they happened, with the state they led to.
    /// </summary>
    public sealed record DiagramEventBatch(IDiagramState NewState, IReadOnlyCollection<DiagramEventBase> Events);
}
