/*
 * Decides which Roslyn symbols are modeled and maps one symbol to the modeled symbols it yields,
 * optionally leaving out trivial types.
 */
using System.Collections.Generic;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    public interface IRoslynSymbolToModelTranslator
    {
        bool ExcludeTrivialTypes { get; set; }
        bool IsModeledSymbol(ISymbol symbol);
        IEnumerable<ISymbol> GetModeledSymbols(ISymbol symbol);
    }
}
