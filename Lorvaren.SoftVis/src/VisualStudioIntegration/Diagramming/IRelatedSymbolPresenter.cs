using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;
using Microsoft.CodeAnalysis;

namespace Lorvaren.SoftVis.VisualStudioIntegration.Diagramming
{
    /// <summary>
    /// Adds symbols and the symbols related to them to the model and shows them on the diagram.
    /// </summary>
    public interface IRelatedSymbolPresenter
    {
        bool CanHaveTypeHierarchy(RoslynSymbol roslynSymbol);

        IAsyncEnumerable<DiagramNodeAddResult> AddSymbolWithParentTypeAsync(RoslynSymbol roslynSymbol, Point2D? initialNodeCenter = null,
            bool randomizePosition = false);

        IAsyncEnumerable<DiagramNodeAddResult> AddTypeHierarchyAsync(RoslynSymbol roslynSymbol, int? maxResultCount = null,
            Point2D? initialNodeCenter = null, bool addImplementsRelationships = false, bool randomizePosition = false,
            CancellationToken cancellationToken = default);

        /// <summary>
        /// Adds the symbols related to the diagram nodes' symbols to the model, then the diagram follows the model, so
        /// that the nodes' related-node lists offer them.
        /// </summary>
        Task ExtendWithRelatedNodesAsync(IReadOnlyCollection<DiagramNodeId> diagramNodeIds, Solution solution);
    }
}
