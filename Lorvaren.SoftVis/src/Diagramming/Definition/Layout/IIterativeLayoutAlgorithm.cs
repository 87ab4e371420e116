using System.Threading;
using Lorvaren.Util;

namespace Lorvaren.SoftVis.Diagramming.Definition.Layout
{
    /// <summary>
    /// A layout algorithm that is fed with diagram events and computes the layout one iteration at a time.
    /// </summary>
    public interface IIterativeLayoutAlgorithm
    {
        /// <summary>
        /// The temperature of the algorithm; 0 means that it converged.
        /// </summary>
        double Alpha { get; }

        /// <summary>
        /// Drops everything the algorithm knew and loads the given diagram state.
        /// </summary>
        void Initialize(IDiagramState diagramState);

        /// <summary>
        /// Applies the given events (if any) and runs an iteration. Returns no value when there was nothing to lay out.
        /// </summary>
        Maybe<DiagramLayoutInfo> IterateLayout(Maybe<DiagramEventBatch> maybeDiagramEventBatch, CancellationToken cancellationToken);

        void SeparateConnectedComponents();
        void Untangle();
    }
}
