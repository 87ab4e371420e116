/*
 * Resolves a RoslynSymbolId to its RoslynSymbol within a given Solution, returning a Maybe so that
 * a lookup with no match can still be represented.
 */
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.Util;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    public interface IRoslynSymbolFinder
    {
        Task<Maybe<RoslynSymbol>> TryGetRoslynSymbolByIdAsync(RoslynSymbolId roslynSymbolId, Solution solution,
            CancellationToken cancellationToken = default);
    }
}
