using System;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvaren.Util.Threading
{
    /// <summary>
    /// Runs an async cycle in a loop on the thread pool.
    /// </summary>
    public sealed class BackgroundProcessor : ProcessorBase, IBackgroundProcessor
    {
        private readonly Func<CancellationToken, Task> _cycleAsync;

        public BackgroundProcessor(string name, Func<CancellationToken, Task> cycleAsync, Func<CancellationToken, Task> initAsync)
            : base(name, initAsync)
        {
            _cycleAsync = cycleAsync;
        }

        protected override async Task<bool> RunCycleAsync(CancellationToken cancellationToken)
        {
            await _cycleAsync(cancellationToken).ConfigureAwait(false);
            return false;
        }
    }
}
