using System.Threading;
using System.Threading.Tasks;
using Lorvaren.SoftVis.Diagramming.Definition;

namespace Lorvaren.SoftVis.UI.Wpf.ViewModels.Updaters
{
    /// <summary>
    /// Brings the diagram UI in step with the diagram: first from a whole state, then by the
    /// batches of changes that follow it.
    /// </summary>
    public interface IDiagramUiUpdater
    {
        Task InitializeAsync(IDiagramState diagramState, CancellationToken cancellationToken);
        void Update(DiagramEventBatch diagramEventBatch, CancellationToken cancellationToken);
    }
}
