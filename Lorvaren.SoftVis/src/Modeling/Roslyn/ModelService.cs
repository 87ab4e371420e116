using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Common;
using Lorvaren.SoftVis.Graphs;
using Lorvaren.SoftVis.Modeling.Roslyn.SymbolIdV1;
using Lorvaren.SoftVis.Modeling.Roslyn.SymbolIdV2;
using Lorvaren.SoftVis.VisualStudio.Integration;
using Lorvaren.Util;
using Lorvaren.Util.Collections;
using Lorvaren.Util.Logging;
using Lorvaren.Util.TaskMonitoring;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.FindSymbols;
using QuikGraph;
using static Lorvaren.SoftVis.Graphs.GraphExtensions;
using static Lorvaren.Util.TaskMonitoring.TaskMonitorHelper;

namespace Lorvaren.SoftVis.Modeling.Roslyn
{
    /// <summary>
    /// Provides a model built from roslyn symbols, their relationships and diagram shapes to display them.
    /// Provides an interface for adding, finding and removing items.
    /// Takes care of adding and removing the parents, predecessors and successors of roslyn symbols.
    /// Filters out duplicate items and relationship paths while building the model.
    /// Thread safe; any item can be added from any thread at any time.
    /// </summary>
    public sealed class ModelService
    {
        /// <summary>
        /// Lock object for the shared modifyable model in this class.
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// Contains all roslyn-symbols added to the model. Used as a store and also for fast search.
        /// </summary>
        private readonly Dictionary<RoslynSymbolId, RoslynSymbol> _symbolIdToSymbolMap
            = new Dictionary<RoslynSymbolId, RoslynSymbol>();

        /// <summary>
        /// Relationships with roslyn-symbol source/target.
        /// </summary>
        private readonly BidirectionalGraph<RoslynSymbolId, RoslynSymbolIdRelationship> _modelGraph
            = new BidirectionalGraph<RoslynSymbolId, RoslynSymbolIdRelationship>(allowParallelEdges: true);

        /// <summary>
        /// A map between relationship ids and the ids of the symbols that discovered them.
        /// A path is in the model if it has at least one discovering symbol (wich is in the model too).
        /// Used to decide when to remove a relationshipPath from the model. 
        /// </summary>
        private readonly Dictionary<RoslynRelationshipId, HashSet<RoslynSymbolId>> _relationshipIdToDiscoveringSymbolIdsMap
            = new Dictionary<RoslynRelationshipId, HashSet<RoslynSymbolId>>();

        /// <summary>
        /// A map between symbol ids and their relationshipPaths they discovered.
        /// </summary>
        private readonly Dictionary<RoslynSymbolId, HashSet<RoslynSymbolIdRelationship>>
            _symbolIdToDiscoveredRelationshipsMap
                = new Dictionary<RoslynSymbolId, HashSet<RoslynSymbolIdRelationship>>();

        private readonly Workspace _workspace;
        private readonly ITaskMonitor _taskMonitor;
        private readonly RoslynSymbolToModelTranslator _roslynSymbolToModelTranslator;
        private readonly RoslynSymbolRelationshipFinderTaskProvider _roslynSymbolRelationshipFinderTaskProvider;
        private readonly CachingRoslynSymbolRelationshipFinder _cachingRoslynSymbolRelationshipFinder;
        private readonly RoslynSymbolRelationshipFinder _roslynSymbolRelationshipFinder;
        private readonly RoslynSymbolIdFactoryV2 _roslynSymbolIdFactory;
        private readonly RoslynSymbolFactory _roslynSymbolFactory;
        private readonly RoslynSymbolFinderV1 _roslynSymbolFinderV1;
        private readonly RoslynSymbolFinderV2 _roslynSymbolFinderV2;

        /// <summary>
        /// Raised when a roslyn symbol was added to the model.
        /// </summary>
        public event Action<RoslynSymbol, int> SymbolAdded;

        /// <summary>
        /// Raised when a roslyn symbol was updated in the model.
        /// </summary>
        public event Action<RoslynSymbol> SymbolUpdated;

        /// <summary>
        /// Raised when a roslyn symbol was removed from the model.
        /// </summary>
        public event Action<RoslynSymbol, int> SymbolRemoved;

        /// <summary>
        /// Raised when a relationship was added to the model.
        /// </summary>
        public event Action<RoslynSymbolIdRelationship, int> RelationshipAdded;

        /// <summary>
        /// Raised when a relationship was removed from the model.
        /// </summary>
        public event Action<RoslynSymbolIdRelationship, int> RelationshipRemoved;

        /// <summary>
        /// Raised when the search state changed for a symbol.
        /// </summary>
        public event Action<RoslynSymbol, SearchState> SymbolSearchStateChanged;

        /// <summary>
        /// Raised when the search state changed for related symbols using the given directed relationship type.
        /// </summary>
        public event Action<RoslynSymbol, DirectedRelationshipType, SearchState> RelatedNodeSearchStateChanged;

        public IReadOnlyCollection<RoslynSymbolId> SymbolIds
        {
            // The property returns a copy made under the lock, so callers can enumerate it while
            // other threads change the model.
            get { lock (_lockObject) return _symbolIdToSymbolMap.Keys.ToList(); }
        }

