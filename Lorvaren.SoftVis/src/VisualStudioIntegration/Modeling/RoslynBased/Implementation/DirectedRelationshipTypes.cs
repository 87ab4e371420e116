/*
 * Defines the directed relationship types that the Roslyn finders report, each pairing a
 * relationship stereotype with an edge direction seen from the symbol the search starts at. Most
 * stereotypes come as an Out/In pair naming the two ends of the same edge, so a search from either
 * end can label it. The finders pass these values unchanged into the relationships they create.
 */
using Lorvaren.SoftVis.Graphs;
using Lorvaren.SoftVis.Modeling;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// The relationship types that the Roslyn finders discover, seen from the symbol the search starts at.
    /// Containers and members are the common <see cref="Lorvaren.SoftVis.Modeling.Definition.CommonDirectedRelationshipTypes"/>.
    /// </summary>
    public static class DirectedRelationshipTypes
    {
        /// <summary>
        /// Inheritance read from the derived type, as Out; Subtype below is the same stereotype
        /// read from the base side, as In.
        /// </summary>
        public static readonly DirectedRelationshipType BaseType = new(RelationshipStereotypes.Inheritance, EdgeDirection.Out);
        public static readonly DirectedRelationshipType Subtype = new(RelationshipStereotypes.Inheritance, EdgeDirection.In);
        /// <summary>
        /// Implementation has the same Out/In split: Out from the implementing type toward the
        /// interface, In back from the interface.
        /// </summary>
        public static readonly DirectedRelationshipType ImplementedInterface = new(RelationshipStereotypes.Implementation, EdgeDirection.Out);
        public static readonly DirectedRelationshipType ImplementerType = new(RelationshipStereotypes.Implementation, EdgeDirection.In);
        /// <summary>
        /// Association is Out from the type that declares the member, and In for the type that
        /// member refers to.
        /// </summary>
        public static readonly DirectedRelationshipType AssociatedType = new(RelationshipStereotypes.Association, EdgeDirection.Out);
        public static readonly DirectedRelationshipType AssociatingType = new(RelationshipStereotypes.Association, EdgeDirection.In);

        /// <summary>
        /// GenericConstruction points from a constructed type to its generic type definition.
        /// </summary>
        public static readonly DirectedRelationshipType GenericTypeDefinition = new(RelationshipStereotypes.GenericConstruction, EdgeDirection.Out);
        public static readonly DirectedRelationshipType ConstructedGenericType = new(RelationshipStereotypes.GenericConstruction, EdgeDirection.In);
        /// <summary>
        /// Only an Out form is declared for type arguments; there is no In counterpart.
        /// </summary>
        public static readonly DirectedRelationshipType GenericTypeArgument = new(RelationshipStereotypes.GenericTypeArgument, EdgeDirection.Out);

        /// <summary>
        /// Assembly references are Out toward a referenced assembly and In toward a referencing
        /// one.
        /// </summary>
        public static readonly DirectedRelationshipType ReferencedAssembly = new(RelationshipStereotypes.AssemblyReference, EdgeDirection.Out);
        public static readonly DirectedRelationshipType ReferencingAssembly = new(RelationshipStereotypes.AssemblyReference, EdgeDirection.In);
    }
}
