namespace Lorvaren.SoftVis.VisualStudioIntegration.Util
{
    using Microsoft.CodeAnalysis;

    /// <summary>
    /// Extension methods for <see cref="FileLinePositionSpan"/>.
    /// </summary>
    public static class FileLinePositionSpanExtensions
    {
        /// <summary>
        /// Checks whether two <see cref="FileLinePositionSpan"/>s overlap.
        /// </summary>
        public static bool Overlaps(this FileLinePositionSpan span1, FileLinePositionSpan span2)
        {
            // Spans in different files never overlap, and an invalid span overlaps nothing, not
            // even another invalid span.
            return span1.IsValid
                   && span2.IsValid
                   && span1.Path == span2.Path
                   && span1.Span.Overlaps(span2.Span);
        }
    }
}