        public IReadOnlyCollection<RoslynSymbol> Symbols
        {
            get { lock (_lockObject) return _symbolIdToSymbolMap.Values.ToList(); }
        }

        public IReadOnlyCollection<RoslynSymbolIdRelationship> Relationships
        {
            get { lock (_lockObject) return _modelGraph.Edges.ToList(); }
        }

        public ModelService(Workspace workspace, ITaskMonitor taskMonitor)
        {
            _workspace = workspace;
            _taskMonitor = taskMonitor;
            _roslynSymbolToModelTranslator = new RoslynSymbolToModelTranslator(isDevelopmentTime: true);
            _roslynSymbolIdFactory = new RoslynSymbolIdFactoryV2(_roslynSymbolToModelTranslator);
            _roslynSymbolFactory = new RoslynSymbolFactory(_roslynSymbolIdFactory);

            var referenceLocationFinder = new CachingAndThrottlingReferenceLocationFinder(_roslynSymbolIdFactory, taskMonitor);
            _roslynSymbolRelationshipFinder = new RoslynSymbolRelationshipFinder(_roslynSymbolToModelTranslator, referenceLocationFinder, _roslynSymbolFactory);
            _roslynSymbolRelationshipFinderTaskProvider = new RoslynSymbolRelationshipFinderTaskProvider(_roslynSymbolRelationshipFinder);
            _cachingRoslynSymbolRelationshipFinder = new CachingRoslynSymbolRelationshipFinder(_roslynSymbolRelationshipFinderTaskProvider);

            _roslynSymbolFinderV1 = new RoslynSymbolFinderV1(_roslynSymbolFactory);
            _roslynSymbolFinderV2 = new RoslynSymbolFinderV2(_roslynSymbolFactory);
        }

        /// <summary>
        /// Creates the roslyn symbol id of the given native symbol.
        /// </summary>
        /// <param name="nativeSymbol"></param>
        /// <returns></returns>
        public RoslynSymbolId CreateRoslynSymbolId(ISymbol nativeSymbol)
            => _roslynSymbolIdFactory.Create(nativeSymbol);

        public IRelationshipTypeProvider GetRelationshipTypeProvider()
            => _roslynSymbolRelationshipFinderTaskProvider;

        public RoslynSymbolToModelTranslator GetRoslynSymbolToModelTranslator()
            => _roslynSymbolToModelTranslator;

        public RoslynSymbolFactory GetRoslynSymbolFactory()
            => _roslynSymbolFactory;

        /// <summary>
        /// Adds a symbol and its containing symbol (if any) to the model.
        /// </summary>
        /// <param name="symbol"></param>
        public async Task AddOrUpdateSymbolWithParentAsync(RoslynSymbol symbol)
        {
            AddOrUpdateSymbol(symbol);

            // Only members have a containing type to add. Types and namespaces are added alone.
            if (symbol.NativeSymbol.IsMember()) // No need to add parent if there is no parent.
                await AddParentTypeAndRelationshipAsync(symbol);
        }

        /// <summary>
        /// Adds a symbol to the model.
        /// </summary>
        /// <param name="symbol"></param>
        public void AddOrUpdateSymbol(RoslynSymbol symbol)
        {
            var symbolAdded = false;
            var symbolUpdated = false;
            int symbolCount;

            lock (_lockObject)
            {
                // Ids are the model's identity. A symbol with an existing id replaces the stored
                // one instead of adding a second vertex.
                if (_symbolIdToSymbolMap.TryGetValue(symbol.Id, out var existingSymbol))
                {
                    // Adding a symbol equal to the stored one is a no-op and raises no
                    // SymbolUpdated event.
                    if (symbol == existingSymbol)
                        return;

                    // If the existing node has a project name and the new node has one too, then replace.
                    // Else keep the existing project name even if the node is being replaced.
                    symbol = existingSymbol.ProjectDisplayName != null && symbol.ProjectDisplayName == null
                        ? symbol.WithProjectName(existingSymbol.ProjectDisplayName, existingSymbol.ProjectUniqueName)
                        : symbol;

                    _symbolIdToSymbolMap[symbol.Id] = symbol;
                    symbolUpdated = true;
                }
                else
                {
                    // The vertex is added before any edge can refer to this id.
                    _modelGraph.AddVertex(symbol.Id);
                    _symbolIdToSymbolMap.Add(symbol.Id, symbol);
                    symbolAdded = true;
                }

                symbolCount = _symbolIdToSymbolMap.Count;
            }

            // Events are raised outside the lock so that handlers can call back into the model
            // without blocking other threads.
            if (symbolAdded)
                SymbolAdded?.Invoke(symbol, symbolCount);

            if (symbolUpdated)
                SymbolUpdated?.Invoke(symbol);
        }

        private async Task AddParentTypeAndRelationshipAsync(RoslynSymbol roslynSymbol)
        {
            // Only the first Container relationship is used as the parent of a member.
            var roslynSymbolRelationship = await _cachingRoslynSymbolRelationshipFinder
                .GetRoslynSymbolRelationshipsAsync(roslynSymbol, roslynSymbol.Solution, DirectedRelationshipTypes.Container)
                .FirstOrDefaultAsync().ConfigureAwait(false);

            if (roslynSymbolRelationship != null)
            {
                // The parent symbol is added before the edge that points to it, and the member is
                // recorded as the discoverer of that edge.
                AddOrUpdateSymbol(roslynSymbolRelationship.Target);
                AddRelationship(roslynSymbolRelationship.SymbolIdRelationship, roslynSymbol.Id);
            }
        }

