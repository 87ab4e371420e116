/*
 * Yields each visited type that is an interface and lists the base symbol among the interfaces it
 * extends directly.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.FindRelatedSymbolVisitors
{
    /// <summary>
    /// Finds the interfaces that directly extend the base interface.
    /// </summary>
    public sealed class DerivedInterfacesFinderVisitor : RelatedSymbolFinderVisitorBase
    {
        public DerivedInterfacesFinderVisitor(INamedTypeSymbol baseSymbol, IRoslynSymbolToModelTranslator roslynSymbolToModelTranslator)
            : base(baseSymbol, roslynSymbolToModelTranslator)
        {
        }

        protected override IEnumerable<ISymbol> GetRelatedSymbols(INamedTypeSymbol visitedSymbol)
        {
            // Interfaces holds only direct base interfaces. With IC : IB and IB : IA, a search
            // from IA yields IB but not IC.
            if (visitedSymbol.TypeKind == TypeKind.Interface && visitedSymbol.Interfaces.Any(IsBaseSymbol))
                yield return visitedSymbol;
        }
    }
}
