using System.Linq;
using Lorvaren.SoftVis.Diagramming.Definition;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming
{
    /// <summary>
    /// Reads the search states of the symbols that diagram nodes show from the diagram's model.
    /// </summary>
    public static class RoslynModelBasedDiagramStateExtensions
    {
        /// <summary>
        /// Unknown for a node that shows no model node.
        /// </summary>
        public static SearchState GetDiagramNodeSearchState(this IRoslynModelBasedDiagramState diagramState, DiagramNodeId diagramNodeId) =>
            diagramState.GetModelNodeIds(diagramNodeId)
                .Select(i => diagramState.ModelState.GetRoslynSymbolSearchState(i))
                .FirstOrDefault();

        public static SearchState GetRelatedNodeSearchState(this IRoslynModelBasedDiagramState diagramState, DiagramNodeId diagramNodeId,
            DirectedRelationshipType directedRelationshipType) =>
            diagramState.GetModelNodeIds(diagramNodeId)
                .Select(i => diagramState.ModelState.GetRelatedSymbolSearchState(i, directedRelationshipType))
                .FirstOrDefault();
    }
}
