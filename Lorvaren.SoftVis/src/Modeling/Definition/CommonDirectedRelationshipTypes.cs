using Lorvaren.SoftVis.Graphs;

namespace Lorvaren.SoftVis.Modeling.Definition
{
    /// <summary>
    /// Containment relationships point from the container to the contained node.
    /// </summary>
    public static class CommonDirectedRelationshipTypes
    {
        public static readonly DirectedRelationshipType Container = new DirectedRelationshipType(RelationshipStereotypes.Containment, EdgeDirection.In);
        public static readonly DirectedRelationshipType Contained = new DirectedRelationshipType(RelationshipStereotypes.Containment, EdgeDirection.Out);
    }
}
