using Lorvaren.SoftVis.Graphs;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    /// <summary>
    /// Holds the current Roslyn model state and replaces it on each change.
    /// </summary>
    public interface IRoslynModelEntity : IModelEntity
    {
        IRoslynModelState CurrentState { get; }

        /// <summary>
        /// Adds a node for the symbol, or updates the node that has the symbol's id.
        /// </summary>
        Maybe<ModelNodeId> TryAddOrUpdateRoslynSymbol(RoslynSymbol roslynSymbol);
        bool TryRemoveRoslynSymbol(RoslynSymbolId roslynSymbolId);

        /// <summary>
        /// Adds the relationship between the nodes of its two symbols, as discovered from the symbol at the other end
        /// than the discovery direction. Nothing, if either symbol has no node or the model does not allow it.
        /// </summary>
        Maybe<ModelRelationshipId> TryAddOrUpdateRoslynRelationship(RoslynRelationship roslynRelationship, EdgeDirection discoveryDirection);
        bool TryRemoveRoslynRelationship(RoslynRelationshipId roslynRelationshipId, EdgeDirection discoveryDirection);

        void SetRoslynSymbolSearchState(RoslynSymbolId roslynSymbolId, SearchState searchState, ModelNodeId associatedModelNodeId);
        void SetRelatedSymbolSearchState(RoslynSymbolId roslynSymbolId, DirectedRelationshipType directedRelationshipType,
            SearchState searchState, ModelNodeId associatedModelNodeId);
    }
}
