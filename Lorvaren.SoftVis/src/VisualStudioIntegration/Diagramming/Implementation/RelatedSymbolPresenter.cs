/*
 * Adds Roslyn symbols to a model and its diagram, and grows the diagram along containment,
 * type-hierarchy and other related-symbol links. Each symbol or relationship goes into the model
 * entity first. The diagram entity is then refreshed from the model's current state before the
 * matching diagram node or edge is added. Hierarchy growth chains lazy async streams: a recursive
 * walk extends the model one relationship at a time and yields model node ids. A diagram stream
 * pulls those ids, adds them under a shared result cap and reports progress to an optional task
 * monitor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Graphs;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation;
using Lorvaren.Util;
using Lorvaren.Util.Collections;
using Lorvaren.Util.TaskMonitoring;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming.Implementation
{
    /// <summary>
    /// Responsible for presenting symbols related to another symbol by extending the model and
    /// the visualization.
    /// </summary>
    public sealed class RelatedSymbolPresenter : IRelatedSymbolPresenter
    {
        /// <summary>
        /// Stereotype names accepted by CanHaveTypeHierarchy; any symbol with another stereotype
        /// makes AddTypeHierarchyAsync throw.
        /// </summary>
        private static readonly ISet<string> HierarchyStereotypes = new HashSet<string> { "Class", "Interface" };

        private readonly IRoslynModelEntity _modelEntity;
        private readonly IRoslynModelPresenterDiagramEntity _diagramEntity;
        private readonly IRoslynModelExtender _modelExtender;
        private readonly IRelatedRoslynSymbolFinder _relatedRoslynSymbolFinder;
        /// <summary>
        /// May be null; progress updates and finishing go through null-conditional calls.
        /// </summary>
        private readonly ITaskMonitor _taskMonitor;

        public RelatedSymbolPresenter(IRoslynModelEntity modelEntity,
            IRoslynModelPresenterDiagramEntity diagramEntity,
            IRoslynModelExtender modelExtender,
            IRelatedRoslynSymbolFinder relatedRoslynSymbolFinder,
            ITaskMonitor taskMonitor = null)
        {
            _modelEntity = modelEntity;
            _diagramEntity = diagramEntity;
            _modelExtender = modelExtender;
            _relatedRoslynSymbolFinder = relatedRoslynSymbolFinder;
            _taskMonitor = taskMonitor;
        }

        /// <summary>
        /// Projects the core stream to the public result type, dropping the model node ids that
        /// only AddTypeHierarchyAsync needs.
        /// </summary>
        public IAsyncEnumerable<DiagramNodeAddResult> AddSymbolWithParentTypeAsync(RoslynSymbol roslynSymbol, Point2D? initialNodeCenter = null, bool randomizePosition = false)
            => AddSymbolWithParentTypeCoreAsync(roslynSymbol, initialNodeCenter, randomizePosition)
                .Select(i => new DiagramNodeAddResult(i.DiagramNodeId, i.IsDiagramNodeAddedNow));

        /// <summary>
        /// Yields at most two results: the symbol's own node, then the parent type's node when the
        /// symbol is a member that is not itself a type. Either is skipped when the model or
        /// diagram rejects it, so the first item is normally the symbol itself, but is the parent
        /// type when the symbol's own add failed.
        /// </summary>
        private async IAsyncEnumerable<ModelNodeAndDiagramNodeAddResult> AddSymbolWithParentTypeCoreAsync(RoslynSymbol roslynSymbol, Point2D? initialNodeCenter, bool randomizePosition)
        {
            var nodeAddResultMaybe = TryAddSymbolToModelAndDiagram(roslynSymbol, initialNodeCenter, randomizePosition);

            if (nodeAddResultMaybe.HasValue)
                yield return nodeAddResultMaybe.Value;

            if (roslynSymbol.NativeSymbol.IsNonTypeMember())
            {
                var parentTypeMaybe = await TryAddParentTypeSymbolToModelAndDiagramAsync(roslynSymbol, initialNodeCenter, randomizePosition)
                    .ConfigureAwait(false);

                if (parentTypeMaybe.HasValue)
                    yield return parentTypeMaybe.Value;
            }
        }

        /// <summary>
        /// Returns Nothing when the model rejects the symbol or the diagram rejects the resulting
        /// model node; otherwise pairs the model node id with the diagram's add result.
        /// </summary>
        private Maybe<ModelNodeAndDiagramNodeAddResult> TryAddSymbolToModelAndDiagram(RoslynSymbol roslynSymbol, Point2D? initialNodeCenter, bool randomizePosition)
            => _modelEntity.TryAddOrUpdateRoslynSymbol(roslynSymbol)
                .Match(modelNodeId =>
                    {
                        // Refreshing first lets the diagram work from a model state that already
                        // holds the node just created.
                        _diagramEntity.UpdateModel(_modelEntity.CurrentState);

                        var diagramNodeAddResultMaybe = _diagramEntity.TryAddOrUpdateModelNode(modelNodeId,
                            initialNodeCenter: initialNodeCenter, randomizePosition: randomizePosition);

                        if (!diagramNodeAddResultMaybe.HasValue)
                            return Maybe<ModelNodeAndDiagramNodeAddResult>.Nothing;

                        return new ModelNodeAndDiagramNodeAddResult(modelNodeId, diagramNodeAddResultMaybe.Value).ToMaybe();
                    },
                    () => Maybe<ModelNodeAndDiagramNodeAddResult>.Nothing);

        private async Task<Maybe<ModelNodeAndDiagramNodeAddResult>> TryAddParentTypeSymbolToModelAndDiagramAsync(RoslynSymbol roslynSymbol, Point2D? initialNodeCenter, bool randomizePosition)
        {
            // All container relationships are collected, but only the first one found, if any, is
            // used.
            var roslynRelationshipMaybe = (await _relatedRoslynSymbolFinder.GetContainersAsync(roslynSymbol, roslynSymbol.Solution)
                        .ToListAsync().ConfigureAwait(false))
                .FirstOrDefault()
                .ToMaybe();

            return roslynRelationshipMaybe.Match(roslynRelationship =>
                {
                    // Looked up from the member's id, the relationship's other end is the
                    // containing type.
                    var relatedRoslynSymbol = roslynRelationship.GetRelatedSymbol(roslynSymbol.Id);
                    var nodeAddResult = TryAddSymbolToModelAndDiagram(relatedRoslynSymbol, initialNodeCenter, randomizePosition);
                    // On the type node's result, adds the containment relationship to the model
                    // with direction In, refreshes the diagram from the new model state, then adds
                    // that relationship to the diagram.
                    nodeAddResult
                        .Select(_ => _modelEntity.TryAddOrUpdateRoslynRelationship(roslynRelationship, EdgeDirection.In))
                        .Select(i =>
                            {
                                _diagramEntity.UpdateModel(_modelEntity.CurrentState);
                                return i;
                            })
                        .Select(i => i.Select(j => _diagramEntity.TryAddOrUpdateModelRelationship(j)));

                    return nodeAddResult;
                },
                () => Maybe<ModelNodeAndDiagramNodeAddResult>.Nothing);
        }

        /// <summary>
        /// Compares the native symbol's stereotype with the names in HierarchyStereotypes.
        /// </summary>
        public bool CanHaveTypeHierarchy(RoslynSymbol roslynSymbol)
            => roslynSymbol.NativeSymbol.GetStereotype().In(HierarchyStereotypes);

        /// <summary>
        /// NOTE: roslynSymbol must be a class or interface.
        /// </summary>
        public async IAsyncEnumerable<DiagramNodeAddResult> AddTypeHierarchyAsync(RoslynSymbol roslynSymbol, int? maxResultCount = null,
            Point2D? initialNodeCenter = null, bool addImplementsRelationships = false, bool randomizePosition = false,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            if (!CanHaveTypeHierarchy(roslynSymbol))
            {
                // Because this is an async iterator, the exception surfaces on the first
                // MoveNextAsync, not when the method is called.
                throw new InvalidOperationException(
                    $"{nameof(AddTypeHierarchyAsync)} must be called with class or interface symbol, but {roslynSymbol} is not one.");
            }

            // Shared by every pass below, so maxResultCount limits newly added nodes across the
            // start symbol, base types and subtypes together. Example: with a limit of 5, if the
            // first phase adds 2 nodes and the base pass adds 3, the subtype pass stops before
            // adding anything.
            var addedDiagramNodeIds = new HashSet<DiagramNodeId>();

            // Registers the work with maxResultCount as its expected size; the returned token lets
            // the monitor cancel it.
            var (monitoredTaskId, monitoredTaskCancellationToken) = _taskMonitor.TryAddTask(nameof(AddTypeHierarchyAsync), maxResultCount);
            try
            {
                // Either the caller's token or the monitor's token now cancels; reassigning the
                // parameter makes every later call observe both.
                using var cancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, monitoredTaskCancellationToken);
                cancellationToken = cancellationTokenSource.Token;
                cancellationToken.ThrowIfCancellationRequested();

                // Advanced only for newly added nodes, so updating nodes already on the diagram
                // does not move progress.
                var diagramNodeCounter = 0;

                ModelNodeId? nodeToExtendId = null;
                await foreach (var (modelNodeId, diagramNodeId, wasDiagramNodeAdded) in AddSymbolWithParentTypeCoreAsync(roslynSymbol, initialNodeCenter, randomizePosition)
                    .WithCancellation(cancellationToken).ConfigureAwait(false))
                {
                    // The first yielded model node becomes the root of the hierarchy walk.
                    nodeToExtendId ??= modelNodeId;
                    if (wasDiagramNodeAdded)
                        addedDiagramNodeIds.Add(diagramNodeId);

                    yield return new DiagramNodeAddResult(diagramNodeId, wasDiagramNodeAdded);

                    if (wasDiagramNodeAdded)
                        _taskMonitor?.UpdateTask(monitoredTaskId.Value, ++diagramNodeCounter);
                }

                // Nothing was added to the model and diagram, so there is no root to extend.
                if (nodeToExtendId == null)
                    yield break;

                var nodeToExtendSolution = roslynSymbol.Solution;

                // These enumerables are lazy, so the model is only extended while the diagram pass
                // pulls from them. When the node limit stops that pass, the model is not extended
                // any further either. Base types are walked before subtypes; implemented interfaces
                // and implementers are walked with them when asked for.
                var basesAndInterfaces = ExtendNodeRecursiveAsync(nodeToExtendId.Value, nodeToExtendSolution, DirectedRelationshipTypes.BaseType, cancellationToken);
                if (addImplementsRelationships)
                    basesAndInterfaces = basesAndInterfaces.Concat(
                        ExtendNodeRecursiveAsync(nodeToExtendId.Value, nodeToExtendSolution, DirectedRelationshipTypes.ImplementedInterface, cancellationToken));
                // The cap is checked against the shared set, so the first phase's additions
                // already count toward it.
                var extendedBasesAndInterfacesDiagramNodesAddedNow =
                    AddModelNodesToDiagramAsync(basesAndInterfaces, addedDiagramNodeIds, maxResultCount, initialNodeCenter, randomizePosition, cancellationToken);

                await foreach (var (_, diagramNodeId, wasDiagramNodeAdded) in extendedBasesAndInterfacesDiagramNodesAddedNow
                    .WithCancellation(cancellationToken).ConfigureAwait(false))
                {
                    yield return new DiagramNodeAddResult(diagramNodeId, wasDiagramNodeAdded);

                    if (wasDiagramNodeAdded)
                        _taskMonitor?.UpdateTask(monitoredTaskId.Value, ++diagramNodeCounter);
                }

                // By the time this stream is built, the base pass has finished or hit the cap, so
                // subtypes get only the remaining budget.
                var subtypes = ExtendNodeRecursiveAsync(nodeToExtendId.Value, nodeToExtendSolution, DirectedRelationshipTypes.Subtype, cancellationToken);
                if (addImplementsRelationships)
                    subtypes = subtypes.Concat(
                        ExtendNodeRecursiveAsync(nodeToExtendId.Value, nodeToExtendSolution, DirectedRelationshipTypes.ImplementerType, cancellationToken));
                var extendedSubtypesDiagramNodesAddedNow =
                    AddModelNodesToDiagramAsync(subtypes, addedDiagramNodeIds, maxResultCount, initialNodeCenter, randomizePosition, cancellationToken);

                await foreach (var (_, diagramNodeId, wasDiagramNodeAdded) in extendedSubtypesDiagramNodesAddedNow
                    .WithCancellation(cancellationToken).ConfigureAwait(false))
                {
                    yield return new DiagramNodeAddResult(diagramNodeId, wasDiagramNodeAdded);

                    if (wasDiagramNodeAdded)
                        _taskMonitor?.UpdateTask(monitoredTaskId.Value, ++diagramNodeCounter);
                }
            }
            finally
            {
                // Also runs when the consumer stops enumerating early, because disposing an async
                // iterator executes its finally block.
                _taskMonitor?.FinishTask(monitoredTaskId.Value);
            }
        }

        /// <summary>
        /// Maps the diagram nodes to their model nodes, removing duplicates, extends the model with
        /// their related nodes, and refreshes the diagram's model state. No diagram nodes are added
        /// here.
        /// </summary>
        public async Task ExtendWithRelatedNodesAsync(IReadOnlyCollection<DiagramNodeId> diagramNodeIds, Solution solution)
        {
            var modelNodeIds = diagramNodeIds.SelectMany(_diagramEntity.CurrentState.GetModelNodeIds).Distinct().ToList();
            await _modelExtender.ExtendModelNodesWithRelatedNodesAsync(modelNodeIds, _modelEntity.CurrentState, solution).ConfigureAwait(false);

            _diagramEntity.UpdateModel(_modelEntity.CurrentState);
        }

        private async IAsyncEnumerable<ModelNodeAndDiagramNodeAddResult> AddModelNodesToDiagramAsync(IAsyncEnumerable<ModelNodeId> modelNodeIds,
            ISet<DiagramNodeId> addedDiagramNodeIds, int? maxResultCount, Point2D? initialNodeCenter, bool randomizePosition, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            await foreach (var modelNodeId in modelNodeIds.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // Checked after an item is pulled but before it is placed on the diagram. Once the
                // cap is met, the lazy source is no longer pulled and the model stops growing.
                // Example: limit 3 with 3 ids in the set breaks on the next item.
                if (maxResultCount != null && addedDiagramNodeIds.Count >= maxResultCount)
                    break;

                var diagramNodeAddResultMaybe =
                    _diagramEntity.TryAddOrUpdateModelNode(modelNodeId, initialNodeCenter: initialNodeCenter, randomizePosition: randomizePosition);

                // A model node the diagram rejects is skipped, is not counted toward the cap and
                // is not yielded.
                if (!diagramNodeAddResultMaybe.HasValue)
                    continue;

                var (diagramNodeId, wasDiagramNodeAdded) = diagramNodeAddResultMaybe.Value;

                // Only new nodes enter the set, so updates to existing nodes never use up the cap.
                if (wasDiagramNodeAdded)
                    addedDiagramNodeIds.Add(diagramNodeId);

                yield return new ModelNodeAndDiagramNodeAddResult(modelNodeId, diagramNodeId, wasDiagramNodeAdded);
            }
        }

        /// <summary>
        /// Walks depth-first: each related node is yielded, then its own related nodes are yielded
        /// before the next sibling is visited.
        /// </summary>
        private async IAsyncEnumerable<ModelNodeId> ExtendNodeRecursiveAsync(ModelNodeId modelNodeId, Solution solution, DirectedRelationshipType directedRelationshipType, [EnumeratorCancellation] CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            // The node being extended must already be in the model, because its symbol is the
            // anchor for resolving each relationship.
            var roslynSymbolMaybe = _modelEntity.CurrentState.TryGetRoslynSymbolByModelNodeId(modelNodeId);
            if (!roslynSymbolMaybe.HasValue)
                throw new Exception($"{modelNodeId} not found in current model state");

            var rootSymbol = roslynSymbolMaybe.Value;

            await foreach (var roslynRelationship in _modelExtender
                .ExtendModelNodeWithRelatedNodesAsync(modelNodeId, _modelEntity.CurrentState, solution,
                    directedRelationshipType, cancellationToken)
                .WithCancellation(cancellationToken)
                .ConfigureAwait(false))
            {
                // The extender has just changed the model, and callers add the yielded id to the
                // diagram, so the diagram is refreshed first.
                _diagramEntity.UpdateModel(_modelEntity.CurrentState);

                // Looked up from the root's id, the relationship gives the symbol at the far end.
                var relatedSymbol = roslynRelationship.GetRelatedSymbol(rootSymbol.Id);
                var modelNodeIdMaybe = _modelEntity.CurrentState.TryGetModelNodeIdByRoslynSymbolId(relatedSymbol.Id);

                // A related symbol with no model node is neither yielded nor walked further.
                if (!modelNodeIdMaybe.HasValue)
                    continue;

                var nextModelNodeId = modelNodeIdMaybe.Value;
                yield return nextModelNodeId;

                // Recursing with the same relationship type keeps direction: BaseType climbs to
                // the base of the base, and Subtype descends to subtypes of subtypes.
                await foreach (var item in ExtendNodeRecursiveAsync(nextModelNodeId, solution, directedRelationshipType, cancellationToken)
                    .WithCancellation(cancellationToken).ConfigureAwait(false))
                    yield return item;
            }
        }
    }
}