        private void RemoveSymbol(RoslynSymbol symbol)
        {
            // Edges are removed before the vertex so that RelationshipRemoved is raised for each
            // of them and the discovery maps are cleaned up. Removing the vertex first would drop
            // its edges from the graph silently and leave stale bookkeeping entries.
            foreach (var edge in GetSymbolIdRelationships(symbol.Id))
                RemoveRelationship(edge);

            var symbolRemoved = false;
            int symbolCount;

            lock (_lockObject)
            {
                // The vertex and the map entry are removed together, so a symbol that was already
                // removed does not raise SymbolRemoved twice.
                if (_modelGraph.RemoveVertex(symbol.Id))
                {
                    _symbolIdToSymbolMap.Remove(symbol.Id);
                    _symbolIdToDiscoveredRelationshipsMap.Remove(symbol.Id);
                    symbolRemoved = true;
                }

                symbolCount = _symbolIdToSymbolMap.Count;
            }

            if (symbolRemoved)
                SymbolRemoved?.Invoke(symbol, symbolCount);
        }

        /// <summary>
        /// Adds a discovered relationshipPath reported by a discovering symbol.
        /// Also adds the new relationshipPath to the bookkeeping maps.
        /// </summary>
        /// <param name="symbolIdRelationship"></param>
        /// <param name="discoveringSymbolId"></param>
        public void AddRelationship(RoslynSymbolIdRelationship symbolIdRelationship, RoslynSymbolId discoveringSymbolId)
        {
            var relationshipAdded = false;
            int relationshipCount;

            lock (_lockObject)
            {
                // The relationship id map, not the graph, decides whether an edge is new. The
                // graph allows parallel edges, so a second discoverer of the same relationship
                // must not add a second edge.
                if (!_relationshipIdToDiscoveringSymbolIdsMap.ContainsKey(symbolIdRelationship.Id))
                {
                    _modelGraph.AddEdge(symbolIdRelationship);
                    relationshipAdded = true;
                }

                // Every call records the discoverer in both directions, including repeated reports
                // of an existing relationship. A relationship stays in the model while at least
                // one discoverer is listed.
                _relationshipIdToDiscoveringSymbolIdsMap.AddToValues(symbolIdRelationship.Id, discoveringSymbolId);
                _symbolIdToDiscoveredRelationshipsMap.AddToValues(discoveringSymbolId, symbolIdRelationship);
                // The relationship count is the number of distinct relationship ids, not the
                // number of discoverer entries.
                relationshipCount = _relationshipIdToDiscoveringSymbolIdsMap.Count;
            }

            if (relationshipAdded)
                RelationshipAdded?.Invoke(symbolIdRelationship, relationshipCount);
        }

        private void RemoveRelationship(RoslynSymbolIdRelationship symbolIdRelationship)
        {
            bool relationshipRemoved;
            int relationshipCount;

            lock (_lockObject)
            {
                // Removing an edge that is not in the graph does nothing and raises no event. This
                // makes repeated removal of the same relationship harmless.
                if (!_modelGraph.RemoveEdge(symbolIdRelationship))
                    return;

                // All discoverers lose this relationship at once, because the edge itself is gone,
                // whoever found it.
                if (_relationshipIdToDiscoveringSymbolIdsMap.TryGetValue(symbolIdRelationship.Id, out var discoveringSymbolIds))
                {
                    // For all discovering symbols, remove the relationshipPath from the discovered relationship paths hash set.
                    foreach (var discoveringSymbolId in discoveringSymbolIds)
                        _symbolIdToDiscoveredRelationshipsMap.RemoveFromValues(discoveringSymbolId, symbolIdRelationship);

                    _relationshipIdToDiscoveringSymbolIdsMap.Remove(symbolIdRelationship.Id);
                }

                relationshipRemoved = true;
                relationshipCount = _relationshipIdToDiscoveringSymbolIdsMap.Count;
            }

            if (relationshipRemoved)
                RelationshipRemoved?.Invoke(symbolIdRelationship, relationshipCount);
        }

        /// <summary>
        /// Decides that a relationshipPath is not supposed to be represented by a model entity.
        /// Removes the relationshipPath from the model by correcting the bookkeeping maps.
        /// </summary>
        /// <param name="symbolIdRelationship"></param>
        /// <param name="edgeDirection"></param>
        private void RemoveRelationshipByDiscoveringDirection(RoslynSymbolIdRelationship symbolIdRelationship, EdgeDirection edgeDirection)
        {
            var relatedSymbolId = symbolIdRelationship.GetRelatedSymbolId(edgeDirection);
            var discoveringSymbol = GetSymbolById(relatedSymbolId);

            if (discoveringSymbol != null)
                RemoveRelationshipByDiscoveringSymbol(symbolIdRelationship, discoveringSymbol);
        }

