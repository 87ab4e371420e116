using System.Collections.Generic;
using System.Linq;

namespace Lorvaren.SoftVis.Graphs.TypeConstrained.Implementation
{
    /// <summary>
    /// A set of edge constraints. Constraints of the same edge stereotype add up; an edge stereotype that no
    /// constraint names is not allowed at all.
    /// </summary>
    public sealed class GraphConstraintSet
    {
        private readonly ISet<(string EdgeStereotype, string SourceVertexStereotype, string TargetVertexStereotype)> _allowedEdges;

        public GraphConstraintSet(IEnumerable<EdgeConstraint> edgeConstraints)
        {
            _allowedEdges = new HashSet<(string, string, string)>(
                from edgeConstraint in edgeConstraints
                from source in edgeConstraint.SourceVertexStereotypes
                from target in edgeConstraint.TargetVertexStereotypes
                select (edgeConstraint.EdgeStereotype, source, target));
        }

        public bool IsEdgeAllowed(string edgeStereotype, string sourceVertexStereotype, string targetVertexStereotype)
            => _allowedEdges.Contains((edgeStereotype, sourceVertexStereotype, targetVertexStereotype));
    }
}
