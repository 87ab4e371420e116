/*
 * Declares a unit of diagram work: a string key plus an asynchronous, cancellable execute step
 * that receives the diagram to act on.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Lorvaren.SoftVis.Diagramming.DeferredWork
{
    public interface IDiagramWorkItem
    {
        string IdempotencyKey { get; }
        Task ExecuteAsync(Diagram diagram, CancellationToken cancellationToken);
    }
}
