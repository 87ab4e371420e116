using System.Threading;
using System.Windows.Threading;
using Lorvaren.Util.UI.Wpf;

namespace Lorvaren.SoftVis.Tests.Layout
{
    /// <summary>
    /// The UI thread of the tests: a thread that runs a dispatcher loop, as Visual Studio's UI thread does.
    /// </summary>
    internal sealed class TestDispatcherProvider : IDispatcherProvider
    {
        public static readonly TestDispatcherProvider Instance = new TestDispatcherProvider();

        private Dispatcher _dispatcher;

        internal TestDispatcherProvider()
        {
            using (var isReady = new ManualResetEventSlim())
            {
                new Thread(() =>
                {
                    _dispatcher = Dispatcher.CurrentDispatcher;
                    isReady.Set();
                    // Mono's Dispatcher.Run runs one frame for all dispatchers, so each thread pushes its own.
                    Dispatcher.PushFrame(new DispatcherFrame());
                }) { IsBackground = true, Name = "Test UI thread" }.Start();
                isReady.Wait();
            }
        }

        public Dispatcher GetUiThreadDispatcher() => _dispatcher;
    }
}
