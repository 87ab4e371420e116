/*
 * For each visited type, yields the non-const fields and properties whose association's modeled
 * related type, once normalized, equals the base type. The results are the member symbols
 * themselves, not the types that declare them.
 */
using System.Collections.Generic;
using System.Linq;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.FindRelatedSymbolVisitors
{
    /// <summary>
    /// Finds the fields and properties whose association points at the base type.
    /// </summary>
    public sealed class AssociatingTypesFinderVisitor : RelatedSymbolFinderVisitorBase
    {
        /// <summary>
        /// The base symbol is the type that the found members must point at.
        /// </summary>
        public AssociatingTypesFinderVisitor(INamedTypeSymbol baseSymbol, IRoslynSymbolToModelTranslator roslynSymbolToModelTranslator)
            : base(baseSymbol, roslynSymbolToModelTranslator)
        {
        }

        /// <summary>
        /// Constants are excluded, while all fields and properties otherwise qualify. Only members
        /// whose modeled related type is a named type can match.
        /// </summary>
        protected override IEnumerable<ISymbol> GetRelatedSymbols(INamedTypeSymbol visitedSymbol)
            => visitedSymbol.GetMembers()
                .Where(i => i is IFieldSymbol { IsConst: false } || i is IPropertySymbol)
                .Where(i => i.GetAssociationDetails().ModeledRelatedTypeSymbol is INamedTypeSymbol relatedTypeSymbol
                            && SymbolEqualityComparer.Default.Equals(relatedTypeSymbol.Normalize(), BaseSymbol));
    }
}
