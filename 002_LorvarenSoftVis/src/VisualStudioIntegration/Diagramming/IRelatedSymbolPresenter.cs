using System.Collections.Generic;
using System.Threading;
using Lorvaren.SoftVis.Diagramming.Definition;
using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.VisualStudioIntegration.Modeling.RoslynBased;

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
    }
}
