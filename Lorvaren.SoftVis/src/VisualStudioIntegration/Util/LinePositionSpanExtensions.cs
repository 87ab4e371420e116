namespace Lorvaren.SoftVis.VisualStudioIntegration.Util
{
    using Microsoft.CodeAnalysis.Text;

    /// <summary>
    /// Extension methods for <see cref="LinePositionSpan"/>.
    /// </summary>
    public static class LinePositionSpanExtensions
    {
        /// <summary>
        /// Checks whether two <see cref="LinePositionSpan"/>s overlap.
        /// </summary>
        public static bool Overlaps(this LinePositionSpan span1, LinePositionSpan span2)
        {
            // Both ends are inclusive, so two spans that only touch, one ending where the other
            // starts, count as overlapping.
            return span2.Start <= span1.End && span1.Start <= span2.End;
        }
    }
}
