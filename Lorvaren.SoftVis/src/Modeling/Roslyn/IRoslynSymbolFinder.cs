using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Microsoft.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvaren.SoftVis.Modeling.Roslyn
{
    /// <summary>
    /// Defines an interface for services that can look up Roslyn symbols.
    /// </summary>
    public interface IRoslynSymbolFinder
    {
        /// <summary>
        /// Returns null when the id cannot be resolved in the given solution.
        /// </summary>
        Task<RoslynSymbol> TryGetRoslynSymbolByIdAsync(RoslynSymbolId roslynSymbolId, Solution solution,
            CancellationToken cancellationToken = default(CancellationToken));
    }
}
