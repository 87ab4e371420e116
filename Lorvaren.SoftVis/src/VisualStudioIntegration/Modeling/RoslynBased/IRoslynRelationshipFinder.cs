using System.Collections.Generic;
using System.Threading;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    /// <summary>
    /// Finds the relationships of a Roslyn symbol by directed relationship type.
    /// </summary>
    public interface IRoslynRelationshipFinder
    {
        IEnumerable<DirectedRelationshipType> GetSupportedRelationshipTypes(RoslynSymbol roslynSymbol);

        IAsyncEnumerable<RoslynRelationship> GetRelationshipsAsync(RoslynSymbol roslynSymbol, Solution solution,
            DirectedRelationshipType directedRelationshipType, CancellationToken cancellationToken = default);
    }
}
