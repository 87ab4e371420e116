using System.Collections.Generic;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    /// <summary>
    /// An immutable model state whose nodes stand for Roslyn symbols and whose relationships stand for Roslyn
    /// relationships, with the search states of the symbols.
    /// </summary>
    public interface IRoslynModelState : IModelState, IModelStateChangeEventsProvider
    {
        /// <summary>
        /// A null symbol unmaps the node's symbol.
        /// </summary>
        IRoslynModelState SetRoslynSymbol(ModelNodeId modelNodeId, RoslynSymbol roslynSymbol);
        IRoslynModelState AddOrUpdateRoslynRelationship(ModelRelationshipId relationshipId, RoslynRelationship roslynRelationship);
        IRoslynModelState RemoveRoslynRelationship(RoslynRelationshipId roslynRelationshipId);
        IRoslynModelState SetRoslynSymbolSearchState(RoslynSymbolId roslynSymbolId, SearchState searchState, ModelNodeId associatedModelNodeId);
        IRoslynModelState SetRelatedSymbolSearchState(RoslynSymbolId roslynSymbolId, DirectedRelationshipType directedRelationshipType,
            SearchState searchState, ModelNodeId associatedModelNodeId);

        Maybe<ModelNodeId> TryGetModelNodeIdByRoslynSymbolId(RoslynSymbolId roslynSymbolId);
        Maybe<RoslynSymbol> TryGetRoslynSymbolByModelNodeId(ModelNodeId modelNodeId);
        Maybe<ModelRelationshipId> TryGetModelRelationshipIdByRoslynRelationshipId(RoslynRelationshipId roslynRelationshipId);
        Maybe<ModelRelationshipId> TryGetModelRelationshipIdByNormalizedRoslynRelationshipId(NormalizedRoslynRelationshipId normalizedRoslynRelationshipId);
        IEnumerable<RoslynRelationship> TryGetRoslynRelationshipsByModelRelationshipId(ModelRelationshipId relationshipId);

        /// <summary>
        /// The relationships that the node's symbol discovered.
        /// </summary>
        IEnumerable<RoslynRelationship> TryGetRoslynRelationshipsByDiscoveringModelNodeId(ModelNodeId modelNodeId);

        SearchState GetRoslynSymbolSearchState(ModelNodeId modelNodeId);
        SearchState GetRelatedSymbolSearchState(ModelNodeId modelNodeId, DirectedRelationshipType directedRelationshipType);
    }
}
