/*
 * Answers two questions about a node of a model-based diagram: which directed relationship types
 * its model nodes take part in, and which related model nodes are not yet shown. Both methods cast
 * the state to IModelBasedDiagramState, map the diagram node to its model node ids, and query the
 * model state for each id.
 */
using System.Collections.Generic;
using System.Linq;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Diagramming.Definition.ModelBased;
using Lorvaren.SoftVis.Graphs;
using Lorvaren.SoftVis.Modeling.Definition;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Implementation.ModelBased
{
    /// <summary>
    /// Reads the model of a model-based diagram state.
    /// </summary>
    public sealed class UndisplayedRelatedModelNodeProvider : IUndisplayedRelatedModelNodeProvider
    {
        /// <summary>
        /// Direction is seen from the model node: a relationship whose source is that node counts
        /// as Out, any other as In. Self-references are skipped, and Distinct removes repeated
        /// pairs across relationships and model nodes.
        /// </summary>
        public IReadOnlyCollection<DirectedRelationshipType> GetRelationshipTypes(IDiagramState diagramState, DiagramNodeId diagramNodeId)
        {
            var modelBasedDiagramState = diagramState.CastTo<IModelBasedDiagramState>();

            return modelBasedDiagramState.GetModelNodeIds(diagramNodeId)
                .SelectMany(modelNodeId => modelBasedDiagramState.ModelState.GetRelationships(modelNodeId)
                    .Where(i => !i.IsSelfReference)
                    .Select(i => new DirectedRelationshipType(i.Stereotype, i.Source == modelNodeId ? EdgeDirection.Out : EdgeDirection.In)))
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// Sorted by name, each model node once.
        /// </summary>
        public IReadOnlyList<IModelNode> GetUndisplayedRelatedModelNodes(IDiagramState diagramState, DiagramNodeId diagramNodeId,
            DirectedRelationshipType directedRelationshipType)
        {
            var modelBasedDiagramState = diagramState.CastTo<IModelBasedDiagramState>();

            // Nodes already in the diagram are dropped; grouping by Id keeps the first occurrence
            // when several model nodes reach the same related node.
            return modelBasedDiagramState.GetModelNodeIds(diagramNodeId)
                .SelectMany(i => modelBasedDiagramState.ModelState.GetRelatedNodes(i, directedRelationshipType))
                .Where(i => !modelBasedDiagramState.ContainsModelNode(i.Id))
                .GroupBy(i => i.Id)
                .Select(i => i.First())
                .OrderBy(i => i.Name)
                .ToList();
        }
    }
}
