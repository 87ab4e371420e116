using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvaren.Util.Threading
{
    /// <summary>
    /// Something that runs a cycle repeatedly in the background between a start and a stop.
    /// </summary>
    public interface IBackgroundProcessor : IDisposable
    {
        ProcessingState State { get; }

        Task StartAsync(CancellationToken cancellationToken = default);
        Task StopAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Runs one cycle; meant for a stopped processor.
        /// </summary>
        Task CycleAsync(CancellationToken cancellationToken = default);
    }
}
