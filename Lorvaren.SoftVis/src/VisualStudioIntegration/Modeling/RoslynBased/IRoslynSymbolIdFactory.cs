/*
 * Contract for producing a RoslynSymbolId from any Roslyn ISymbol.
 */
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    public interface IRoslynSymbolIdFactory
    {
        RoslynSymbolId Create(ISymbol symbol);
    }
}
