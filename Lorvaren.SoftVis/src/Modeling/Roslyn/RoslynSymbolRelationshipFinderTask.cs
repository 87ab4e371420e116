/*
 * Gives the shape of a relationship finder: from a symbol and a solution, it streams the
 * relationships it finds, and a token can cancel it.
 */
using Microsoft.CodeAnalysis;
using System.Collections.Generic;
using System.Threading;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;

namespace Lorvaren.SoftVis.Modeling.Roslyn
{
    public delegate IAsyncEnumerable<RoslynRelationship> RoslynSymbolRelationshipFinderTask(
        RoslynSymbol symbol, Solution solution, CancellationToken cancellationToken = default(CancellationToken));
}
