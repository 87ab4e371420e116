using System.Collections.Generic;
using System.Linq;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Definition
{
    public static class DiagramEventBatchExtensions
    {
        /// <summary>
        /// Merges consecutive batches into one: the last state, and the events in order, of which
        /// only the last one of each subject is kept. No batches give no value.
        /// </summary>
        public static Maybe<DiagramEventBatch> Squash(this IEnumerable<DiagramEventBatch> diagramEventBatches)
        {
            var batches = diagramEventBatches.ToList();
            if (batches.Count == 0)
                return Maybe<DiagramEventBatch>.Nothing;

            var events = batches.SelectMany(i => i.Events).ToList();
            var lastIndexBySubjectId = new Dictionary<string, int>();
            for (var i = 0; i < events.Count; i++)
                lastIndexBySubjectId[events[i].SubjectId] = i;

            var squashedEvents = events.Where((e, i) => lastIndexBySubjectId[e.SubjectId] == i).ToList();
            return new DiagramEventBatch(batches.Last().NewState, squashedEvents).ToMaybe();
        }
    }
}
