/*
 * Keeps the whole model in one immutable state object and replaces it on every change. Each
 * mutator takes the same lock, reads CurrentState, derives a new state through the state's own
 * methods and assigns it back. Reads of CurrentState take no lock, so they see whichever complete
 * state was last assigned. Symbols must be added as nodes before relationships between them,
 * because a relationship whose end symbols have no model node is refused.
 */
using System.Linq;
using Lorvaren.SoftVis.Graphs;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.Modeling.Implementation;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// Holds the Roslyn model. Each change builds a new immutable state under a lock, so finders running in parallel
    /// can change it.
    /// </summary>
    public sealed class RoslynModelEntity : IRoslynModelEntity
    {
        /// <summary>
        /// Guards each read-derive-assign of CurrentState; without it two callers could derive from
        /// the same old state, and the later assignment would drop the other's change.
        /// </summary>
        private readonly object _lockObject = new object();

        public IRoslynModelState CurrentState { get; private set; }

        public RoslynModelEntity(IModelStateFactory modelStateFactory)
        {
            // The factory's state is cast, so it must actually be an IRoslynModelState or
            // construction throws InvalidCastException.
            CurrentState = (IRoslynModelState)modelStateFactory.Create();
        }

        public void Clear()
        {
            lock (_lockObject)
                CurrentState = (IRoslynModelState)CurrentState.Clear();
        }

        public Maybe<ModelNodeId> TryAddOrUpdateRoslynSymbol(RoslynSymbol roslynSymbol)
        {
            lock (_lockObject)
            {
                // Reusing the node id of a symbol already seen keeps one node per symbol id, so
                // relationships pointing at that node stay attached across updates; only a first
                // sighting gets a fresh id.
                var existingModelNodeId = CurrentState.TryGetModelNodeIdByRoslynSymbolId(roslynSymbol.Id);
                var modelNodeId = existingModelNodeId.HasValue ? existingModelNodeId.Value : ModelNodeId.Create();
                var modelNode = new ModelNode(modelNodeId, roslynSymbol.GetName(), roslynSymbol.NativeSymbol.GetStereotype(), roslynSymbol);

                var modelState = existingModelNodeId.HasValue ? CurrentState.UpdateNode(modelNode) : CurrentState.AddNode(modelNode);
                // If the derived state does not hold the node, CurrentState is left untouched and
                // the caller gets Nothing.
                if (!modelState.ContainsNode(modelNodeId))
                    return Maybe<ModelNodeId>.Nothing;

                // The symbol is linked to the node only after the node exists, which is what lets
                // the lookup in the first step find the same node next time.
                CurrentState = ((IRoslynModelState)modelState).SetRoslynSymbol(modelNodeId, roslynSymbol);
                return modelNodeId.ToMaybe();
            }
        }

        public bool TryRemoveRoslynSymbol(RoslynSymbolId roslynSymbolId)
        {
            lock (_lockObject)
            {
                var modelNodeId = CurrentState.TryGetModelNodeIdByRoslynSymbolId(roslynSymbolId);
                if (!modelNodeId.HasValue)
                    return false;

                CurrentState = (IRoslynModelState)CurrentState.RemoveNode(modelNodeId.Value);
                return true;
            }
        }

        /// <summary>
        /// The rebuilt relationship reads only the arguments, so it is built before taking the lock
        /// to keep the locked section short.
        /// </summary>
        public Maybe<ModelRelationshipId> TryAddOrUpdateRoslynRelationship(RoslynRelationship roslynRelationship, EdgeDirection discoveryDirection)
        {
            // The discovering symbol becomes the relationship's base symbol, under which the model state files it.
            var discoveredRelationship = RoslynRelationship.Create(
                roslynRelationship.GetRelatedSymbol(discoveryDirection.Opposite()),
                roslynRelationship.GetRelatedSymbol(discoveryDirection),
                new DirectedRelationshipType(roslynRelationship.Stereotype, discoveryDirection),
                roslynRelationship.RelationshipSymbol);

            lock (_lockObject)
            {
                var sourceModelNodeId = CurrentState.TryGetModelNodeIdByRoslynSymbolId(discoveredRelationship.SourceSymbol.Id);
                var targetModelNodeId = CurrentState.TryGetModelNodeIdByRoslynSymbolId(discoveredRelationship.TargetSymbol.Id);
                // Both ends must already be nodes, i.e. TryAddOrUpdateRoslynSymbol must have
                // succeeded for both symbols first; otherwise nothing changes and Nothing is
                // returned.
                if (!sourceModelNodeId.HasValue || !targetModelNodeId.HasValue)
                    return Maybe<ModelRelationshipId>.Nothing;

                // Relationships that differ only in their relationship symbol are one model relationship.
                var modelRelationshipId = CurrentState.TryGetModelRelationshipIdByNormalizedRoslynRelationshipId(discoveredRelationship.NormalizedId)
                    .ToValueOrDefault(ModelRelationshipId.Create);

                // An existing model relationship is reused unchanged, so a second discovery with
                // another relationship symbol only adds its Roslyn relationship to it.
                var modelState = CurrentState.ContainsRelationship(modelRelationshipId)
                    ? CurrentState
                    : CurrentState.AddRelationship(new ModelRelationship(modelRelationshipId, sourceModelNodeId.Value, targetModelNodeId.Value,
                        discoveredRelationship.Stereotype));

                if (!modelState.ContainsRelationship(modelRelationshipId))
                    return Maybe<ModelRelationshipId>.Nothing;

                // Several Roslyn relationships can stand for one model relationship;
                // TryRemoveRoslynRelationship relies on this list to decide when the model
                // relationship goes.
                CurrentState = ((IRoslynModelState)modelState).AddOrUpdateRoslynRelationship(modelRelationshipId, discoveredRelationship);
                return modelRelationshipId.ToMaybe();
            }
        }

        /// <summary>
        /// Removes the relationship if it was last discovered from the symbol at the other end than the discovery
        /// direction, and its model relationship once no Roslyn relationship stands for it.
        /// </summary>
        public bool TryRemoveRoslynRelationship(RoslynRelationshipId roslynRelationshipId, EdgeDirection discoveryDirection)
        {
            lock (_lockObject)
            {
                var modelRelationshipId = CurrentState.TryGetModelRelationshipIdByRoslynRelationshipId(roslynRelationshipId);
                if (!modelRelationshipId.HasValue)
                    return false;

                // First throws InvalidOperationException if the relationships listed under the
                // model relationship do not include this id, so that lookup and this list must
                // agree.
                var roslynRelationship = CurrentState.TryGetRoslynRelationshipsByModelRelationshipId(modelRelationshipId.Value)
                    .First(i => i.Id == roslynRelationshipId);
                // Uses the same side choice as TryAddOrUpdateRoslynRelationship: only a removal
                // made in the direction matching the stored base symbol succeeds, so a search from
                // the other end returns false and leaves the relationship in place.
                if (roslynRelationship.BaseSymbol.Id != roslynRelationship.GetRelatedSymbol(discoveryDirection.Opposite()).Id)
                    return false;

                var modelState = CurrentState.RemoveRoslynRelationship(roslynRelationshipId);
                // The model relationship survives while any other Roslyn relationship still stands
                // for it; only the last removal drops it.
                CurrentState = modelState.TryGetRoslynRelationshipsByModelRelationshipId(modelRelationshipId.Value).Any()
                    ? modelState
                    : (IRoslynModelState)modelState.RemoveRelationship(modelRelationshipId.Value);
                return true;
            }
        }

        public void SetRoslynSymbolSearchState(RoslynSymbolId roslynSymbolId, SearchState searchState, ModelNodeId associatedModelNodeId)
        {
            // Records where the search for this symbol stands, with the model node it belongs to,
            // as a new state under the lock.
            lock (_lockObject)
                CurrentState = CurrentState.SetRoslynSymbolSearchState(roslynSymbolId, searchState, associatedModelNodeId);
        }

        public void SetRelatedSymbolSearchState(RoslynSymbolId roslynSymbolId, DirectedRelationshipType directedRelationshipType,
            SearchState searchState, ModelNodeId associatedModelNodeId)
        {
            // Like SetRoslynSymbolSearchState, but the search state is kept per symbol and
            // directed relationship type.
            lock (_lockObject)
                CurrentState = CurrentState.SetRelatedSymbolSearchState(roslynSymbolId, directedRelationshipType, searchState, associatedModelNodeId);
        }
    }
}
