/*
 * For each visited type, yields the named types it uses that are constructed generic types, pass
 * IsNormalized and match the base symbol according to IsBaseSymbol.
 */
using System.Collections.Generic;
using System.Linq;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.FindRelatedSymbolVisitors
{
    /// <summary>
    /// Finds the constructed types of a generic type definition that type declarations use.
    /// </summary>
    public sealed class ConstructedTypesFinderVisitor : RelatedSymbolFinderVisitorBase
    {
        /// <summary>
        /// The base symbol is the generic type definition that the constructed types are matched
        /// against.
        /// </summary>
        public ConstructedTypesFinderVisitor(INamedTypeSymbol baseSymbol, IRoslynSymbolToModelTranslator roslynSymbolToModelTranslator)
            : base(baseSymbol, roslynSymbolToModelTranslator)
        {
        }

        /// <summary>
        /// GetUsedTypes may return other kinds of types, so OfType keeps only named types before
        /// the three filters run.
        /// </summary>
        protected override IEnumerable<ISymbol> GetRelatedSymbols(INamedTypeSymbol visitedSymbol)
            => GetUsedTypes(visitedSymbol).OfType<INamedTypeSymbol>().Where(i => i.IsConstructedGenericType() && i.IsNormalized() && IsBaseSymbol(i));
    }
}
