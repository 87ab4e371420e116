using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.FindRelatedSymbolVisitors
{
    /// <summary>
    /// Finds the constructed types used in type declarations that have the base symbol as a type argument.
    /// </summary>
    public sealed class UsagesAsTypeArgumentFinderVisitor : RelatedSymbolFinderVisitorBase
    {
        public UsagesAsTypeArgumentFinderVisitor(INamedTypeSymbol baseSymbol, IRoslynSymbolToModelTranslator roslynSymbolToModelTranslator)
            : base(baseSymbol, roslynSymbolToModelTranslator)
        {
        }

        protected override IEnumerable<ISymbol> GetRelatedSymbols(INamedTypeSymbol visitedSymbol)
            => GetUsedTypes(visitedSymbol).OfType<INamedTypeSymbol>().Where(i => i.TypeArguments.Any(IsBaseSymbol));
    }
}
