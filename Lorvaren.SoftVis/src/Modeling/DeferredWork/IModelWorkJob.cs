/*
 * Describes a model job that carries its own priority and cancellation token, which is why
 * ExecuteAsync takes no parameters.
 */
using Lorvaren.Util.TaskMonitoring;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvaren.SoftVis.Modeling.DeferredWork
{
    public interface IModelWorkJob
    {
        TaskPriority Priority { get; }
        CancellationToken CancellationToken { get; }
        Task ExecuteAsync();
    }
}
