/*
 * Tells incoming edges from outgoing edges with a two-value enum.
 */
namespace Lorvaren.SoftVis.Graphs
{
    public enum EdgeDirection
    {
        In,
        Out
    }
}
