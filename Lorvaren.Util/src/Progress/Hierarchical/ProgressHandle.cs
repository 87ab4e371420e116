using System.Threading;

namespace Lorvaren.Util.Progress.Hierarchical
{
    /// <summary>
    /// Identifies a task of an <see cref="IHierarchicalProgress"/>; cancelling the task cancels its token.
    /// </summary>
    public readonly struct ProgressHandle
    {
        public CancellationToken CancellationToken { get; }
    }
}
