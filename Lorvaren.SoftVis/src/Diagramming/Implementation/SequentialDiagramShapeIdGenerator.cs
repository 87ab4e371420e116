/*
 * Generates node and connector ids from two separate counters, each advanced atomically so that
 * concurrent callers get distinct ids.
 */
using System.Threading;
using Lorvaren.SoftVis.Diagramming.Definition;

namespace Lorvaren.SoftVis.Diagramming.Implementation
{
    /// <summary>
    /// Hands out consecutive numbers as node and connector ids, thread-safe. The first ids are 1.
    /// </summary>
    public sealed class SequentialDiagramShapeIdGenerator : IDiagramShapeIdGenerator
    {
        private long _lastDiagramNodeId;
        private long _lastDiagramConnectorId;

        public DiagramNodeId CreateDiagramNodeId() => new DiagramNodeId(Interlocked.Increment(ref _lastDiagramNodeId));
        public DiagramConnectorId CreateDiagramConnectorId() => new DiagramConnectorId(Interlocked.Increment(ref _lastDiagramConnectorId));

        /// <summary>
        /// Setting the last id makes the next Create call return one more; for example, after
        /// setting 41 the next node id is 42.
        /// </summary>
        public void SetLastDiagramNodeId(DiagramNodeId lastNodeId) => Interlocked.Exchange(ref _lastDiagramNodeId, (long)lastNodeId);
        public void SetLastDiagramConnectorId(DiagramConnectorId lastConnectorId) => Interlocked.Exchange(ref _lastDiagramConnectorId, (long)lastConnectorId);
    }
}
