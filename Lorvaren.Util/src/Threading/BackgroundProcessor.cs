using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvaren.Util.Threading
{
    /// <summary>
    /// Runs an async cycle in a loop on the thread pool.
    /// </summary>
    public sealed class BackgroundProcessor : ProcessorBase
    {
        private readonly Func<CancellationToken, Task> _cycleAsync;

        public BackgroundProcessor(string name, Func<CancellationToken, Task> cycleAsync, Func<CancellationToken, Task> initAsync)
            : base(name, initAsync)
        {
            _cycleAsync = cycleAsync;
        }

        /// <summary>
        /// A cycle that finished without waiting for anything counts as idle, so a cycle that found nothing to do
        /// does not make the loop spin.
        /// </summary>
        protected override async Task<bool> RunCycleAsync(CancellationToken cancellationToken)
        {
            var cycle = _cycleAsync(cancellationToken);
            var isIdle = cycle.IsCompleted;
            await cycle.ConfigureAwait(false);
            return isIdle;
        }
    }
}
