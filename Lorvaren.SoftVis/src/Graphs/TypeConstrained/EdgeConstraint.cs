/*
 * Describes one allowed edge stereotype with the vertex stereotypes allowed at its source and
 * target ends. The single-string constructors wrap a lone stereotype in a one-element array, so
 * every instance exposes collections on both ends.
 */
using System.Collections.Generic;

namespace Lorvaren.SoftVis.Graphs.TypeConstrained
{
    /// <summary>
    /// Allows edges of one stereotype from any of the source vertex stereotypes to any of the target vertex stereotypes.
    /// </summary>
    public sealed class EdgeConstraint
    {
        public string EdgeStereotype { get; }
        public IReadOnlyCollection<string> SourceVertexStereotypes { get; }
        public IReadOnlyCollection<string> TargetVertexStereotypes { get; }

        /// <summary>
        /// The arrays are stored by reference, so later changes to them show through the
        /// properties. GraphConstraintSet expands each constraint into every source-target pair.
        /// </summary>
        public EdgeConstraint(string edgeStereotype, string[] sourceVertexStereotypes, string[] targetVertexStereotypes)
        {
            EdgeStereotype = edgeStereotype;
            SourceVertexStereotypes = sourceVertexStereotypes;
            TargetVertexStereotypes = targetVertexStereotypes;
        }

        public EdgeConstraint(string edgeStereotype, string sourceVertexStereotype, string targetVertexStereotype)
            : this(edgeStereotype, new[] { sourceVertexStereotype }, new[] { targetVertexStereotype })
        {
        }

        public EdgeConstraint(string edgeStereotype, string sourceVertexStereotype, string[] targetVertexStereotypes)
            : this(edgeStereotype, new[] { sourceVertexStereotype }, targetVertexStereotypes)
        {
        }

        public EdgeConstraint(string edgeStereotype, string[] sourceVertexStereotypes, string targetVertexStereotype)
            : this(edgeStereotype, sourceVertexStereotypes, new[] { targetVertexStereotype })
        {
        }
    }
}
