using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using System.Threading;

namespace Lorvaren.SoftVis.Modeling.Roslyn
{
    /// <summary>
    /// Signature shared by relationship finders that stream results for one symbol within a
    /// solution.
    /// </summary>
    public delegate IAsyncEnumerable<RoslynSymbolRelationship> RoslynSymbolRelationshipFinderTask(
        RoslynSymbol symbol, Solution solution, CancellationToken cancellationToken = default(CancellationToken));
}
