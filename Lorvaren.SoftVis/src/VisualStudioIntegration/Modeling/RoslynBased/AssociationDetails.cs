namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    using Microsoft.CodeAnalysis;

    /// <summary>
    /// Contains details about a Roslyn relationship.
    /// </summary>
    /// <param name="RelationshipSymbol">Represents the relationship. E.g. property or field.</param>
    /// <param name="AssociationKind">The kind of the association.</param>
    /// <param name="ModeledRelatedTypeSymbol">The type symbol return ot the relationship.
    /// If dictionary, the value type. If collection or optional, the element type. Otherwise the return type of the property or field.</param>
    /// <param name="RelatedKeyTypeSymbol">Only used when the association is a dictionary association. The key type of the dictionary.</param>
    public sealed record AssociationDetails(ISymbol RelationshipSymbol, AssociationKind AssociationKind, ITypeSymbol ModeledRelatedTypeSymbol, ITypeSymbol? RelatedKeyTypeSymbol = null)
    {
        /// <summary>
        /// Creates a normal association instance.
        /// </summary>
        /// <param name="relationshipSymbol">Represents the relationship. E.g. property or field.</param>
        /// <param name="modeledRelatedTypeSymbol">The type symbol return ot the relationship.</param>
        /// <returns>A new association instance.</returns>
        public static AssociationDetails CreateNormal(ISymbol relationshipSymbol, ITypeSymbol modeledRelatedTypeSymbol)
            => new(relationshipSymbol, AssociationKind.Normal, modeledRelatedTypeSymbol);

        /// <summary>
        /// Creates an optional association instance.
        /// </summary>
        /// <param name="relationshipSymbol">Represents the relationship. E.g. property or field.</param>
        /// <param name="modeledRelatedTypeSymbol">The element type of the optional.</param>
        /// <returns>A new association instance.</returns>
        public static AssociationDetails CreateOptional(ISymbol relationshipSymbol, ITypeSymbol modeledRelatedTypeSymbol)
            => new(relationshipSymbol, AssociationKind.Optional, modeledRelatedTypeSymbol);

        /// <summary>
        /// Creates a collection association instance.
        /// </summary>
        /// <param name="relationshipSymbol">Represents the relationship. E.g. property or field.</param>
        /// <param name="modeledRelatedTypeSymbol">The element type of the collection.</param>
        /// <returns>A new association instance.</returns>
        public static AssociationDetails CreateCollection(ISymbol relationshipSymbol, ITypeSymbol modeledRelatedTypeSymbol)
            => new(relationshipSymbol, AssociationKind.ToCollection, modeledRelatedTypeSymbol);

        /// <summary>
        /// Creates a dictionary association instance.
        /// </summary>
        /// <param name="relationshipSymbol">Represents the relationship. E.g. property or field.</param>
        /// <param name="modeledRelatedTypeSymbol">The value type of the dictionary.</param>
        /// <param name="relatedKeyTypeSymbol">The key type of the dictionary.</param>
        /// <returns>A new association instance.</returns>
        public static AssociationDetails CreateDictionary(ISymbol relationshipSymbol, ITypeSymbol modeledRelatedTypeSymbol, ITypeSymbol relatedKeyTypeSymbol)
            => new(relationshipSymbol, AssociationKind.ToDictionary, modeledRelatedTypeSymbol, relatedKeyTypeSymbol);
    }
}
