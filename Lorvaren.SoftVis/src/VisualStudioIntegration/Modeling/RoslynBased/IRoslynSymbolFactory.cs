using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    /// <summary>
    /// Wraps native Roslyn symbols into <see cref="RoslynSymbol"/>s.
    /// </summary>
    public interface IRoslynSymbolFactory
    {
        RoslynSymbol Create(ISymbol symbol, Solution solution);

        /// <summary>
        /// Wraps a symbol that was reached from an existing one, in the existing one's solution.
        /// </summary>
        RoslynSymbol CreateFrom(RoslynSymbol roslynSymbol, ISymbol symbol, bool keepProjectNames);

        /// <summary>
        /// Replaces a constructed type whose type arguments are all type parameters with its generic type definition.
        /// </summary>
        RoslynSymbol Normalize(RoslynSymbol roslynSymbol);
    }
}
