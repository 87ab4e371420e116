using System;
using System.Collections.Generic;
using System.Linq;
using QuikGraph;

namespace Lorvaren.SoftVis.Graphs
{
    public static class GraphExtensions
    {
        /// <summary>
        /// The vertices at the other end of the vertex's edges in the given direction (Out: targets of outgoing edges,
        /// In: sources of incoming edges), optionally filtered by edge and followed recursively.
        /// The start vertex itself is never returned; each vertex is returned once.
        /// </summary>
        public static IEnumerable<TVertex> GetAdjacentVertices<TVertex, TEdge>(
            IBidirectionalGraph<TVertex, TEdge> graph,
            TVertex vertex,
            EdgeDirection direction,
            Func<TEdge, bool> edgePredicate = null,
            bool isRecursive = false)
            where TEdge : IEdge<TVertex>
        {
            var visited = new HashSet<TVertex> { vertex };
            var result = new List<TVertex>();
            var toVisit = new Queue<TVertex>();
            toVisit.Enqueue(vertex);

            while (toVisit.Count > 0)
            {
                var current = toVisit.Dequeue();
                var edges = direction == EdgeDirection.Out ? graph.OutEdges(current) : graph.InEdges(current);

                foreach (var edge in edges.Where(i => edgePredicate == null || edgePredicate(i)))
                {
                    var adjacentVertex = direction == EdgeDirection.Out ? edge.Target : edge.Source;
                    if (!visited.Add(adjacentVertex))
                        continue;

                    result.Add(adjacentVertex);
                    if (isRecursive)
                        toVisit.Enqueue(adjacentVertex);
                }
            }

            return result;
        }
    }
}
