/*
 * Swaps an edge direction between In and Out.
 */
using System;

namespace Lorvaren.SoftVis.Graphs
{
    public static class EdgeDirectionExtensions
    {
        public static EdgeDirection Opposite(this EdgeDirection edgeDirection)
        {
            switch (edgeDirection)
            {
                case EdgeDirection.In:
                    return EdgeDirection.Out;
                case EdgeDirection.Out:
                    return EdgeDirection.In;
                // Any other value, such as an integer cast to the enum, throws
                // ArgumentOutOfRangeException.
                default:
                    throw new ArgumentOutOfRangeException(nameof(edgeDirection), edgeDirection, null);
            }
        }
    }
}
