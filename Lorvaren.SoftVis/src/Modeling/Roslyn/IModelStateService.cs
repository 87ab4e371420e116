/*
 * Declares the stored model: read-only views of symbol ids, symbols and relationships, operations
 * to add, update and remove them, and queries by id. Relationships are stored as id-to-id pairs,
 * not by symbol object. Events report each change; add and remove events also pass an int.
 */
using System;
using System.Collections.Generic;

namespace Lorvaren.SoftVis.Modeling.Roslyn
{
    /// <summary>
    /// Defines the model stored by a model service.
    /// </summary>
    /// <remarks>
    /// Domain term: Model
    /// </remarks>
    public interface IModelStateService
    {
        IReadOnlyCollection<RoslynSymbolId> SymbolIds { get; }
        IReadOnlyCollection<RoslynSymbol> Symbols { get; }
        IReadOnlyCollection<RoslynSymbolIdRelationship> Relationships { get; }

        void AddOrUpdateSymbol(RoslynSymbol symbol);

        /// <summary>
        /// Beside the relationship, the caller supplies the id of the symbol whose discovery
        /// produced it.
        /// </summary>
        void AddRelationship(RoslynSymbolIdRelationship symbolIdRelationship,
            RoslynSymbolId discoveringSymbolId);

        void RemoveSymbol(RoslynSymbol symbol);
        void RemoveRelationship(RoslynSymbolIdRelationship symbolIdRelationship);

        bool ContainsSymbolId(RoslynSymbolId symbolId);
        RoslynSymbol GetSymbolById(RoslynSymbolId symbolId);
        /// <summary>
        /// Both filters are optional: no relationship type and a non-recursive search are the
        /// defaults.
        /// </summary>
        IReadOnlyCollection<RoslynSymbol> GetRelatedSymbols(RoslynSymbolId roslynSymbolId,
            DirectedRelationshipType? directedRelationshipType = null, bool isRecursive = false);
        IReadOnlyCollection<RoslynSymbolRelationship> GetSymbolRelationships(RoslynSymbolId baseSymbolId,
            DirectedRelationshipType? directedRelationshipType = null);

        (int, int) GetModelItemCounts();
        
        /// <summary>
        /// SymbolUpdated passes only the symbol, while the add and remove events pair the item with
        /// an int.
        /// </summary>
        event Action<RoslynSymbol, int> SymbolAdded;
        event Action<RoslynSymbol> SymbolUpdated;
        event Action<RoslynSymbol, int> SymbolRemoved;
        event Action<RoslynSymbolIdRelationship, int> RelationshipAdded;
        event Action<RoslynSymbolIdRelationship, int> RelationshipRemoved;
    }
}