        /// <summary>
        /// Corrects the bookkeeping maps to reflect that the discovering symbol does not discover the relationship anymore.
        /// If there are are no other discovering symbols, relationship is also removed.
        /// </summary>
        /// <param name="symbolIdRelationship"></param>
        /// <param name="discoveringSymbol"></param>
        private void RemoveRelationshipByDiscoveringSymbol(RoslynSymbolIdRelationship symbolIdRelationship, RoslynSymbol discoveringSymbol)
        {
            lock (_lockObject)
            {
                _relationshipIdToDiscoveringSymbolIdsMap.RemoveFromValues(symbolIdRelationship.Id, discoveringSymbol.Id);
                _symbolIdToDiscoveredRelationshipsMap.RemoveFromValues(discoveringSymbol.Id, symbolIdRelationship);

                // The relationship survives while its id still has a discoverer entry. Only when
                // the entry is gone is the edge itself removed.
                if (_relationshipIdToDiscoveringSymbolIdsMap.TryGetValue(symbolIdRelationship.Id, out var discoveringSymbolIds))
                    return;
            }

            // RemoveRelationship takes the lock again on its own, so it is called after this lock
            // is released.
            RemoveRelationship(symbolIdRelationship);
        }

        /// <summary>
        /// Removes everything from the model that was added.
        /// </summary>
        public void ClearModel()
        {
            // Symbols are removed before the caches are cleared, so every removal raises its
            // events with the current model state.
            RemoveAllSymbols();
            _roslynSymbolIdFactory.ClearCache();
            _roslynSymbolToModelTranslator.ClearCache();
            _cachingRoslynSymbolRelationshipFinder.ClearCache();
            _roslynSymbolRelationshipFinder.ClearCache();
        }

        private void RemoveAllSymbols()
        {
            // The snapshot is only used for the total count reported to the task monitor.
            var symbolsCopy = Symbols;

            var (taskId, cancellationToken) =
                _taskMonitor.AddTask("ClearModel", symbolsCopy.Count, TaskImportance.Important);

            try
            {
                var symbolIndex = 0;
                foreach (var symbol in Symbols)
                {
                    // A cancelled clear stops partway through and leaves the remaining symbols in
                    // the model. The finally block still ends the monitor task.
                    cancellationToken.ThrowIfCancellationRequested();

                    RemoveSymbol(symbol);

                    _taskMonitor.UpdateTask(taskId, symbolIndex++);
                }
            }
            finally
            {
                _taskMonitor.FinishTask(taskId);
            }
        }

        /// <summary>
        /// Checks if a symbol is in the model.
        /// </summary>
        /// <param name="symbolId"></param>
        /// <returns></returns>
        public bool ContainsSymbolId(RoslynSymbolId symbolId)
        {
            lock (_lockObject)
                return _symbolIdToSymbolMap.ContainsKey(symbolId);
        }

        /// <summary>
        /// Finds and returns a symbol in the model by id. Returns null if not found.
        /// </summary>
        /// <param name="symbolId"></param>
        /// <returns></returns>
        public RoslynSymbol GetSymbolById(RoslynSymbolId symbolId)
        {
            lock (_lockObject)
                return _symbolIdToSymbolMap.TryGetValue(symbolId, out var symbol) ? symbol : null;
        }

        /// <summary>
        /// Finds and returns the relationshipPaths discovered by a given symbol.
        /// Returns an empty collection if symbol is not in the model.
        /// </summary>
        /// <param name="symbol"></param>
        /// <returns></returns>
        private IReadOnlyCollection<RoslynSymbolIdRelationship> GetRelationshipsByDiscoveringSymbol(RoslynSymbol symbol)
        {
            // The returned set is a copy taken under the lock, so later changes to the stored
            // set do not reach the caller; the empty result is a new set each time.
            lock (_lockObject)
                return _symbolIdToDiscoveredRelationshipsMap.TryGetValue(symbol.Id, out var edges)
                    ? edges.ToHashSet()
                    : new HashSet<RoslynSymbolIdRelationship>();
        }

        /// <summary>
        /// Finds and returns the symbols that are directly related to a given symbol.
        /// </summary>
        /// <param name="roslynSymbolId"></param>
        /// <param name="directedRelationshipType"></param>
        /// <param name="isRecursive"></param>
        /// <returns></returns>
        public IEnumerable<RoslynSymbol> GetRelatedSymbols(
            RoslynSymbolId roslynSymbolId,
            DirectedRelationshipType? directedRelationshipType = null,
            bool isRecursive = false)
        {
            lock (_lockObject)
            {
                // The relationship type is not given, so both in and out neighbours are returned.
                // Union drops a symbol that is linked in both directions, so it appears only once.
                // The result is listed inside the lock, so the graph is not read after it is released.
                return directedRelationshipType == null
                    ? GetAdjacentVertices(_modelGraph, roslynSymbolId, EdgeDirection.In, isRecursive: isRecursive)
                        .Union(GetAdjacentVertices(_modelGraph, roslynSymbolId, EdgeDirection.Out, isRecursive: isRecursive))
                        .Select(i => _symbolIdToSymbolMap[i])
                        .ToList()
                    : GetAdjacentVerticesByDirectedRelationshipType(roslynSymbolId, directedRelationshipType.Value, isRecursive);
            }
        }

