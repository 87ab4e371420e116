/*
 * Adds a diagram node for each model node id in the parameters and shows the diagram window first.
 * The parameter must be an AddItemsToDiagramCommandParameters, otherwise an ArgumentException is
 * thrown. No more than 100 new diagram nodes are added. After adding, the new nodes are selected
 * unless the diagram was empty beforehand. When FollowWithViewport is set, the viewport follows
 * the new nodes plus the initiating node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.SoftVis.UI;
using Lorvaren.SoftVis.VisualStudioIntegration.Licensing;
using Lorvaren.SoftVis.VisualStudioIntegration.UI.Wpf;

namespace Lorvaren.SoftVis.VisualStudioIntegration.App.Commands
{
    /// <summary>
    /// Fixed behavior:
    /// - shows the toolwindow with the diagram (if it is not displayed already)
    /// - adds a node to the diagram for each ModelNode corresponding to the model node ids in the parameter
    ///   (if the node is not already there)
    /// </summary>
    internal sealed class AddItemsToDiagramCommand : CommandBase
    {
        private readonly DiagramDocument _diagramDocument;
        private readonly IModelPresenterDiagramEntity _modelPresenterDiagramEntity;
        private readonly IApplicationUiService _applicationUiService;

        public AddItemsToDiagramCommand(ILicensingService licensingService, IDiagramDocumentService diagramDocumentService,
            IModelPresenterDiagramEntity modelPresenterDiagramEntity, IApplicationUiService applicationUiService)
            : base(licensingService)
        {
            _diagramDocument = diagramDocumentService.TryGetById(AppDefaults.DiagramId).Value;
            _modelPresenterDiagramEntity = modelPresenterDiagramEntity;
            _applicationUiService = applicationUiService;
        }

        protected override async Task<bool> ExecuteCoreAsync(object parameter)
        {
            if (!(parameter is AddItemsToDiagramCommandParameters parameters))
                throw new ArgumentException("AddItemsToDiagramCommandParameters parameter expected.");

            await _applicationUiService.ShowDiagramWindowAsync();

            // Read before adding, so a diagram that started empty is not given a selection.
            var wasDiagramEmptyBefore = _diagramDocument.CurrentState.IsEmpty;
            var newDiagramNodeIds = AddModelNodesToDiagram(parameters.ModelNodeIds, parameters.InitialNodeCenter).ToList();
            // The state is read again after adding, so selection and viewport following work with
            // the nodes that were just added.
            var diagramState = _diagramDocument.CurrentState;

            if (!wasDiagramEmptyBefore)
                SelectAddedNodes(newDiagramNodeIds, diagramState);

            if (parameters.FollowWithViewport)
            {
                // The initiator node is appended only to the follow list, not to the selection, so
                // it stays in view alongside the new nodes without being selected.
                if (parameters.InitiatorDiagramNodeId != null)
                    newDiagramNodeIds.Add(parameters.InitiatorDiagramNodeId.Value);

                _diagramDocument.Ui.FollowDiagramNodes(newDiagramNodeIds, diagramState);
            }

            return true;
        }

        private IEnumerable<DiagramNodeId> AddModelNodesToDiagram(IEnumerable<ModelNodeId> modelNodeIds, Point2D initialNodeCenter)
        {
            var newDiagramNodeIds = new List<DiagramNodeId>();

            // i is 0 only for the first id, so updateChildNodes is false for it and true for every
            // later one; for ids [a, b, c] the calls pass false, true, true.
            var i = 0;
            foreach (var modelNodeId in modelNodeIds)
            {
                var diagramNodeAddResult = _modelPresenterDiagramEntity.TryAddOrUpdateModelNode(modelNodeId, initialNodeCenter: initialNodeCenter, updateChildNodes: i > 0);
                // Ids whose add returns no value are skipped and do not count toward the limit, so
                // more than 100 ids can be consumed before the loop stops.
                if (diagramNodeAddResult.HasValue)
                    newDiagramNodeIds.Add(diagramNodeAddResult.Value.DiagramNodeId);

                if (newDiagramNodeIds.Count == 100)
                    break;

                i++;
            }

            return newDiagramNodeIds;
        }

        private void SelectAddedNodes(IEnumerable<DiagramNodeId> diagramNodeIds, IDiagramState diagramState)
        {
            // Dependent child nodes are filtered out, so only nodes that are not dependent
            // children of another node get selected.
            var selectableDiagramNodeIds = diagramNodeIds
                .Where(i => !diagramState.IsDependentChildNode(i))
                .ToList();

            _diagramDocument.Ui.SelectNodes(selectableDiagramNodeIds, false);
        }
    }
}
