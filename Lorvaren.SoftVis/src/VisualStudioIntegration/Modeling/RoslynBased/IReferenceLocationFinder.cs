/*
 * Declares a lookup that streams the reference locations of a Roslyn symbol within a solution as
 * an async enumerable that a token can cancel.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.FindSymbols;
using System.Collections.Generic;
using System.Threading;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    public interface IReferenceLocationFinder
    {
        IAsyncEnumerable<ReferenceLocation> FindReferenceLocationsAsync(Solution solution, ISymbol symbol, CancellationToken cancellationToken = default(CancellationToken));
    }
}
