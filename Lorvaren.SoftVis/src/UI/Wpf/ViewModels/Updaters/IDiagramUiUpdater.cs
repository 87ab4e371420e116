using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming.Definition;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels.Updaters
{
    /// <summary>
    /// Keeps the diagram UI in step with the diagram: called on the UI thread.
    /// </summary>
    public interface IDiagramUiUpdater
    {
        /// <summary>
        /// Builds the UI from scratch for the given state.
        /// </summary>
        Task InitializeAsync(IDiagramState diagramState, CancellationToken cancellationToken);

        /// <summary>
        /// Applies the changes of the batch to the UI.
        /// </summary>
        void Update(DiagramEventBatch diagramEventBatch, CancellationToken cancellationToken);
    }
}
