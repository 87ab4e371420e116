/*
 * Keeps an immutable snapshot of a code model together with tables that tie Roslyn symbols to
 * model nodes, Roslyn relationships to model relationships, and per-symbol search progress. Every
 * change builds a new instance through With, which carries over the tables it isn't given and
 * bumps Version, while the old instance stays as it was. Graph reads and plain node or
 * relationship edits go to the wrapped IModelState. Removals clear the matching Roslyn entries
 * before the inner state drops the node or relationship. Change events go through the ModelChanged
 * delegate of the instance a public call starts on, and that delegate is handed down through every
 * static helper, so each nested step reports to the same subscribers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using Lorvaren.SoftVis.Graphs.TypeConstrained;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.Modeling.Implementation;
using Lorvaren.SoftVis.Modeling.Shared;
using Lorvaren.Util;
using Lorvaren.Util.Immutability;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation
{
    /// <summary>
    /// An immutable state object that encapsulates:
    /// - an immutable IModelState object that contains solution elements,
    /// - two-way mappings between Roslyn symbols and model node ids,
    /// - two-way mappings between Roslyn relationships and model relationship ids.
    /// </summary>
    public sealed class RoslynModelState : IRoslynModelState
    {
        /// <summary>
        /// Holds the nodes and relationships themselves; every graph query and every plain add or
        /// update is passed to it, and mutations replace it through With.
        /// </summary>
        private readonly IModelState _modelState;

        /// <summary>
        /// Stores the full symbol for each id; TryGetRoslynSymbolByModelNodeId indexes it with no
        /// fallback, so every id in the node-to-symbol map needs an entry here.
        /// </summary>
        private readonly IImmutableDictionary<RoslynSymbolId, RoslynSymbol> _roslynSymbolIdToRoslynSymbolMap;
        /// <summary>
        /// Inverse of the next map: AddOrUpdateRoslynSymbol and RemoveSymbol always change both
        /// together, and remapping first removes any old pair on either side, so a symbol maps to a
        /// node exactly when that node maps back to it.
        /// </summary>
        private readonly IImmutableDictionary<RoslynSymbolId, ModelNodeId> _roslynSymbolIdToModelNodeIdMap;
        private readonly IImmutableDictionary<ModelNodeId, RoslynSymbolId> _modelNodeIdToRoslynSymbolIdMap;

        /// <summary>
        /// Every Roslyn relationship currently mapped, by its own id; RemoveRoslynRelationship
        /// starts from here and throws if the other tables lack matching entries.
        /// </summary>
        private readonly IImmutableDictionary<RoslynRelationshipId, RoslynRelationship> _roslynRelationshipIdToRoslynRelationshipMap;
        /// <summary>
        /// Several Roslyn relationships can share one normalized id and so one model relationship;
        /// the entry is kept until the last of them is removed.
        /// </summary>
        private readonly IImmutableDictionary<NormalizedRoslynRelationshipId, ModelRelationshipId> _normalizedRoslynRelationshipIdToModelRelationshipIdMap;
        /// <summary>
        /// The Roslyn relationships backing each model relationship; in RemoveRoslynRelationship
        /// the size of this set decides whether the normalized entry goes too.
        /// </summary>
        private readonly IImmutableDictionary<ModelRelationshipId, IImmutableSet<RoslynRelationshipId>> _modelRelationshipIdToRoslynRelationshipIdsMap;
        /// <summary>
        /// Index read by TryGetRoslynRelationshipsByDiscoveringModelNodeId: ids are added under the
        /// relationship's base symbol and removed under its source and target symbols.
        /// </summary>
        private readonly IImmutableDictionary<RoslynSymbolId, IImmutableSet<RoslynRelationshipId>> _roslynSymbolIdToRoslynRelationshipIdsMap;

        /// <summary>
        /// Search progress per symbol; a missing entry reads as SearchState.Idle.
        /// </summary>
        private readonly IImmutableDictionary<RoslynSymbolId, SearchState> _roslynSymbolIdToSearchStateMap;
        /// <summary>
        /// Search progress per symbol and relationship direction, read the same way, with Idle for
        /// a missing entry.
        /// </summary>
        private readonly IImmutableDictionary<RoslynSymbolNeighborhood, SearchState> _roslynSymbolNeighborhoodToSearchStateMap;

        /// <summary>
        /// Instances made by With start with no handlers of their own, so subscribers see only
        /// changes made through the instance they subscribed to; the static helpers take this
        /// delegate as a parameter to keep reporting to it across nested steps.
        /// </summary>
        public event Action<ModelItemEventBase> ModelChanged;

        /// <summary>
        /// Starts at 0 in Empty and grows by one on each With call, so one public call that chains
        /// several steps can raise it by more than one; calls that change nothing return the same
        /// instance and keep it.
        /// </summary>
        public long Version { get; }

        /// <summary>
        /// Takes every table as given with no checks; only Empty and With call it, which is how the
        /// tables are kept in step.
        /// </summary>
        private RoslynModelState(long version,
            IModelState modelState,
            IImmutableDictionary<RoslynSymbolId, RoslynSymbol> roslynSymbolIdToRoslynSymbolMap,
            IImmutableDictionary<RoslynSymbolId, ModelNodeId> roslynSymbolIdToModelNodeIdMap,
            IImmutableDictionary<ModelNodeId, RoslynSymbolId> modelNodeIdToRoslynSymbolIdMap,
            IImmutableDictionary<RoslynRelationshipId, RoslynRelationship> roslynRelationshipIdToRoslynRelationshipMap,
            IImmutableDictionary<NormalizedRoslynRelationshipId, ModelRelationshipId> normalizedRoslynRelationshipIdToModelRelationshipIdMap,
            IImmutableDictionary<ModelRelationshipId, IImmutableSet<RoslynRelationshipId>> modelRelationshipIdToRoslynRelationshipIdsMap,
            IImmutableDictionary<RoslynSymbolId, IImmutableSet<RoslynRelationshipId>> roslynSymbolIdToRoslynRelationshipIdsMap,
            IImmutableDictionary<RoslynSymbolId, SearchState> roslynSymbolIdToSearchStateMap,
            IImmutableDictionary<RoslynSymbolNeighborhood, SearchState> roslynSymbolNeighborhoodToSearchStateMap)
        {
            Version = version;
            _modelState = modelState;
            _roslynSymbolIdToRoslynSymbolMap = roslynSymbolIdToRoslynSymbolMap;
            _roslynSymbolIdToModelNodeIdMap = roslynSymbolIdToModelNodeIdMap;
            _modelNodeIdToRoslynSymbolIdMap = modelNodeIdToRoslynSymbolIdMap;
            _roslynRelationshipIdToRoslynRelationshipMap = roslynRelationshipIdToRoslynRelationshipMap;
            _normalizedRoslynRelationshipIdToModelRelationshipIdMap = normalizedRoslynRelationshipIdToModelRelationshipIdMap;
            _modelRelationshipIdToRoslynRelationshipIdsMap = modelRelationshipIdToRoslynRelationshipIdsMap;
            _roslynSymbolIdToRoslynRelationshipIdsMap = roslynSymbolIdToRoslynRelationshipIdsMap;
            _roslynSymbolIdToSearchStateMap = roslynSymbolIdToSearchStateMap;
            _roslynSymbolNeighborhoodToSearchStateMap = roslynSymbolNeighborhoodToSearchStateMap;
        }

        /// <summary>
        /// Starts at version 0 with all tables empty; the constraint provider is only passed on to
        /// the inner ModelState.
        /// </summary>
        public static IRoslynModelState Empty(IGraphConstraintProvider graphConstraintProvider = null)
        {
            return new RoslynModelState(
                0,
                ModelState.Empty(graphConstraintProvider),
                ImmutableDictionary<RoslynSymbolId, RoslynSymbol>.Empty,
                ImmutableDictionary<RoslynSymbolId, ModelNodeId>.Empty,
                ImmutableDictionary<ModelNodeId, RoslynSymbolId>.Empty,
                ImmutableDictionary<RoslynRelationshipId, RoslynRelationship>.Empty,
                ImmutableDictionary<NormalizedRoslynRelationshipId, ModelRelationshipId>.Empty,
                ImmutableDictionary<ModelRelationshipId, IImmutableSet<RoslynRelationshipId>>.Empty,
                ImmutableDictionary<RoslynSymbolId, IImmutableSet<RoslynRelationshipId>>.Empty,
                ImmutableDictionary<RoslynSymbolId, SearchState>.Empty,
                ImmutableDictionary<RoslynSymbolNeighborhood, SearchState>.Empty);
        }

        /// <summary>
        /// A null argument means keep the current table, so With cannot set a field to null;
        /// RemoveRoslynRelationship uses this to leave the normalized map as it is. Each call
        /// yields a new object whose Version is one higher than this one's.
        /// </summary>
        private RoslynModelState With(IModelState modelState = null,
            IImmutableDictionary<RoslynSymbolId, RoslynSymbol> symbolIdToSymbolMap = null,
            IImmutableDictionary<RoslynSymbolId, ModelNodeId> symbolIdToModelNodeIdMap = null,
            IImmutableDictionary<ModelNodeId, RoslynSymbolId> modelNodeIdToSymbolIdMap = null,
            IImmutableDictionary<RoslynRelationshipId, RoslynRelationship> roslynRelationshipIdToRoslynRelationshipMap = null,
            IImmutableDictionary<NormalizedRoslynRelationshipId, ModelRelationshipId> normalizedRoslynRelationshipIdToModelRelationshipIdMap = null,
            IImmutableDictionary<ModelRelationshipId, IImmutableSet<RoslynRelationshipId>> modelRelationshipIdToRoslynRelationshipIdsMap = null,
            IImmutableDictionary<RoslynSymbolId, IImmutableSet<RoslynRelationshipId>> roslynSymbolIdToRoslynRelationshipIdsMap = null,
            IImmutableDictionary<RoslynSymbolId, SearchState> roslynSymbolIdToSearchStateMap = null,
            IImmutableDictionary<RoslynSymbolNeighborhood, SearchState> roslynSymbolNeighborhoodToSearchStateMap = null)
        {
            return new RoslynModelState(
                Version + 1,
                modelState ?? _modelState,
                symbolIdToSymbolMap ?? _roslynSymbolIdToRoslynSymbolMap,
                symbolIdToModelNodeIdMap ?? _roslynSymbolIdToModelNodeIdMap,
                modelNodeIdToSymbolIdMap ?? _modelNodeIdToRoslynSymbolIdMap,
                roslynRelationshipIdToRoslynRelationshipMap ?? _roslynRelationshipIdToRoslynRelationshipMap,
                normalizedRoslynRelationshipIdToModelRelationshipIdMap ?? _normalizedRoslynRelationshipIdToModelRelationshipIdMap,
                modelRelationshipIdToRoslynRelationshipIdsMap ?? _modelRelationshipIdToRoslynRelationshipIdsMap,
                roslynSymbolIdToRoslynRelationshipIdsMap ?? _roslynSymbolIdToRoslynRelationshipIdsMap,
                roslynSymbolIdToSearchStateMap ?? _roslynSymbolIdToSearchStateMap,
                roslynSymbolNeighborhoodToSearchStateMap ?? _roslynSymbolNeighborhoodToSearchStateMap
                );
        }

        /// <summary>
        /// For example, version 3 with five nodes and two relationships prints Model(v3, n=5, r=2);
        /// both counts come from the inner state.
        /// </summary>
        public override string ToString()
            => $"Model(v{Version}, n={NodeCount}, r={RelationshipCount})";

        #region IRoslynModelState

        /// <summary>
        /// Passing null clears the node's symbol mapping; if the node has none, the call returns
        /// this same instance with no event and no version change.
        /// </summary>
        public IRoslynModelState SetRoslynSymbol(ModelNodeId modelNodeId, RoslynSymbol roslynSymbol)
        {
            // Only named type symbols are checked, and the throw comes before any table changes,
            // so the current state is left as it was.
            if (roslynSymbol?.NativeSymbol is INamedTypeSymbol namedTypeSymbol && !namedTypeSymbol.IsNormalized())
            {
                throw new InvalidOperationException($"Symbol {namedTypeSymbol.ToDisplayString()} cannot be added to the model because it is not normalized. (Meaning that it is a constructed type but all of its type arguments are type parameters.)");
            }

            // The current ModelChanged delegate is handed down, so every removal and set step in
            // the chain reports to this instance's subscribers.
            return roslynSymbol != null
                ? AddOrUpdateRoslynSymbol(this, ModelChanged, modelNodeId, roslynSymbol)
                : _modelNodeIdToRoslynSymbolIdMap.TryGetValue(modelNodeId, out var symbolId)
                    ? RemoveSymbol(this, ModelChanged, modelNodeId, symbolId)
                    : this;
        }

        /// <summary>
        /// A node holds one symbol and a symbol one node: remapping a node to a different symbol
        /// drops its old symbol id from the symbol maps, and a symbol set on another node leaves
        /// the node that had it without a symbol.
        /// </summary>
        private static RoslynModelState AddOrUpdateRoslynSymbol(RoslynModelState roslynBasedModelState, Action<ModelItemEventBase> modelChangedCallback, ModelNodeId modelNodeId, RoslynSymbol roslynSymbol)
        {
            var symbolId = roslynSymbol.Id;
            // Example: node A holds S1 and node B holds S2. Setting S2 on A first removes A–S1,
            // then removes B–S2, then writes A–S2, raising two removed events and one set event
            // and raising Version by three.
            if (roslynBasedModelState._modelNodeIdToRoslynSymbolIdMap.TryGetValue(modelNodeId, out var oldSymbolId) && oldSymbolId != symbolId)
                roslynBasedModelState = RemoveSymbol(roslynBasedModelState, modelChangedCallback, modelNodeId, oldSymbolId);
            if (roslynBasedModelState._roslynSymbolIdToModelNodeIdMap.TryGetValue(symbolId, out var oldModelNodeId) && oldModelNodeId != modelNodeId)
                roslynBasedModelState = RemoveSymbol(roslynBasedModelState, modelChangedCallback, oldModelNodeId, symbolId);

            // Setting a pair that is already stored still writes the maps, bumps Version and
            // raises the set event; nothing here compares against the existing pair.
            var newModelState = roslynBasedModelState.With(
                symbolIdToSymbolMap: roslynBasedModelState._roslynSymbolIdToRoslynSymbolMap.SetItem(symbolId, roslynSymbol),
                symbolIdToModelNodeIdMap: roslynBasedModelState._roslynSymbolIdToModelNodeIdMap.SetItem(symbolId, modelNodeId),
                modelNodeIdToSymbolIdMap: roslynBasedModelState._modelNodeIdToRoslynSymbolIdMap.SetItem(modelNodeId, symbolId));

            // Raised after the new state is built, so a throwing handler ends the call and the
            // caller never receives the new state.
            modelChangedCallback?.Invoke(new RoslynSymbolSetForModelNodeEvent(modelNodeId, roslynSymbol));

            return newModelState;
        }

        /// <summary>
        /// Clears one symbol–node pair from all three symbol maps; removing an absent key from an
        /// immutable dictionary is not an error, so a pair present in only some maps is still
        /// cleared. Relationship and search-state tables are not touched.
        /// </summary>
        private static RoslynModelState RemoveSymbol(RoslynModelState roslynBasedModelState, Action<ModelItemEventBase> modelChangedCallback, ModelNodeId modelNodeId, RoslynSymbolId roslynSymbolId)
        {
            var newModelState = roslynBasedModelState.With(
                symbolIdToSymbolMap: roslynBasedModelState._roslynSymbolIdToRoslynSymbolMap.Remove(roslynSymbolId),
                symbolIdToModelNodeIdMap: roslynBasedModelState._roslynSymbolIdToModelNodeIdMap.Remove(roslynSymbolId),
                modelNodeIdToSymbolIdMap: roslynBasedModelState._modelNodeIdToRoslynSymbolIdMap.Remove(modelNodeId));

            // Raised for every removal, including those made as part of a remap or a node removal,
            // so subscribers see each step.
            modelChangedCallback?.Invoke(new RoslynSymbolRemovedFromModelNodeEvent(modelNodeId));
            return newModelState;
        }

        /// <summary>
        /// Unlike the symbol and search-state setters, this raises no ModelChanged event.
        /// </summary>
        public IRoslynModelState AddOrUpdateRoslynRelationship(ModelRelationshipId relationshipId, RoslynRelationship roslynRelationship)
            => AddOrUpdateRoslynRelationship(this, relationshipId, roslynRelationship);

        private static RoslynModelState AddOrUpdateRoslynRelationship(RoslynModelState roslynBasedModelState, ModelRelationshipId relationshipId, RoslynRelationship roslynRelationship)
        {
            var roslynRelationshipId = roslynRelationship.Id;

            // SetItem overwrites the normalized entry, so the last model relationship id given for
            // a normalized id wins.
            return roslynBasedModelState.With(
                roslynRelationshipIdToRoslynRelationshipMap: roslynBasedModelState._roslynRelationshipIdToRoslynRelationshipMap.SetItem(roslynRelationshipId, roslynRelationship),
                normalizedRoslynRelationshipIdToModelRelationshipIdMap: roslynBasedModelState._normalizedRoslynRelationshipIdToModelRelationshipIdMap.SetItem(roslynRelationship.NormalizedId, relationshipId),
                modelRelationshipIdToRoslynRelationshipIdsMap: roslynBasedModelState._modelRelationshipIdToRoslynRelationshipIdsMap.AddToValueSet(relationshipId, roslynRelationshipId),
                roslynSymbolIdToRoslynRelationshipIdsMap: roslynBasedModelState._roslynSymbolIdToRoslynRelationshipIdsMap.AddToValueSet(roslynRelationship.BaseSymbol.Id, roslynRelationshipId)
                );
        }

        /// <summary>
        /// Looks the relationship up first so that an unknown id returns this same instance;
        /// RemoveRelationshipCore instead calls the static overload directly, which throws on a
        /// miss.
        /// </summary>
        public IRoslynModelState RemoveRoslynRelationship(RoslynRelationshipId roslynRelationshipId)
        {
            return _roslynRelationshipIdToRoslynRelationshipMap.TryGetValue(roslynRelationshipId, out var roslynRelationship)
                ? RemoveRoslynRelationship(this, roslynRelationship.Id)
                : this;
        }

        /// <summary>
        /// Expects all three tables to agree: a stored relationship without its normalized entry or
        /// its id set throws a plain Exception naming the missing key.
        /// </summary>
        private static RoslynModelState RemoveRoslynRelationship(RoslynModelState roslynBasedModelState, RoslynRelationshipId roslynRelationshipId)
        {
            if (!roslynBasedModelState._roslynRelationshipIdToRoslynRelationshipMap.TryGetValue(
                    roslynRelationshipId, out var roslynRelationship))
                throw new Exception($"RoslynRelationship not found by: {roslynRelationshipId}");

            if (!roslynBasedModelState._normalizedRoslynRelationshipIdToModelRelationshipIdMap.TryGetValue(
                    roslynRelationship.NormalizedId, out var modelRelationshipId))
                throw new Exception($"ModelRelationshipId not found by: {roslynRelationship.NormalizedId}");

            if (!roslynBasedModelState._modelRelationshipIdToRoslynRelationshipIdsMap.TryGetValue(
                    modelRelationshipId, out var roslynRelationshipIds))
                throw new Exception($"RoslynRelationshipIdSet not found by: {modelRelationshipId}");

            // When the tables agree, a count of 1 means the id being removed is the only one
            // backing this model relationship. Example: R is backed by {r1, r2}; removing r1 sees
            // 2 and keeps the normalized entry, and removing r2 afterwards sees 1 and drops it.
            var lastOne = roslynRelationshipIds.Count == 1;

            // Passing null for the normalized map keeps it through With's fallback while other ids
            // still back the model relationship; the symbol index loses the id under both end
            // symbols.
            return roslynBasedModelState.With(
                roslynRelationshipIdToRoslynRelationshipMap: roslynBasedModelState._roslynRelationshipIdToRoslynRelationshipMap.Remove(roslynRelationshipId),
                normalizedRoslynRelationshipIdToModelRelationshipIdMap: lastOne ? roslynBasedModelState._normalizedRoslynRelationshipIdToModelRelationshipIdMap.Remove(roslynRelationship.NormalizedId) : null,
                modelRelationshipIdToRoslynRelationshipIdsMap: roslynBasedModelState._modelRelationshipIdToRoslynRelationshipIdsMap.RemoveFromValueSet(modelRelationshipId, roslynRelationshipId),
                roslynSymbolIdToRoslynRelationshipIdsMap: roslynBasedModelState._roslynSymbolIdToRoslynRelationshipIdsMap
                    .RemoveFromValueSet(roslynRelationship.SourceSymbol.Id, roslynRelationshipId)
                    .RemoveFromValueSet(roslynRelationship.TargetSymbol.Id, roslynRelationshipId)
            );
        }

        /// <summary>
        /// Stores search progress for one symbol; the model node id is not stored, only placed in
        /// the raised event.
        /// </summary>
        public IRoslynModelState SetRoslynSymbolSearchState(RoslynSymbolId roslynSymbolId, SearchState searchState, ModelNodeId associatedModelNodeId)
            => SetRoslynSymbolSearchState(this, ModelChanged, roslynSymbolId, searchState, associatedModelNodeId);

        private static RoslynModelState SetRoslynSymbolSearchState(RoslynModelState roslynBasedModelState, Action<ModelItemEventBase> modelChangedCallback, RoslynSymbolId roslynSymbolId, SearchState searchState, ModelNodeId associatedModelNodeId)
        {
            // An unchanged value returns the same instance with no event and no version bump. A
            // missing entry is always written, even for Idle, although readers already treat a
            // missing entry as Idle, so the first Idle write still raises an event.
            if (roslynBasedModelState._roslynSymbolIdToSearchStateMap.TryGetValue(roslynSymbolId, out var value)
                && value == searchState)
            {
                return roslynBasedModelState;
            }

            var newState = roslynBasedModelState.With(
                roslynSymbolIdToSearchStateMap: roslynBasedModelState._roslynSymbolIdToSearchStateMap.SetItem(roslynSymbolId, searchState));

            modelChangedCallback?.Invoke(new RoslynSymbolSearchStateChangedEvent(roslynSymbolId, searchState, associatedModelNodeId));
            return newState;
        }

        public IRoslynModelState SetRelatedSymbolSearchState(RoslynSymbolId roslynSymbolId, DirectedRelationshipType directedRelationshipType, SearchState searchState, ModelNodeId associatedModelNodeId)
            => SetRelatedSymbolSearchState(this, ModelChanged, roslynSymbolId, directedRelationshipType, searchState, associatedModelNodeId);

        private static RoslynModelState SetRelatedSymbolSearchState(RoslynModelState roslynBasedModelState, Action<ModelItemEventBase> modelChangedCallback, RoslynSymbolId roslynSymbolId, DirectedRelationshipType directedRelationshipType, SearchState searchState, ModelNodeId associatedModelNodeId)
        {
            // Each direction of a symbol tracks its own progress; a lookup finds an earlier entry
            // only if this freshly built key equals the stored one.
            var key = new RoslynSymbolNeighborhood(roslynSymbolId, directedRelationshipType);

            // Same short cut as the per-symbol setter: an equal stored value means the same
            // instance comes back and no event is raised.
            if (roslynBasedModelState._roslynSymbolNeighborhoodToSearchStateMap.TryGetValue(key, out var value)
                && value == searchState)
            {
                return roslynBasedModelState;
            }

            var newState = roslynBasedModelState.With(
                roslynSymbolNeighborhoodToSearchStateMap: roslynBasedModelState._roslynSymbolNeighborhoodToSearchStateMap.SetItem(key, searchState));

            modelChangedCallback?.Invoke(new RelatedSymbolSearchStateChangedEvent(roslynSymbolId, directedRelationshipType, searchState, associatedModelNodeId));
            return newState;
        }

        /// <summary>
        /// Reads only the symbol-to-node map; a symbol with no node gives Nothing.
        /// </summary>
        public Maybe<ModelNodeId> TryGetModelNodeIdByRoslynSymbolId(RoslynSymbolId roslynSymbolId)
                 => _roslynSymbolIdToModelNodeIdMap.TryGetValue(roslynSymbolId, out var modelNodeId)
                ? modelNodeId.ToMaybe()
                : Maybe<ModelNodeId>.Nothing;

        /// <summary>
        /// Two-step read: node to symbol id, then the symbol itself through the indexer, which
        /// relies on the two maps being kept in step.
        /// </summary>
        public Maybe<RoslynSymbol> TryGetRoslynSymbolByModelNodeId(ModelNodeId modelNodeId)
            => _modelNodeIdToRoslynSymbolIdMap.TryGetValue(modelNodeId, out var symbolId)
                ? _roslynSymbolIdToRoslynSymbolMap[symbolId].ToMaybe()
                : Maybe<RoslynSymbol>.Nothing;

        /// <summary>
        /// Goes through the normalized id, so every Roslyn relationship sharing that normalized id
        /// resolves to the same model relationship; Nothing if either lookup misses.
        /// </summary>
        public Maybe<ModelRelationshipId> TryGetModelRelationshipIdByRoslynRelationshipId(RoslynRelationshipId roslynRelationshipId)
        {
            return _roslynRelationshipIdToRoslynRelationshipMap.TryGetValue(roslynRelationshipId, out var roslynRelationship) &&
                   _normalizedRoslynRelationshipIdToModelRelationshipIdMap.TryGetValue(roslynRelationship.NormalizedId, out var modelRelationshipId)
                ? modelRelationshipId.ToMaybe()
                : Maybe<ModelRelationshipId>.Nothing;
        }

        public Maybe<ModelRelationshipId> TryGetModelRelationshipIdByNormalizedRoslynRelationshipId(NormalizedRoslynRelationshipId normalizedRoslynRelationshipId)
            => _normalizedRoslynRelationshipIdToModelRelationshipIdMap.TryGetValue(normalizedRoslynRelationshipId, out var modelRelationshipId)
                ? modelRelationshipId.ToMaybe()
                : Maybe<ModelRelationshipId>.Nothing;

        /// <summary>
        /// Yields each Roslyn relationship backing the model relationship, or an empty sequence for
        /// an unknown id.
        /// </summary>
        public IEnumerable<RoslynRelationship> TryGetRoslynRelationshipsByModelRelationshipId(ModelRelationshipId relationshipId)
            => _modelRelationshipIdToRoslynRelationshipIdsMap.TryGetValue(relationshipId, out var roslynRelationshipIds)
                ? ResolveRoslynRelationshipsById(roslynRelationshipIds)
                : Enumerable.Empty<RoslynRelationship>();

        /// <summary>
        /// Node to symbol, then the relationships indexed under that symbol; a miss in either step
        /// gives an empty sequence.
        /// </summary>
        public IEnumerable<RoslynRelationship> TryGetRoslynRelationshipsByDiscoveringModelNodeId(ModelNodeId modelNodeId)
            => _modelNodeIdToRoslynSymbolIdMap.TryGetValue(modelNodeId, out var roslynSymbolId) &&
               _roslynSymbolIdToRoslynRelationshipIdsMap.TryGetValue(roslynSymbolId, out var roslynRelationshipIds)
                ? ResolveRoslynRelationshipsById(roslynRelationshipIds)
                : Enumerable.Empty<RoslynRelationship>();

        /// <summary>
        /// A lazy Select over this instance's immutable tables, so enumerating it later still
        /// reflects this snapshot; the indexer throws if an id in the set has no stored
        /// relationship.
        /// </summary>
        private IEnumerable<RoslynRelationship> ResolveRoslynRelationshipsById(IImmutableSet<RoslynRelationshipId> roslynRelationshipIds)
            => roslynRelationshipIds.Select(i => _roslynRelationshipIdToRoslynRelationshipMap[i]);

        /// <summary>
        /// Idle covers both a node with no symbol and a symbol with no stored state.
        /// </summary>
        public SearchState GetRoslynSymbolSearchState(ModelNodeId modelNodeId)
        {
            // The is var pattern always matches; it only binds symbol so that one expression can
            // test HasValue and then read Value.
            return TryGetRoslynSymbolByModelNodeId(modelNodeId) is var symbol && !symbol.HasValue
                ? SearchState.Idle
                : _roslynSymbolIdToSearchStateMap.TryGetValue(symbol.Value.Id, out var searchState)
                    ? searchState
                    : SearchState.Idle;
        }

        /// <summary>
        /// Builds the same neighborhood key as SetRelatedSymbolSearchState, from the node's symbol
        /// id.
        /// </summary>
        public SearchState GetRelatedSymbolSearchState(ModelNodeId modelNodeId, DirectedRelationshipType directedRelationshipType)
        {
            return TryGetRoslynSymbolByModelNodeId(modelNodeId) is var symbol && !symbol.HasValue
                ? SearchState.Idle
                : _roslynSymbolNeighborhoodToSearchStateMap.TryGetValue(new RoslynSymbolNeighborhood(symbol.Value.Id, directedRelationshipType), out var searchState)
                    ? searchState
                    : SearchState.Idle;
        }
        #endregion

        #region IModelState delegate
        /// <summary>
        /// These read-only members pass straight to the wrapped state.
        /// </summary>
        public IEnumerable<IModelNode> Nodes => _modelState.Nodes;
        public IEnumerable<IModelRelationship> Relationships => _modelState.Relationships;

        public int NodeCount => _modelState.NodeCount;
        public int RelationshipCount => _modelState.RelationshipCount;
        public bool IsEmpty => _modelState.IsEmpty;

        /// <summary>
        /// Instance entry point for the plain add and update calls, binding this instance's
        /// ModelChanged delegate.
        /// </summary>
        private IRoslynModelState DelegateMutator(System.Func<IModelState, IModelState> modelStateMutatorFunc)
            => DelegateMutatorCore(this, ModelChanged, modelStateMutatorFunc);

        /// <summary>
        /// Lets the inner state's own change events reach this wrapper's subscribers: the callback
        /// is attached to the inner state only for the length of one mutation.
        /// </summary>
        private static RoslynModelState DelegateMutatorCore(RoslynModelState currentState, Action<ModelItemEventBase> modelChangedCallback, System.Func<IModelState, IModelState> stateMutator)
        {
            // The cast to IModelStateChangeEventsProvider is attempted only when there is a
            // callback, so with no subscribers the inner state need not provide events.
            if (modelChangedCallback != null)
                ((IModelStateChangeEventsProvider)currentState._modelState).ModelChanged += modelChangedCallback;

            // The handler is detached from this inner state even if the mutator throws.
            IModelState newInnerState;
            try
            {
                newInnerState = stateMutator(currentState._modelState);
            }
            finally
            {
                if (modelChangedCallback != null)
                    ((IModelStateChangeEventsProvider)currentState._modelState).ModelChanged -= modelChangedCallback;
            }

            // Wraps the inner result in a new instance, adding one to Version even if the mutator
            // returned its input unchanged.
            return currentState.With(modelState: newInnerState);
        }

        /// <summary>
        /// The declared return type is IModelState, but the object returned is a RoslynModelState
        /// that carries the Roslyn tables forward.
        /// </summary>
        public IModelState AddNode(IModelNode newNode, ModelNodeId? parentNodeId = null)
            => DelegateMutator(i => i.AddNode(newNode, parentNodeId));

        public IModelState UpdateNode(IModelNode updatedNode)
            => DelegateMutator(i => i.UpdateNode(updatedNode));

        /// <summary>
        /// Routed through RemoveNodeCore rather than DelegateMutator so that the Roslyn mappings
        /// are cleared first.
        /// </summary>
        public IModelState RemoveNode(ModelNodeId nodeId)
            => RemoveNodeCore(this, ModelChanged, nodeId);

        /// <summary>
        /// Order matters: the node's symbol mapping is dropped, then every relationship touching
        /// the node goes through RemoveRelationshipCore so its Roslyn entries are cleared, and only
        /// then does the inner state remove the node. The relationship sequence is obtained once,
        /// before the loop starts, so reassigning modelState inside the loop does not change which
        /// relationships are visited.
        /// </summary>
        private static RoslynModelState RemoveNodeCore(RoslynModelState modelState, Action<ModelItemEventBase> modelChangedCallback, ModelNodeId nodeId)
        {
            // An unknown node returns the same instance, with no events and no version change.
            if (!modelState.ContainsNode(nodeId))
                return modelState;

            // Removing symbol from model-to-symbol-mapping.
            modelState = modelState._modelNodeIdToRoslynSymbolIdMap.TryGetValue(nodeId, out var roslynSymbolId)
                ? RemoveSymbol(modelState, modelChangedCallback, nodeId, roslynSymbolId)
                : modelState;

            // Removing symbol's relationships from model-to-symbol-mapping.
            foreach (var relationship in modelState.GetRelationships(nodeId))
                modelState = RemoveRelationshipCore(modelState, modelChangedCallback, relationship.Id);

            // Removing model node and model relationship objects.
            // We need to delegate to the underlying state's RemoveNode since it may contain further logic (like emitting change events).
            return DelegateMutatorCore(modelState, modelChangedCallback, i => i.RemoveNode(nodeId));
        }

        public IModelState AddRelationship(IModelRelationship newRelationship)
            => DelegateMutator(i => i.AddRelationship(newRelationship));

        public IModelState UpdateRelationship(IModelRelationship updatedRelationship)
            => DelegateMutator(i => i.UpdateRelationship(updatedRelationship));

        /// <summary>
        /// Routed through RemoveRelationshipCore so the Roslyn relationships backing it are removed
        /// before the inner state drops it.
        /// </summary>
        public IModelState RemoveRelationship(ModelRelationshipId relationshipId)
            => RemoveRelationshipCore(this, ModelChanged, relationshipId);

        /// <summary>
        /// An unknown id returns the same instance. The Roslyn removals raise no events; only the
        /// inner RemoveRelationship can raise them, through the attached callback.
        /// </summary>
        private static RoslynModelState RemoveRelationshipCore(RoslynModelState modelState, Action<ModelItemEventBase> modelChangedCallback, ModelRelationshipId relationshipId)
        {
            if (!modelState.ContainsRelationship(relationshipId))
                return modelState;

            // Aggregate removes each backing Roslyn relationship in turn; the id set was read
            // before the loop and is immutable, so the removals do not change what is being
            // enumerated.
            modelState =
                modelState._modelRelationshipIdToRoslynRelationshipIdsMap.TryGetValue(relationshipId, out var roslynRelationshipIds)
                    ? roslynRelationshipIds.Aggregate(modelState, RemoveRoslynRelationship)
                    : modelState;

            // We need to delegate to the underlying state's RemoveRelationship since it may contain further logic (like
            // emitting change events or adjusting graph edges).
            return DelegateMutatorCore(modelState, modelChangedCallback, i => i.RemoveRelationship(relationshipId));
        }

        /// <summary>
        /// Removes nodes one by one through RemoveNodeCore, walking this instance's node list; a
        /// node already gone when its turn comes is skipped by the ContainsNode check, and an empty
        /// model returns this same instance.
        /// </summary>
        public IModelState Clear()
            => Nodes.Aggregate(this, (currentState, node) => RemoveNodeCore(currentState, ModelChanged, node.Id));
        #endregion

        #region IGraph members delegate

        /// <summary>
        /// Graph queries read only the inner state; none of them consult the Roslyn tables.
        /// </summary>
        public bool ContainsNode(ModelNodeId nodeId)
            => _modelState.ContainsNode(nodeId);

        public bool ContainsRelationship(ModelRelationshipId relationshipId)
            => _modelState.ContainsRelationship(relationshipId);

        public IModelNode GetNode(ModelNodeId nodeId)
            => _modelState.GetNode(nodeId);

        public Maybe<IModelNode> TryGetNode(ModelNodeId nodeId)
            => _modelState.TryGetNode(nodeId);

        public Maybe<IModelNode> TryGetNodeByPayload(object payload)
            => _modelState.TryGetNodeByPayload(payload);

        public IModelRelationship GetRelationship(ModelRelationshipId relationshipId)
            => _modelState.GetRelationship(relationshipId);

        public Maybe<IModelRelationship> TryGetRelationship(ModelRelationshipId relationshipId)
            => _modelState.TryGetRelationship(relationshipId);

        public Maybe<IModelRelationship> TryGetRelationshipByPayload(object payload)
            => _modelState.TryGetRelationshipByPayload(payload);

        public IEnumerable<IModelRelationship> GetRelationships(ModelNodeId nodeId)
            => _modelState.GetRelationships(nodeId);

        /// <summary>
        /// Arguments are passed through unchanged; what a null direction or recursive search
        /// returns is decided by the inner state.
        /// </summary>
        public IEnumerable<IModelNode> GetRelatedNodes(ModelNodeId nodeId,
            DirectedRelationshipType? directedRelationshipType = null, bool recursive = false)
            => _modelState.GetRelatedNodes(nodeId, directedRelationshipType, recursive);

        #endregion
    }
}