        public async IAsyncEnumerable<RoslynSymbol> AddSymbolsByNameAsync(
            string symbolName,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var (taskId, monitorCancellationToken) =
                _taskMonitor.AddTask("AddSymbolsByNameAsync");

            try
            {
                // The linked source lets either the caller's token or the task monitor cancel the
                // search.
                using var combinedCancellationTokenSource = CancellationTokenSource
                    .CreateLinkedTokenSource(cancellationToken, monitorCancellationToken);
                var combinedCancellationToken = combinedCancellationTokenSource.Token;

                combinedCancellationToken.ThrowIfCancellationRequested();

                var solution = _workspace.CurrentSolution;

                foreach (var project in solution.Projects)
                {
                    // GetCompilationAsync can return null for projects without a compilation, and
                    // those projects are skipped.
                    var compilation = await project.GetCompilationAsync(combinedCancellationToken);
                    var symbols = compilation
                        ?.GetSymbolsWithName(i => i == symbolName, SymbolFilter.Type | SymbolFilter.Namespace | SymbolFilter.Member,
                                combinedCancellationToken);
                    if (symbols is null)
                        continue;

                    foreach (var symbol in symbols)
                    {
                        combinedCancellationToken.ThrowIfCancellationRequested();

                        var roslynSymbol = _roslynSymbolFactory.Create(symbol, solution);
                        AddOrUpdateSymbol(roslynSymbol);
                        // Each match is added to the model before it is yielded, so a consumer
                        // that stops early has still added the symbols seen so far.
                        yield return roslynSymbol;
                    }
                }
            }
            finally
            {
                _taskMonitor.FinishTask(taskId);
            }
        }

        private IEnumerable<RoslynSymbol> GetAdjacentVerticesByDirectedRelationshipType(
            RoslynSymbolId symbolId, DirectedRelationshipType directedRelationshipType, bool isRecursive)
        {
            lock (_lockObject)
            {
                return
                    GetAdjacentVertices(_modelGraph, symbolId, directedRelationshipType.Direction,
                            edge => edge.Stereotype == directedRelationshipType.Stereotype,
                            isRecursive)
                        .Select(i => _symbolIdToSymbolMap[i])
                        .ToList();
            }
        }

        /// <summary>
        /// Asynchronously adds those symbols and their relationships to the model that are available by calling
        /// FindReferencesAsync on the given roslyn-symbol.
        /// </summary>
        /// <param name="roslynSymbol"></param>
        /// <param name="relationshipType"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async IAsyncEnumerable<RoslynSymbolRelationship> ExtendModelAsync(RoslynSymbol roslynSymbol, DirectedRelationshipType? relationshipType = null,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var (taskId, monitorCancellationToken) = _taskMonitor.AddTask("ExtendModelAsync");

            try
            {
                using var combinedCancellationTokenSource = CancellationTokenSource
                    .CreateLinkedTokenSource(cancellationToken, monitorCancellationToken);
                var combinedCancellationToken = combinedCancellationTokenSource.Token;

                combinedCancellationToken.ThrowIfCancellationRequested();

                // An explicit type limits the search to one direction and stereotype. Otherwise
                // every type the finder supports for this symbol is searched in turn.
                var directedRelationshipTypes = relationshipType.HasValue
                    ? new List<DirectedRelationshipType>(1) { relationshipType.Value }
                    : _cachingRoslynSymbolRelationshipFinder
                        .GetSupportedRelationshipTypes(roslynSymbol).ToList();

                foreach (var singleRelationshipType in directedRelationshipTypes)
                {
                    await foreach (var relationship in ExtendModelForDirectedRelationshipTypeAsync(roslynSymbol, singleRelationshipType, combinedCancellationToken))
                        yield return relationship;
                }
            }
            finally
            {
                _taskMonitor.FinishTask(taskId);
            }
        }

        /// <summary>
        /// Like ExtendModelAsync, but adds only relationships with the given directed relationship type.
        /// </summary>
        /// <param name="baseSymbol"></param>
        /// <param name="relationshipType"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        private async IAsyncEnumerable<RoslynSymbolRelationship> ExtendModelForDirectedRelationshipTypeAsync(
            RoslynSymbol baseSymbol, DirectedRelationshipType relationshipType,
            [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            RelatedNodeSearchStateChanged?.Invoke(baseSymbol, relationshipType, SearchState.Searching);
            var searchFinished = false;

            try
            {
                var newRelationships = _cachingRoslynSymbolRelationshipFinder
                    .GetRoslynSymbolRelationshipsAsync(baseSymbol, _workspace.CurrentSolution, relationshipType, cancellationToken)
                    .ConfigureAwait(false);

                var relatedEdgeDirection = relationshipType.Direction;

                await foreach (var newRelationship in newRelationships)
                {
                    var relationshipRelatedSymbol = newRelationship.GetRelatedSymbol(relatedEdgeDirection);
                    var relationshipBaseSymbol = newRelationship.GetBaseSymbol(relatedEdgeDirection);

                    // Important to add all vertices BEFORE adding the edges.
                    AddOrUpdateSymbol(relationshipRelatedSymbol);
                    if (newRelationship.RelationshipSymbol != null)
                        AddOrUpdateSymbol(newRelationship.RelationshipSymbol);

                    // The base side of the relationship, not always baseSymbol itself, is recorded
                    // as the discoverer. Its removal later decides whether this edge goes away.
                    AddRelationship(newRelationship.SymbolIdRelationship, relationshipBaseSymbol.Id);

                    yield return newRelationship;
                }

                // Finished is raised only after the whole sequence has been enumerated. If the
                // consumer stops early or the search throws, the finally block reports Cancelled
                // instead.
                RelatedNodeSearchStateChanged?.Invoke(baseSymbol, relationshipType, SearchState.Finished);
                searchFinished = true;
            }
            finally
            {
                if (!searchFinished)
                    RelatedNodeSearchStateChanged?.Invoke(baseSymbol, relationshipType, SearchState.Cancelled);
            }
        }

