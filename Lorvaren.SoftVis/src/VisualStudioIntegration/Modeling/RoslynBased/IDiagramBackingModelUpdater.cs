using System.Collections.Generic;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.VisualStudioIntegration.Diagramming;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased
{
    /// <summary>
    /// Brings the model nodes behind diagram nodes in step with the solution.
    /// </summary>
    public interface IDiagramBackingModelUpdater
    {
        Task UpdateNodesAsync(IReadOnlyCollection<DiagramNodeId> diagramNodeIds, IRoslynModelBasedDiagramState diagramState, Solution solution);

        /// <summary>
        /// Maps the diagram's nodes and connectors (e.g. of a loaded diagram) to the model nodes and relationships of
        /// their symbols.
        /// </summary>
        Task LinkToModelAsync(IRoslynModelBasedDiagramState diagramState, Solution solution);
    }
}
