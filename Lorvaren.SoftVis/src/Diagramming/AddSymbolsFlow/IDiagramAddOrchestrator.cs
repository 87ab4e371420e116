using Lorvaren.SoftVis.Geometry;
using Lorvaren.SoftVis.Modeling;
using Lorvaren.SoftVis.Modeling.Roslyn;
using Lorvaren.SoftVis.UI.Diagramming.Shapes;
using Lorvaren.SoftVis.UI.Diagramming.Viewport;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvaren.SoftVis.Diagramming.AddSymbolsFlow
{
    /// <summary>
    /// Orchestrates adding symbols to the visible diagram, taking care of lots of fine details like
    /// field initialization and eventing order, node shape views initialization, filtering,
    /// deferring work, initial layout, existence checking, reporting, etc.
    /// </summary>
    public interface IDiagramAddOrchestrator
    {
        /// <summary>
        /// Realizes new symbols and displays them along with any new relationships that were discovered.
        /// </summary>
        /// <param name="diagram"></param>
        /// <param name="symbols"></param>
        /// <param name="initialNodeCenter">Used as the initial position of the first new node. (Subsequent new nodes are offset.)</param>
        /// <param name="taskName"></param>
        /// <param name="followAddedNodes"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="taskType">Opional, short name of the type of task, useful for grouping in reports.</param>
        /// <param name="placement"></param>
        /// <param name="selectAddedNodes"></param>
        /// <param name="viewportMoveMode"></param>
        /// <param name="runInitialLayout"></param>
        /// <returns></returns>
        Task AddSymbolsAsync(Diagram diagram, IAsyncEnumerable<RoslynSymbol> symbols, Point2D initialNodeCenter,
            string taskName, bool followAddedNodes, CancellationToken cancellationToken,
            string taskType = null, InitialPlacement placement = InitialPlacement.Scattered,
            bool selectAddedNodes = false, ViewportMoveMode viewportMoveMode = ViewportMoveMode.Center,
            bool runInitialLayout = false);

        /// <summary>
        /// Realizes the symbols by adding them to the diagram at the recommended position.
        /// </summary>
        /// <param name="diagram"></param>
        /// <param name="positionedSymbols"></param>
        /// <param name="taskName"></param>
        /// <param name="followAddedNodes"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="taskType">Opional, short name of the type of task, useful for grouping in reports.</param>
        /// <param name="selectAddedNodes"></param>
        /// <returns></returns>
        Task<IReadOnlyList<DiagramNodeViewModelBase>> AddPositionedSymbolsAsync(Diagram diagram,
            IAsyncEnumerable<SymbolAndPosition> positionedSymbols,
            string taskName, bool followAddedNodes, CancellationToken cancellationToken,
            string taskType = null, bool selectAddedNodes = false);

        /// <summary>
        /// Finds related symbols with the given navigation hintin a breadth-first fashion and 
        /// displays them along with their relationships.
        /// </summary>
        /// <param name="diagram"></param>
        /// <param name="seedSymbol"></param>
        /// <param name="hierarchyRelationshipTypes"></param>
        /// <param name="initialNodeCenter"></param>
        /// <param name="followAddedNodes"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="selectAddedNodes"></param>
        /// <returns></returns>
        Task AddHierarchyAsync(Diagram diagram, RoslynSymbol seedSymbol,
            IReadOnlyCollection<DirectedRelationshipType> hierarchyRelationshipTypes,
            Point2D initialNodeCenter, bool followAddedNodes, CancellationToken cancellationToken,
            bool selectAddedNodes = false);
    }
}
