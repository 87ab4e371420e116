using System.Globalization;
using System.Threading;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    /// <summary>
    /// Base class of the diagram change events.
    /// </summary>
    public abstract record DiagramEventBase
    {
        private static long _lastEventNumber;

        /// <summary>
        /// Squashing keeps only the last event of each subject. By default every event is a subject
        /// of its own, so none is dropped; events that only the latest one matters of share a subject.
        /// </summary>
        public virtual string SubjectId { get; } = Interlocked.Increment(ref _lastEventNumber).ToString(CultureInfo.InvariantCulture);
    }
}
