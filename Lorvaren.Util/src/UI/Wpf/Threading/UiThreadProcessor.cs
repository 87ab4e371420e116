using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Lorvaren.Util.Threading;

namespace Lorvaren.Util.UI.Wpf.Threading
{
    /// <summary>
    /// Runs a synchronous cycle in a loop on the UI thread (through its dispatcher).
    /// The cycle returns true when it found nothing to do.
    /// </summary>
    public sealed class UiThreadProcessor : ProcessorBase
    {
        private readonly Dispatcher _dispatcher;
        private readonly Func<CancellationToken, bool> _cycle;

        public UiThreadProcessor(string name, Dispatcher dispatcher, Func<CancellationToken, bool> cycle, Func<CancellationToken, Task> initAsync)
            : base(name, initAsync)
        {
            _dispatcher = dispatcher;
            _cycle = cycle;
        }

        protected override Task<bool> RunCycleAsync(CancellationToken cancellationToken)
        {
            // Runs the cycle on the dispatcher's thread; the task ends with its result or its exception.
            var result = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
            {
                try
                {
                    result.SetResult(_cycle(cancellationToken));
                }
                catch (Exception e)
                {
                    result.SetException(e);
                }
            }));
            return result.Task;
        }
    }
}
