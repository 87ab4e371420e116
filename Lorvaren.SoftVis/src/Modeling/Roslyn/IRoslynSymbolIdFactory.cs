using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.Modeling.Roslyn
{
    /// <summary>
    /// Defines an interface for services that can create RoslynSymbolIds.
    /// </summary>
    public interface IRoslynSymbolIdFactory
    {
        /// <summary>
        /// The same symbol should always produce the same id so that it can be found again.
        /// </summary>
        RoslynSymbolId Create(ISymbol symbol);
    }
}
