using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased.Implementation;
using Lorvaren.Util;
using Lorvaren.Util.Progress.Hierarchical;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming
{
    /// <summary>
    /// An entity that can discover symbols from the roslyn model and show results on a diagram.
    /// </summary>
    public sealed class RelatedSymbolPresenter : IRelatedSymbolPresenter
    {
        private readonly IRoslynBasedModelEntity _modelEntity;
        private readonly IModelPresenterDiagramEntity _diagramEntity;
        private readonly IRoslynBasedModelExtender _modelExtender;
        private readonly IRoslynSymbolToModelTranslator _roslynSymbolToModelTranslator;
        private readonly IRoslynSymbolFinder _roslynSymbolFinder;
        private readonly IHierarchicalProgress _progress;

        public RelatedSymbolPresenter(IRoslynBasedModelEntity modelEntity,
            IModelPresenterDiagramEntity diagramEntity,
            IRoslynBasedModelExtender modelExtender,
            IRoslynSymbolToModelTranslator roslynSymbolToModelTranslator,
            IRoslynSymbolFinder roslynSymbolFinder,
            IHierarchicalProgress progress = null)
        {
            _modelEntity = modelEntity;
            _diagramEntity = diagramEntity;
            _modelExtender = modelExtender;
            _roslynSymbolToModelTranslator = roslynSymbolToModelTranslator;
            _roslynSymbolFinder = roslynSymbolFinder;
            _progress = progress;
        }

        /// <summary>
        /// Shows the given symbol on the diagram and if it is a class member then shows also its paret class.
        /// </summary>
        /// <param name="roslynSymbol">The symbol to show.</param>
        /// <param name="initialNodeCenter">The initial position of the diagram node.</param>
        /// <returns>
        /// Returns new (diagramNodeId, isDiagramNodeAddedNow) tuples.
        /// Only newly added diagram nodes/connectors are included. This enables to get the result as soon as it is ready.
        /// </returns>
        public IAsyncEnumerable<DiagramNodeAddResult> AddSymbolWithParentTypeAsync(RoslynSymbol roslynSymbol,
            Point2D? initialNodeCenter = null)
        {
            var resultAsync = AddSymbolWithParentTypeCoreAsync(roslynSymbol, initialNodeCenter);
            // The model node id is dropped here because public callers only deal with diagram
            // nodes.
            return resultAsync.Select(i => new DiagramNodeAddResult(i.DiagramNodeId, i.IsDiagramNodeAddedNow));
        }

        /// <summary>
        /// Shows the given symbol on the diagram and if it is a class member then shows also its paret class.
        /// </summary>
        /// <param name="roslynSymbol">The symbol to show.</param>
        /// <param name="initialNodeCenter">The initial position of the diagram node.</param>
        /// <returns>
        /// Returns new (modelNodeId, diagramNodeId, isDiagramNodeAddedNow) tuples.
        /// Only newly added diagram nodes/connectors are included. This enables to get the result as soon as it is ready.
        /// </returns>
        private async IAsyncEnumerable<ModelNodeAndDiagramNodeAddResult> AddSymbolWithParentTypeCoreAsync(RoslynSymbol roslynSymbol,
            Point2D? initialNodeCenter)
        {
            var addedSymbolResult = TryAddSymbolToModelAndDiagram(roslynSymbol, initialNodeCenter);
            if (addedSymbolResult.HasValue)
            {
                yield return addedSymbolResult.Value;
            }

            // Only non-type members need their containing type; for a type the symbol alone is
            // shown.
            if (!_roslynSymbolToModelTranslator.IsNonTypeMember(roslynSymbol.NativeSymbol))
                yield break;

            // The parent is added even when the member itself was not newly added, so asking for a
            // member already on the diagram can still bring in its type.
            var addedParentSymbolResult =
                await TryAddParentTypeSymbolToModelAndDiagramAsync(roslynSymbol, initialNodeCenter)
                    .ConfigureAwait(false);

            if (addedParentSymbolResult.HasValue)
                yield return addedParentSymbolResult.Value;
        }

        /// <summary>
        /// Adds a roslyn symbol to the model and the diagram.
        /// </summary>
        /// <param name="roslynSymbol">The symbol to add.</param>
        /// <param name="initialNodeCenter">The initial position of the diagram node.</param>
        /// <returns>The model node id and the diagram node id.</returns>
        private Maybe<ModelNodeAndDiagramNodeAddResult> TryAddSymbolToModelAndDiagram(RoslynSymbol roslynSymbol,
            Point2D? initialNodeCenter)
        {
            return _modelEntity.TryAddRoslynSymbol(roslynSymbol)
                .Match(
                    modelNodeId =>
                    {
                        // The diagram reads model nodes from its own copy of the model, so it is
                        // refreshed before adding the new model node to it.
                        _diagramEntity.UpdateModel(_modelEntity.CurrentState);

                        var diagramNodeAddedResult = _diagramEntity.TryAddModelNode(modelNodeId, initialNodeCenter: initialNodeCenter);

                        // A model node that the diagram refuses yields nothing, so callers never
                        // get a model node id without a diagram node id.
                        return !diagramNodeAddedResult.HasValue 
                            ? Maybe<ModelNodeAndDiagramNodeAddResult>.Nothing 
                            : new ModelNodeAndDiagramNodeAddResult(modelNodeId, diagramNodeAddedResult.Value).ToMaybe();
                    },
                    () => Maybe<ModelNodeAndDiagramNodeAddResult>.Nothing);
        }

        /// <summary>
        /// Finds and adds the parent type of the given symbol to the model and the diagram.
        /// </summary>
        /// <param name="roslynSymbol">A symbol that belongs to a parent type.</param>
        /// <param name="initialNodeCenter">The initial position of the diagram node.</param>
        /// <returns>The model node id and the diagram node id.</returns>
        private async Task<Maybe<ModelNodeAndDiagramNodeAddResult>> TryAddParentTypeSymbolToModelAndDiagramAsync(
            RoslynSymbol roslynSymbol, Point2D? initialNodeCenter)
        {
            // Only the first container type found is used; when none is found nothing is added.
            var foundRelationshipResult =
                (await _roslynSymbolFinder.GetContainerTypeAsync(roslynSymbol, roslynSymbol.Solution)
                    .ToListAsync()
                    .ConfigureAwait(false))
                .FirstOrDefault().ToMaybe();

            return foundRelationshipResult.Match(
                roslynRelationship =>
                {
                    var diagramNodeAddResult = TryAddSymbolToModelAndDiagram(roslynRelationship.RelatedSymbol, initialNodeCenter);

                    // The relationship is added only when the parent node was put on the diagram;
                    // the diagram is refreshed in between so it can see the new relationship. The
                    // result of this chain is not returned; only the node result is.
                    diagramNodeAddResult
                        .Select(_ => _modelEntity.TryAddRoslynRelationship(roslynRelationship))
                        .Select(i =>
                        {
                            _diagramEntity.UpdateModel(_modelEntity.CurrentState);
                            return i;
                        })
                        .Select(i => _diagramEntity.TryAddModelRelationship(i));

                    return diagramNodeAddResult;
                },
                () => Maybe<ModelNodeAndDiagramNodeAddResult>.Nothing);
        }

        /// <summary>
        /// Shows the entire type hierarchy (baseTypes and subTypes) of the relates symbol if it is a type or
        /// it shows the hierarchy of its parent type if it is a class member.
        /// </summary>
        /// <param name="roslynSymbol">The symbol to show.</param>
        /// <param name="maxResultCount">Maximum number of nodes to show.</param>
        /// <param name="initialNodeCenter">The initial position of the diagram node.</param>
        /// <returns>
        /// Returns new (diagramNodeId, isDiagramNodeAddedNow) tuples.
        /// Only newly added diagram nodes/connectors are included. This enables to get the result as soon as it is ready.
        /// </returns>
        public async IAsyncEnumerable<DiagramNodeAddResult> AddTypeHierarchyAsync(RoslynSymbol roslynSymbol,
            int? maxResultCount = null, Point2D? initialNodeCenter = null)
        {
            var addedDiagramNodeIds = new HashSet<DiagramNodeId>();

            // The item counter shows progress against the node limit; with no limit it is null.
            var progressHandle = _progress?.AddRootTask(nameof(AddTypeHierarchyAsync), showItemCounter: maxResultCount);

            try
            {
                // Without a progress handle the default token is used, which is never cancelled.
                var cancellationToken = progressHandle?.CancellationToken ?? default;
                cancellationToken.ThrowIfCancellationRequested();

                var completedItemCount = 0;
                ModelNodeId? modelNodeId = null;

                await foreach (var (addedModelNodeId, diagramNodeId, isDiagramNodeAddedNow) in AddSymbolWithParentTypeCoreAsync(
                    roslynSymbol, initialNodeCenter).WithCancellation(cancellationToken).ConfigureAwait(false))
                {
                    // The last yielded item is the parent type when the symbol is a class member,
                    // else the symbol itself; the hierarchy walk starts from that node.
                    modelNodeId = addedModelNodeId;

                    if (isDiagramNodeAddedNow)
                        addedDiagramNodeIds.Add(diagramNodeId);

                    yield return new DiagramNodeAddResult(diagramNodeId, isDiagramNodeAddedNow);

                    // The counter only grows for nodes newly placed on the diagram, matching what
                    // the limit counts.
                    if (isDiagramNodeAddedNow)
                        _progress?.UpdateTask(progressHandle.Value, completedItemCount: ++completedItemCount);
                }

                // No model node means the symbol could not be added, so there is no starting point
                // for the hierarchy walk and nothing more is yielded.
                if (!modelNodeId.HasValue)
                    yield break;

                // Base types are walked before subtypes, so when the limit is reached the
                // ancestors already fill the diagram and descendants may get no room at all.
                var extendToBaseTypesAsync = ExtendNodeRecursiveAsync(modelNodeId.Value, roslynSymbol.Solution,
                    DirectedRelationshipTypes.BaseType, progressHandle, cancellationToken);

                await foreach (var (hierarchyModelNodeId, hierarchyDiagramNodeId, isHierarchyDiagramNodeAddedNow) in
                    AddModelNodesToDiagramAsync(extendToBaseTypesAsync, addedDiagramNodeIds, maxResultCount, initialNodeCenter, cancellationToken)
                        .WithCancellation(cancellationToken).ConfigureAwait(false))
                {
                    yield return new DiagramNodeAddResult(hierarchyDiagramNodeId, isHierarchyDiagramNodeAddedNow);

                    if (isHierarchyDiagramNodeAddedNow)
                        _progress?.UpdateTask(progressHandle.Value, completedItemCount: ++completedItemCount);
                }

                var extendToSubtypesAsync = ExtendNodeRecursiveAsync(modelNodeId.Value, roslynSymbol.Solution,
                    DirectedRelationshipTypes.Subtype, progressHandle, cancellationToken);

                await foreach (var (hierarchyModelNodeId, hierarchyDiagramNodeId, isHierarchyDiagramNodeAddedNow) in
                    AddModelNodesToDiagramAsync(extendToSubtypesAsync, addedDiagramNodeIds, maxResultCount, initialNodeCenter, cancellationToken)
                        .WithCancellation(cancellationToken).ConfigureAwait(false))
                {
                    yield return new DiagramNodeAddResult(hierarchyDiagramNodeId, isHierarchyDiagramNodeAddedNow);

                    if (isHierarchyDiagramNodeAddedNow)
                        _progress?.UpdateTask(progressHandle.Value, completedItemCount: ++completedItemCount);
                }
            }
            finally
            {
                // The task is finished even when the enumeration is cancelled, fails or is
                // abandoned early by the caller.
                _progress?.FinishTask(progressHandle.Value);
            }
        }

        private async IAsyncEnumerable<ModelNodeAndDiagramNodeAddResult> AddModelNodesToDiagramAsync(
            IAsyncEnumerable<ModelNodeId> modelNodeIds, ISet<DiagramNodeId> addedDiagramNodeIds, int? maxResultCount, 
            Point2D? initialNodeCenter,
            [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
        {
            await foreach (var modelNodeId in modelNodeIds.WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // The limit is checked before each add, so a node returned by the source once the
                // limit is reached is never put on the diagram; the shared set also counts nodes
                // added in earlier phases, so with a limit of 10 and 3 nodes from the symbol and
                // parent step, at most 7 more can come from base types and subtypes together.
                if (maxResultCount.HasValue && addedDiagramNodeIds.Count >= maxResultCount)
                    break;

                var diagramNodeAddedResult = _diagramEntity.TryAddModelNode(modelNodeId, initialNodeCenter: initialNodeCenter);
                if (!diagramNodeAddedResult.HasValue) continue;

                var (diagramNodeId, isNewlyAdded) = diagramNodeAddedResult.Value;
                if (isNewlyAdded)
                    addedDiagramNodeIds.Add(diagramNodeId);

                yield return new ModelNodeAndDiagramNodeAddResult(modelNodeId, diagramNodeId, isNewlyAdded);
            }
        }

        private async IAsyncEnumerable<ModelNodeId> ExtendNodeRecursiveAsync(ModelNodeId modelNodeId,
            Solution solution, DirectedRelationshipType directedRelationshipType, 
            ProgressHandle? parentProgressHandle, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            await foreach (var roslynRelationship in _modelExtender.ExtendModelWithRelatedNodesAsync(modelNodeId, solution, directedRelationshipType, parentProgressHandle, cancellationToken)
                .WithCancellation(cancellationToken).ConfigureAwait(false))
            {
                // The diagram must see the model state that includes the nodes just added by the
                // extender, otherwise adding them to the diagram would find no model node.
                _diagramEntity.UpdateModel(_modelEntity.CurrentState);

                var relatedSymbol = roslynRelationship.RelatedSymbol;

                // A relationship whose related symbol has no model node is skipped and its branch
                // is not followed further.
                var relatedSymbolModelNodeIdResult = _modelEntity.CurrentState.TryGetModelNodeIdByRoslynSymbol(relatedSymbol);
                if (!relatedSymbolModelNodeIdResult.HasValue) continue;

                var relatedSymbolModelNodeId = relatedSymbolModelNodeIdResult.Value;
                yield return relatedSymbolModelNodeId;

                // Depth-first: each related node is yielded before its own related nodes, so the
                // limit cuts off the deepest levels of later branches first.
                await foreach (var deepRelatedModelNodeId in ExtendNodeRecursiveAsync(relatedSymbolModelNodeId, solution,
                    directedRelationshipType, parentProgressHandle, cancellationToken).WithCancellation(cancellationToken).ConfigureAwait(false))
                {
                    yield return deepRelatedModelNodeId;
                }
            }
        }
    }
}