        private static bool IsMatchingDirectedRelationshipType(DirectedRelationshipType directedRelationshipType,
            EdgeDirection edgeDirection, string stereotype)
        {
            return directedRelationshipType.Direction == edgeDirection &&
                   directedRelationshipType.Stereotype == stereotype;
        }

        /// <summary>
        /// Updates all symbols in the model.
        /// </summary>
        /// <returns></returns>
        public async Task UpdateModelAsync(CancellationToken cancellationToken = default)
        {
            await UpdateModelNodesAsync(SymbolIds, updateRelatedNodesToo: false, cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateModelNodesAsync(IReadOnlyCollection<RoslynSymbolId> symbolIds,
            bool updateRelatedNodesToo = true, CancellationToken cancellationToken = default)
        {
            // The timer is disposed when the method returns, so the timed span covers the whole
            // update, including the awaited per-symbol work.
            using var timer = OperationEx.Time($"{nameof(UpdateModelNodesAsync)}");

            var updatedSymbolIds = symbolIds.ToHashSet();

            // With updateRelatedNodesToo, the neighbours of the given symbols are refreshed as
            // well. For example, ids {A} where A links to B and C become {A, B, C}. Only the given
            // ids go into updatedSymbolIds, which is what UpdateRelationshipsAsync checks.
            IReadOnlyCollection<RoslynSymbolId> allSymbolIds =
                updateRelatedNodesToo
                    ? symbolIds.Concat(GetRelatedSymbols(updatedSymbolIds).Select(i => i.Id)).Distinct().ToList()
                    : symbolIds;

            // taskId is nullable here; TryAddTask is used instead of AddTask, and the value is
            // used below.
            var (taskId, monitorCancellationToken) = _taskMonitor.TryAddTask(nameof(UpdateModelNodesAsync), allSymbolIds.Count);

            try
            {
                using var combinedCancellationTokenSource = CancellationTokenSource
                    .CreateLinkedTokenSource(cancellationToken, monitorCancellationToken);
                var combinedCancellationToken = combinedCancellationTokenSource.Token;

                combinedCancellationToken.ThrowIfCancellationRequested();

                var completedItemCount = 0;

                // All symbols are updated concurrently. The shared maps stay consistent only
                // because every model change inside goes through methods that take _lockObject.
                await Task.WhenAll(
                        allSymbolIds.Select(async symbolId =>
                        {
                            // A symbol can leave the model while other symbols are being updated,
                            // for example when it is no longer found in the solution. A null
                            // result here means there is nothing left to refresh.
                            var symbol = GetSymbolById(symbolId);
                            if (symbol == null)
                                return;

                            // Each symbol reads _workspace.CurrentSolution when its own update
                            // starts. Concurrent updates may therefore see different snapshots if
                            // the workspace changes during the run.
                            await UpdateModelNodeAsync(symbol, updatedSymbolIds, _workspace.CurrentSolution, combinedCancellationToken)
                                .ConfigureAwait(false);

                            // The counter is shared by the concurrent lambdas, so it must be
                            // incremented atomically to give the task monitor a correct completed
                            // count.
                            var completedCount = Interlocked.Increment(ref completedItemCount);
                            _taskMonitor.UpdateTask(taskId.Value, completedCount);
                        }))
                    .ConfigureAwait(false);
            }
            finally
            {
                _taskMonitor.FinishTask(taskId.Value);
            }
        }

        private IEnumerable<RoslynSymbol> GetRelatedSymbols(IEnumerable<RoslynSymbolId> symbolIds)
        {
            return symbolIds.SelectMany(i => GetRelatedSymbols(i));
        }

        private async Task UpdateModelNodeAsync(RoslynSymbol oldSymbol, ISet<RoslynSymbolId> updatedSymbolIds, Solution solution, CancellationToken cancellationToken = default)
        {
            SymbolSearchStateChanged?.Invoke(oldSymbol, SearchState.Searching);
            var searchFinished = false;

            try
            {
                var newSymbol = await UpdateRoslynSymbolAsync(oldSymbol, solution, cancellationToken).ConfigureAwait(false);
                if (newSymbol != null)
                    await UpdateRelationshipsAsync(oldSymbol, updatedSymbolIds, newSymbol, solution, cancellationToken).ConfigureAwait(false);

                SymbolSearchStateChanged?.Invoke(oldSymbol, SearchState.Finished);
                searchFinished = true;
            }
            finally
            {
                if (!searchFinished)
                    SymbolSearchStateChanged?.Invoke(oldSymbol, SearchState.Cancelled);
            }
        }

        private async Task<RoslynSymbol> UpdateRoslynSymbolAsync(RoslynSymbol oldSymbol, Solution solution, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            var newSymbol = await oldSymbol.TryFindInSolutionAsync(solution, _roslynSymbolFactory, cancellationToken)
                .ConfigureAwait(false);

            if (newSymbol == null)
            {
                RemoveSymbol(oldSymbol);
                return null;
            }

            if (newSymbol != oldSymbol)
                AddOrUpdateSymbol(newSymbol);

            return newSymbol;
        }

        private async Task UpdateRelationshipsAsync(RoslynSymbol oldSymbol,
            ISet<RoslynSymbolId> updatedSymbolIds, RoslynSymbol newSymbol, Solution solution, CancellationToken cancellationToken)
        {
            // This snapshot must be taken before the new relationships are found, because
            // AddRelationship below changes the same discovered set.
            var symbolIdRelationshipsBeforeUpdate = GetRelationshipsByDiscoveringSymbol(oldSymbol);

            var relationshipsAfterUpdate = await GetAllRoslynSymbolRelationshipsAsync(newSymbol, solution, cancellationToken)
                .ConfigureAwait(false);

            var symbolIdRelationshipsAfterUpdate = relationshipsAfterUpdate
                .Select(i => i.SymbolIdRelationship)
                .ToList();

            // Removing the paths the old symbol doesn't discover anymore.
            foreach (var symbolIdRelationship in
                symbolIdRelationshipsBeforeUpdate.Except(symbolIdRelationshipsAfterUpdate).ToList())
            {
                // The edge direction is taken relative to newSymbol's id. A relationship that does
                // not touch newSymbol gives null and is left alone.
                var edgeDirection = symbolIdRelationship.GetEdgeDirection(newSymbol.Id);
                if (edgeDirection != null)
                    RemoveRelationshipByDiscoveringDirection(symbolIdRelationship, edgeDirection.Value);
            }

            // Adding the paths the new symbol discovered and refreshing symbols of existing paths.
            foreach (var symbolIdRelationship in symbolIdRelationshipsAfterUpdate)
            {
                var sourceSymbolId = symbolIdRelationship.Source;
                var targetSymbolId = symbolIdRelationship.Target;

                // A relationship is only re-added when both of its ends are already in the model.
                // This keeps a refresh from pulling new symbols into the diagram.
                if (ContainsSymbolId(sourceSymbolId) && ContainsSymbolId(targetSymbolId))
                {
                    // Need to add them to the model only if at least one end has been updated because of the modification
                    // Other paths, which have been properly discovered by other symbols are not affected.
                    if (updatedSymbolIds.Contains(sourceSymbolId) ||
                        updatedSymbolIds.Contains(targetSymbolId))
                    {
                        AddRelationship(symbolIdRelationship, newSymbol.Id);
                    }
                }
            }
        }

        /// <summary>
        /// Does a FindReferencesAsync and returns all newly discovered paths, original and transitive descendants, and also
        /// the reverse and recursively reversed paths of these.
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="solution"></param>
        /// <param name="cancellationToken"></param>
        private async Task<IReadOnlyCollection<RoslynSymbolRelationship>> GetAllRoslynSymbolRelationshipsAsync(RoslynSymbol symbol,
            Solution solution, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // All supported relationship types are searched concurrently, and the results are
            // flattened into one list.
            var newRelationshipsArray = await Task.WhenAll(
                    _cachingRoslynSymbolRelationshipFinder
                        .GetSupportedRelationshipTypes(symbol)
                        .Select(async i => await GetRoslynSymbolRelationshipsAsync(symbol, solution, i, cancellationToken)
                            .ConfigureAwait(false))
                        .ToList())
                .ConfigureAwait(false);

            return newRelationshipsArray.SelectMany(i => i).ToList();
        }

        /// <summary>
        /// Calls FindReferencesAsync, then finds and returns all relationshipPaths that have the given symbol discovered
        /// either as source or target.
        /// </summary>
        /// <param name="symbol"></param>
        /// <param name="relationshipType"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public async Task<IReadOnlyCollection<RoslynSymbolRelationship>> GetRoslynSymbolRelationshipsAsync(RoslynSymbol symbol,
            DirectedRelationshipType relationshipType, CancellationToken cancellationToken = default)
        {
            return await GetRoslynSymbolRelationshipsAsync(symbol, _workspace.CurrentSolution, relationshipType, cancellationToken);
        }

        private async Task<List<RoslynSymbolRelationship>> GetRoslynSymbolRelationshipsAsync(RoslynSymbol symbol,
            Solution solution, DirectedRelationshipType relationshipType, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            RelatedNodeSearchStateChanged?.Invoke(symbol, relationshipType, SearchState.Searching);
            var searchFinished = false;

            try
            {
                // Only relationships with the symbol as source or target are kept. Any other
                // relationship produced by the finder is dropped here.
                var relationships = await _cachingRoslynSymbolRelationshipFinder.GetRoslynSymbolRelationshipsAsync(symbol,
                        solution, relationshipType, cancellationToken)
                    .Where(i => IsDirectRelationshipOfRoslynSymbolId(i, symbol.Id))
                    .ToListAsync(cancellationToken)
                    .ConfigureAwait(false);

                RelatedNodeSearchStateChanged?.Invoke(symbol, relationshipType, SearchState.Finished);
                searchFinished = true;

                return relationships;
            }
            finally
            {
                if (!searchFinished)
                    RelatedNodeSearchStateChanged?.Invoke(symbol, relationshipType, SearchState.Cancelled);
            }
        }

        private static bool IsDirectRelationshipOfRoslynSymbolId(RoslynSymbolRelationship symbolRelationship, RoslynSymbolId roslynSymbolId)
        {
            return symbolRelationship.SymbolIdRelationship.Source == roslynSymbolId ||
                   symbolRelationship.SymbolIdRelationship.Target == roslynSymbolId;
        }

        public async Task<RoslynSymbol> FindRoslynSymbolByIdAsync(RoslynSymbolId roslynSymbolId,
            CancellationToken cancellationToken = default)
        {
            return await GetRoslynSymbolFinder(roslynSymbolId).TryGetRoslynSymbolByIdAsync(roslynSymbolId, _workspace.CurrentSolution, cancellationToken);
        }

        private IRoslynSymbolFinder GetRoslynSymbolFinder(RoslynSymbolId roslynSymbolId)
        {
            // The finder is picked by the id format version. Any version other than 1 or 2 throws.
            return roslynSymbolId.GetVersion() switch
            {
                1 => _roslynSymbolFinderV1,
                2 => _roslynSymbolFinderV2,
                _ => throw new ArgumentOutOfRangeException()
            };
        }

        /// <summary>
        /// Provides the count of symbols and relationships.
        /// </summary>
        /// <returns></returns>
        public (int, int) GetModelItemCounts()
        {
            lock (_lockObject)
                return (_symbolIdToSymbolMap.Count, _relationshipIdToDiscoveringSymbolIdsMap.Count);
        }

        public IReadOnlyCollection<RoslynSymbolRelationship> GetSymbolRelationships(RoslynSymbolId baseSymbolId, DirectedRelationshipType? directedRelationshipType = null)
        {
            lock (_lockObject)
            {
                var symbolIdRelationships = new List<RoslynSymbolIdRelationship>();

                if (_modelGraph.TryGetInEdges(baseSymbolId, out var inEdges))
                {
                    // The edges are copied before filtering so that the list returned to the
                    // caller does not depend on the graph's own collections.
                    foreach (var edge in inEdges.ToList())
                    {
                        if (directedRelationshipType == null || IsMatchingDirectedRelationshipType(directedRelationshipType.Value, EdgeDirection.In, edge.Stereotype))
                            symbolIdRelationships.Add(edge);
                    }
                }

                if (_modelGraph.TryGetOutEdges(baseSymbolId, out var outEdges))
                {
                    foreach (var edge in outEdges.ToList())
                    {
                        if (directedRelationshipType == null || IsMatchingDirectedRelationshipType(directedRelationshipType.Value, EdgeDirection.Out, edge.Stereotype))
                            symbolIdRelationships.Add(edge);
                    }
                }

                // A relationship is skipped if its source, its target or its non-null relationship
                // symbol is missing from the symbol map.
                return symbolIdRelationships.Select(CreateRoslynSymbolRelationship).Where(i => i != null).OfType<RoslynSymbolRelationship>().ToList();
            }
        }

        private IReadOnlyCollection<RoslynSymbolIdRelationship> GetSymbolIdRelationships(RoslynSymbolId baseSymbolId, DirectedRelationshipType? directedRelationshipType = null)
        {
            lock (_lockObject)
            {
                var symbolIdRelationships = new List<RoslynSymbolIdRelationship>();

                if (_modelGraph.TryGetInEdges(baseSymbolId, out var inEdges))
                {
                    foreach (var edge in inEdges.ToList())
                    {
                        if (directedRelationshipType == null || IsMatchingDirectedRelationshipType(directedRelationshipType.Value, EdgeDirection.In, edge.Stereotype))
                            symbolIdRelationships.Add(edge);
                    }
                }

                if (_modelGraph.TryGetOutEdges(baseSymbolId, out var outEdges))
                {
                    foreach (var edge in outEdges.ToList())
                    {
                        if (directedRelationshipType == null || IsMatchingDirectedRelationshipType(directedRelationshipType.Value, EdgeDirection.Out, edge.Stereotype))
                            symbolIdRelationships.Add(edge);
                    }
                }

                return symbolIdRelationships;
            }
        }

        /// <summary>
        /// This method reads the symbol map without locking, so it relies on being called while
        /// _lockObject is held, as in GetSymbolRelationships.
        /// </summary>
        private RoslynSymbolRelationship CreateRoslynSymbolRelationship(RoslynSymbolIdRelationship symbolIdRelationship)
        {
            if (!_symbolIdToSymbolMap.TryGetValue(symbolIdRelationship.Source, out var sourceSymbol))
                return null;

            if (!_symbolIdToSymbolMap.TryGetValue(symbolIdRelationship.Target, out var targetSymbol))
                return null;

            RoslynSymbol relationshipSymbol = null;
            if (symbolIdRelationship.RelationshipSymbolId != null &&
                !_symbolIdToSymbolMap.TryGetValue(symbolIdRelationship.RelationshipSymbolId, out relationshipSymbol))
            {
                return null;
            }

            return new RoslynSymbolRelationship(symbolIdRelationship, sourceSymbol, targetSymbol, relationshipSymbol);
        }
    }
}
