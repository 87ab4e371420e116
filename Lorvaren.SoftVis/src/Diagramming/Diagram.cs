/*
 * Streams a symbol's relationships that the diagram does not display, querying the model off the
 * UI thread and, for the container direction only, repeating the search on each related symbol to
 * a bounded depth.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Modeling;
using Lorvaren.SoftVis.Modeling.Roslyn;
using Lorvaren.Util.UI.Wpf;

namespace Lorvaren.SoftVis.Diagramming;

public sealed partial class Diagram : UiThreadBoundObject, IAsyncDisposable
{
    /// <summary>Gets the undisplayed relationships of a symbol, recursing into containers.</summary>
    internal async IAsyncEnumerable<UndisplayedRelationship> GetUndisplayedRelationshipsRecursiveAsync(
        RoslynSymbolId baseSymbolId, DirectedRelationshipType? directedRelationshipType, int level)
    {
        // Task.Run runs the model query on a thread-pool thread.
        var relationships = await Task.Run<IReadOnlyCollection<RoslynSymbolRelationship>>(GetAllRelationships);
        foreach (var relationship in relationships)
        {
            var relatedSymbol = relationship.GetRelatedSymbol(baseSymbolId);
            if (!IsDisplayedRelationship(relationship, baseSymbolId))
                yield return new UndisplayedRelationship(relationship, relatedSymbol);

            // Recursion happens whether or not this relationship is displayed; each nested call
            // passes level + 1, so depth is capped by MaxRecursionLevel.
            if (directedRelationshipType == DirectedRelationshipTypes.Container && level < MaxRecursionLevel)
                await foreach (var r in GetUndisplayedRelationshipsRecursiveAsync(relatedSymbol.Id, directedRelationshipType, level + 1))
                    yield return r;
        }

        IReadOnlyCollection<RoslynSymbolRelationship> GetAllRelationships()
            => ModelDiscoveryService.GetAllRelationships(baseSymbolId, directedRelationshipType);
    }
}
