/*
 * Declares a facade over a model built from Roslyn symbols and their relationships. Through it,
 * symbols can be added by name or together with their parent, the model can be extended along
 * relationships or refreshed, and symbols and relationships can be looked up by id. Searches
 * return async enumerables. Two events report SearchState changes, one per symbol and one per
 * symbol and relationship type.
 */
using Lorvaren.Util.TaskMonitoring;
using Microsoft.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvaren.SoftVis.Modeling.Roslyn
{
    /// <summary>
    /// Facade for managing a model that is built from symbols and relationships of Roslyn semantic model.
    /// </summary>
    public interface IModelDiscoveryService
    {
        Task AddOrUpdateSymbolWithParentAsync(RoslynSymbol symbol);

        /// <summary>
        /// Returns an async stream, so a caller can handle each matching symbol as it enumerates;
        /// the token defaults to none.
        /// </summary>
        IAsyncEnumerable<RoslynSymbol> AddSymbolsByNameAsync(string symbolName, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Leaving relationshipType and maxSpeed null leaves them unset, and priority defaults to
        /// Normal; the relationships come back as an async stream.
        /// </summary>
        IAsyncEnumerable<RoslynSymbolRelationship> ExtendModelAsync(RoslynSymbol roslynSymbol,
            DirectedRelationshipType? relationshipType = null, TaskSpeed? maxSpeed = null,
            TaskPriority priority = TaskPriority.Normal, CancellationToken cancellationToken = default(CancellationToken));

        Task UpdateModelAsync(CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// updateRelatedNodesToo defaults to true, so a caller that wants only the listed ids
        /// refreshed must pass false.
        /// </summary>
        Task UpdateModelNodesAsync(IReadOnlyCollection<RoslynSymbolId> symbolIds,
            bool updateRelatedNodesToo = true, TaskPriority priority = TaskPriority.Normal, CancellationToken cancellationToken = default(CancellationToken));

        Task<RoslynSymbol> FindRoslynSymbolByIdAsync(RoslynSymbolId roslynSymbolId,
            CancellationToken cancellationToken = default(CancellationToken));

        Task<IReadOnlyCollection<RoslynSymbolRelationship>> GetRoslynSymbolRelationshipsAsync(RoslynSymbol symbol,
            DirectedRelationshipType relationshipType, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Turns a native Roslyn ISymbol into the model's id type; the getters below expose the
        /// provider, translator and factory behind this facade.
        /// </summary>
        RoslynSymbolId CreateRoslynSymbolId(ISymbol nativeSymbol);
        IRelationshipTypeProvider GetRelationshipTypeProvider();
        RoslynSymbolToModelTranslator GetRoslynSymbolToModelTranslator();
        RoslynSymbolFactory GetRoslynSymbolFactory();
        void ClearModel();

        /// <summary>
        /// Carries the symbol and its new SearchState; the next event also names the relationship
        /// type being searched.
        /// </summary>
        event Action<RoslynSymbol, SearchState> SymbolSearchStateChanged;
        event Action<RoslynSymbol, DirectedRelationshipType, SearchState> RelatedNodeSearchStateChanged;
    }
}
